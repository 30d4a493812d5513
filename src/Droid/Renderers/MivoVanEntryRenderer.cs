/*
 * Restyles Forms entries on Android: the text is centred vertically, the background is replaced by
 * a drawable resource, and a transparent colour filter is set on it. Failures are logged, and the
 * base detach runs only while an element is attached.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using MivoVan.Droid.Renderers;
using MivoVan.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;

namespace MivoVan.Droid.Renderers
{
    public class MivoVanEntryRenderer : EntryRenderer
    {
        public MivoVanEntryRenderer(Context context) : base(context)
        {
        }

        public MivoVanEntryRenderer(System.IntPtr handle, Android.Runtime.JniHandleOwnership transfer) :
            base(Application.Context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            try
            {
                base.OnElementChanged(e);

                if (Control != null)
                {
                    // Keeps only the horizontal gravity bits and sets the vertical part to centre,
                    // so an entry aligned left or right stays that way.
                    Control.Gravity = (Control.Gravity & Android.Views.GravityFlags.RelativeHorizontalGravityMask) | Android.Views.GravityFlags.CenterVertical;
                    // The drawable is set before the filter below because the filter acts on
                    // whatever Background holds at that moment.
                    Control.SetBackgroundResource(Resource.Drawable.edittext_background_holo_dark_enabled);
                    Control.Background.SetColorFilter(Color.Transparent, PorterDuff.Mode.SrcAtop);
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
