/*
 * Shows up to three users in one list cell, hiding empty slots, and lets content be zoomed by
 * pinching and moved by panning. The zoom container keeps its scale and committed offsets in
 * fields: each gesture reads them when it starts and writes its final translation back on
 * completion, so the next gesture continues from there. A bindable tap command adds a single-tap
 * recognizer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoVan.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using static FFImageLoading.Forms.CachedImage;

namespace MivoVan.UserControls
{
    public partial class UsersTemplate : ViewCell
    {
        public UsersTemplate()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Only a TemplateItem of UsersTemplateViewModel fills the slots; any other context,
            // null included, leaves them as they were.
            if (!(this.BindingContext is Models.TemplateItem<UsersTemplateViewModel> templateItem))
                return;

            // Each slot is hidden when its user is null and otherwise gets that user as its own
            // binding context, so a row with fewer than three users shows only the filled slots.
            User1.IsVisible = templateItem.Value.User1 != null;
            User1.BindingContext = templateItem.Value.User1;

            User2.IsVisible = templateItem.Value.User2 != null;
            User2.BindingContext = templateItem.Value.User2;

            User3.IsVisible = templateItem.Value.User3 != null;
            User3.BindingContext = templateItem.Value.User3;
        }
    }

    public class ZoomImageContainer : ContentView
    {
        private const double MIN_SCALE = 1;
        private const double MAX_SCALE = 5;
        private const double PAN_SPEED = 1;

        /// <summary>
        /// Gesture state kept across events: the scale at pinch start, the current scale, the
        /// committed translation, and the pan's starting totals.
        /// </summary>
        double startScale, currentScale;
        double xOffset, yOffset;
        double startX, startY;

        public static readonly BindableProperty TapCommandProperty = BindableProperty.Create("TapCommand", typeof(System.Windows.Input.ICommand), typeof(ZoomImageContainer), null, BindingMode.OneWay, null, OnTapCommandPropertyChanged);
        private readonly PanGestureRecognizer _panRecognizer;

        public System.Windows.Input.ICommand TapCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(TapCommandProperty); }
            set { SetValue(TapCommandProperty, value); }
        }

        public ZoomImageContainer()
        {
            var pinchGesture = new PinchGestureRecognizer();
            pinchGesture.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinchGesture);

            _panRecognizer = new PanGestureRecognizer();
            _panRecognizer.PanUpdated += OnPanUpdated;

            // Panning is always on for Android; iOS attaches the recognizer only while zoomed in,
            // inside OnPinchUpdated.
            if (Device.RuntimePlatform == Device.Android)
                GestureRecognizers.Add(_panRecognizer);
        }

        /// <summary>
        /// Each non-null command adds a single-tap recognizer, replacing the one of the previous
        /// command. A null value adds none.
        /// </summary>
        public static void OnTapCommandPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ZoomImageContainer zoomImage)
            {
                var oldTap = zoomImage.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault(tap => tap.Command == oldValue);
                if (oldTap != null)
                    zoomImage.GestureRecognizers.Remove(oldTap);

                if (newValue is System.Windows.Input.ICommand command)
                    zoomImage.GestureRecognizers.Add(new TapGestureRecognizer()
                    {
                        Command = command,
                        NumberOfTapsRequired = 1
                    });
            }
        }

        public void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    startX = e.TotalX;
                    startY = e.TotalY;

                    // Anchoring at the top-left corner gives scale and translation one shared
                    // origin, which the limits below rely on.
                    Content.AnchorX = 0;
                    Content.AnchorY = 0;
                    break;
                case GestureStatus.Running:
                    // Calculate the X and Y constraints.
                    var xMax = Content.Scale * Content.Width - Content.Width;
                    // xMax is how far the scaled content overhangs the view; at width 300 and
                    // scale 2 it is 300, so TranslationX stays between -300 and 0 and the
                    // content's edges never show.
                    var xValue = (e.TotalX - startX) * PAN_SPEED;
                    Content.TranslationX = Math.Min(0, Math.Max(-xMax, xOffset + xValue));

                    var yMax = Content.Scale * Content.Height - Content.Height;
                    var yValue = (e.TotalY - startY) * PAN_SPEED;
                    Content.TranslationY = Math.Min(0, Math.Max(-yMax, yOffset + yValue));
                    break;
                case GestureStatus.Completed:
                    // Committing the final translation lets the next pan or pinch continue from
                    // here.
                    xOffset = Content.TranslationX;
                    yOffset = Content.TranslationY;
                    break;
            }
        }

        public void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            switch (e.Status)
            {
                case GestureStatus.Started:
                    startScale = Content.Scale;
                    Content.AnchorX = 0;
                    Content.AnchorY = 0;
                    break;
                case GestureStatus.Running:
                    // Each update adds the pinch step scaled by the starting scale; with
                    // startScale 2 and e.Scale 1.1, currentScale grows by 0.2 and is then held
                    // within 1 to 5.
                    currentScale += (e.Scale - 1) * startScale;
                    currentScale = Math.Max(MIN_SCALE, currentScale);
                    currentScale = Math.Min(MAX_SCALE, currentScale);

                    // Turns the pinch origin, a fraction of this view, into a fraction of the
                    // content by removing the content's offset and dividing by its scaled size.
                    var renderedX = Content.X + xOffset;
                    var deltaX = renderedX / Width;
                    var deltaWidth = Width / (Content.Width * startScale);
                    var originX = (e.ScaleOrigin.X - deltaX) * deltaWidth;

                    var renderedY = Content.Y + yOffset;
                    var deltaY = renderedY / Height;
                    var deltaHeight = Height / (Content.Height * startScale);
                    var originY = (e.ScaleOrigin.Y - deltaY) * deltaHeight;

                    // Shifting by the origin's share of the growth keeps the pinched point in
                    // place; at width 300, originX 0.5 and scale 1 to 1.2, targetX moves 30 left
                    // of xOffset.
                    var targetX = xOffset - (originX * Content.Width) * (currentScale - startScale);
                    var targetY = yOffset - (originY * Content.Height) * (currentScale - startScale);

                    // Clamped as in panning so the view's edges stay covered; at scale 1 both
                    // translations become 0.
                    Content.TranslationX = Math.Min(0, Math.Max(targetX, -Content.Width * (currentScale - 1)));
                    Content.TranslationY = Math.Min(0, Math.Max(targetY, -Content.Height * (currentScale - 1)));
                    Content.Scale = currentScale;

                    // On iOS the pan recognizer is attached only while zoomed in, so at scale 1
                    // this view does not capture pans.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        if (currentScale == 1 && GestureRecognizers.Contains(_panRecognizer))
                        {
                            GestureRecognizers.Remove(_panRecognizer);
                        }

                        else if (currentScale != 1 && !GestureRecognizers.Contains(_panRecognizer))
                        {
                            GestureRecognizers.Add(_panRecognizer);
                        }
                    }
                    break;
                case GestureStatus.Completed:
                    xOffset = Content.TranslationX;
                    yOffset = Content.TranslationY;
                    break;
            }
        }
    }
}
