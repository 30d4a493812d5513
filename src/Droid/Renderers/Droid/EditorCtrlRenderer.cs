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
    public class EditorCtrlRenderer : EditorRenderer
    {
        public EditorCtrlRenderer(Context context) : base(context)
        {

        }


        public EditorCtrlRenderer(System.IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(
            global::Android.App.Application.Context)
        {

        }

        /// <summary>
        /// Makes the editor transparent, multi-line and full width; exceptions are logged and
        /// swallowed.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Editor> e)
        {
            try
            {
                base.OnElementChanged(e);
                if (Control == null) return;

                Control.SetBackgroundColor(Color.Transparent);

                Control.SetCursorVisible(true);
                Control.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

                Control.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextFlagMultiLine;
                // Removed first, so an element change that keeps the same control adds no second
                // handler.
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
            if (Element == null)
                return;
            base.OnDetachedFromWindow();
        }


        /// <summary>
        /// Pans the window for the keyboard while focused and stops resizing once focus is lost;
        /// the window is that of the activity the renderer was created with.
        /// </summary>
        private void Control_FocusChange(object sender, Android.Views.View.FocusChangeEventArgs e)
        {
            if (Context is Android.App.Activity activity)
                activity.Window?.SetSoftInputMode(e.HasFocus ? SoftInput.AdjustPan : SoftInput.AdjustNothing);
        }
    }
}
