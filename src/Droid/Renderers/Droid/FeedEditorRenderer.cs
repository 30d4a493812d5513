/*
 * Renders a Forms Editor on Android as a transparent, full-width, multi-line text box whose focus
 * changes switch the soft-keyboard mode of the activity's window. OnElementChanged styles the
 * native control and subscribes the focus handler, and Dispose unsubscribes it before the base
 * disposal runs. Styling runs inside a try block whose failures are logged rather than thrown.
 */
using System;
using Android.Graphics;
using Android.Views;
using MivoVan.Droid.Renderers;
using MivoVan.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;
using Context = Android.Content.Context;

namespace MivoVan.Droid.Renderers.Droid
{
    public class FeedEditorRenderer : EditorRenderer
    {
        public FeedEditorRenderer(Context context) : base(context)
        {

        }


        /// <summary>
        /// Handle-based constructor that ignores both arguments and builds on the application
        /// context, which is not an Activity, so for a renderer made this way the focus handler
        /// changes no window mode.
        /// </summary>
        public FeedEditorRenderer(System.IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(
            global::Android.App.Application.Context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Editor> e)
        {
            try
            {
                base.OnElementChanged(e);
                // No native control exists yet, so there is nothing to style or hook.
                if (Control == null) return;

                Control.SetBackgroundColor(Color.Transparent);

                Control.SetCursorVisible(true);
                Control.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

                Control.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextFlagMultiLine;
                // Removed first, so an element change adds no second handler and Dispose removes
                // the only one.
                Control.FocusChange -= Control_FocusChange;
                Control.FocusChange += Control_FocusChange;

            }
            catch (Exception exp)
            {
                App.NLogLogger.Error(exp, exp.Message);
            }
        }

        protected override void OnDetachedFromWindow()
        {
            // Without an element the base detach is skipped entirely.
            if (Element == null)
                return;
            base.OnDetachedFromWindow();
        }

        /// <summary>
        /// Acts on the window of the activity the renderer was created with.
        /// </summary>
        private void Control_FocusChange(object sender, Android.Views.View.FocusChangeEventArgs e)
        {
            if (Context is Android.App.Activity activity)
                activity.Window?.SetSoftInputMode(e.HasFocus ? SoftInput.AdjustPan : SoftInput.AdjustNothing);
        }

        protected override void Dispose(bool disposing)
        {
            if (Control != null)
            {
                Control.FocusChange -= Control_FocusChange;
            }

            base.Dispose(disposing);
        }
    }
}
