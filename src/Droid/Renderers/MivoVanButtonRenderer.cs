/*
 * Renders Forms buttons on Android with their text shown as written instead of forced to upper
 * case. Styling errors are logged instead of thrown, and detaching from the window skips the base
 * call while no element is attached.
 */
using Android.App;
using Android.Content;
using MivoVan.Services;
using Xamarin.Forms.Platform.Android;

namespace MivoVan.Droid.Renderers
{
    public class MivoVanButtonRenderer : ButtonRenderer
    {
        public MivoVanButtonRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Handle-based constructor that ignores its arguments and uses the application context.
        /// </summary>
        public MivoVanButtonRenderer(System.IntPtr handle, Android.Runtime.JniHandleOwnership transfer) :
            base(Application.Context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            try
            {
                base.OnElementChanged(e);
                Control.SetAllCaps(false);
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
