/*
 * Gives Forms pickers on Android, through the AppCompat picker renderer, the same drawable
 * background the entries use plus fixed padding. Styling errors are logged rather than thrown, and
 * detaching skips the base call while no element is attached.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using MivoVan.Droid.Renderers;
using MivoVan.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android.AppCompat;
using Color = Android.Graphics.Color;

namespace MivoVan.Droid.Renderers
{
    public class MivoVanPickerRenderer : PickerRenderer
    {
        public MivoVanPickerRenderer(Context context) : base(context)
        {
        }

        public MivoVanPickerRenderer(System.IntPtr handle, Android.Runtime.JniHandleOwnership transfer) :
            base(Application.Context)
        {
        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Picker> e)
        {
            try
            {
                base.OnElementChanged(e);

                if (Control != null)
                {
                    Control.SetBackgroundResource(Resource.Drawable.edittext_background_holo_dark_enabled);
                    // Android padding is in raw pixels: 50 left and right, 20 on top and none at
                    // the bottom, so the visible inset depends on screen density.
                    Control.SetPadding(50, 20, 50, 0);
                }
            }
            catch (System.Exception exp)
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
    }
}
