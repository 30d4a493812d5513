/*
 * Shows an image in a popup that the user can zoom by pinching and move by panning; a tap closes
 * it and the back button is swallowed. Both gesture handlers move the same ContentView with its
 * anchor at the top-left corner, so translation stays between zero and minus the scaled overflow.
 * Each gesture commits its final translation to xOffset and yOffset, and the next pan or pinch
 * starts from there. currentScale carries the zoom from one pinch to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Animations;
using FFImageLoading.Transformations;

namespace MivoVan.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageModalDialog
    {
        /// <summary>
        /// Zoom limits; the pinch handler clamps the accumulated scale into this range.
        /// </summary>
        const int MIN_SCALE = 1;
        const int MAX_SCALE = 4;

        double startScale;
        double currentScale;
        double xOffset;
        double yOffset;
        double startX;
        double startY;

        public ImageModalDialog(ImageSource imageSource)
        {
            InitializeComponent();
            
            // The image is set here because the XAML element only exists after
            // InitializeComponent.
            this.selectedImage.Source = imageSource;
            
            // An empty list means the image is drawn with no transformations.
            this.selectedImage.Transformations = new List<FFImageLoading.Work.ITransformation>();

        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Animates the removal of the topmost popup.
            await Rg.Plugins.Popup.Services.PopupNavigation.PopAsync(true);
        }

        void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    startX = e.TotalX;
                    startY = e.TotalY;
                    // A top-left anchor lets the translation bounds below be simply zero to minus
                    // the overflow.
                    ContentView.AnchorX = 0;
                    ContentView.AnchorY = 0;
                    break;
                case GestureStatus.Running:
                    // This is the overflow past the view's edge: width 300 at scale 2 gives 300,
                    // so TranslationX stays in [-300, 0]. At scale 1 it is 0, which stops any
                    // panning.
                    double boundX = ContentView.Scale * ContentView.Width - ContentView.Width;
                    ContentView.TranslationX =
                        Math.Min(0, Math.Max(-boundX, xOffset + (e.TotalX - startX)));

                    double boundY = ContentView.Scale * ContentView.Height - ContentView.Height;
                    ContentView.TranslationY =
                        Math.Min(0, Math.Max(-boundY, yOffset + (e.TotalY - startY)));
                    break;
                case GestureStatus.Completed:
                    // Committed only at the end, so the Running updates always measure from the
                    // offset the gesture began with.
                    xOffset = ContentView.TranslationX;
                    yOffset = ContentView.TranslationY;
                    break;
            }
        }

        void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            switch (e.Status)
            {
                case GestureStatus.Started:
                    startScale = ContentView.Scale;
                    ContentView.AnchorX = 0;
                    ContentView.AnchorY = 0;
                    break;

                case GestureStatus.Running:
                    // Starts from 0, so the clamp below lifts the first update to 1. With
                    // startScale 1, an update Scale of 1.1 adds 0.1.
                    currentScale += (e.Scale - 1) * startScale;
                    currentScale = Math.Max(MIN_SCALE, currentScale);
                    currentScale = Math.Min(MAX_SCALE, currentScale);

                    var renderedX = ContentView.X + xOffset;
                    var deltaX = renderedX / Width;
                    var deltaWidth = Width / (ContentView.Width * startScale);
                    // Maps the pinch point into the content's own proportions, allowing for its
                    // current offset and the zoom at pinch start.
                    var originX = (e.ScaleOrigin.X - deltaX) * deltaWidth;

                    var renderedY = ContentView.Y + yOffset;
                    var deltaY = renderedY / Height;
                    var deltaHeight = Height / (ContentView.Height * startScale);
                    var originY = (e.ScaleOrigin.Y - deltaY) * deltaHeight;

                    // Shifts the view by the growth since the pinch began, so the pinched point
                    // stays under the fingers.
                    var targetX = xOffset - (originX * ContentView.Width) * 
                                  (currentScale - startScale);
                    var targetY = yOffset - (originY * ContentView.Height) * 
                                  (currentScale - startScale);

                    ContentView.TranslationX = 
                        Math.Min(0, Math.Max(targetX, -ContentView.Width * (currentScale - 1)));
                    ContentView.TranslationY = 
                        Math.Min(0, Math.Max(targetY, -ContentView.Height * (currentScale - 1)));

                    ContentView.Scale = currentScale;
                    break;

                case GestureStatus.Completed:
                    xOffset = ContentView.TranslationX;
                    yOffset = ContentView.TranslationY;
                    break;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Prevent hide popup
            return true;
        }
    }
}
