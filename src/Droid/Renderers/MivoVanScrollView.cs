using System.ComponentModel;
using Android.App;
using Android.Content;
using MivoVan.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace MivoVan.Droid.Renderers
{
    public class MivoVanScrollView : ScrollViewRenderer
    {
        public MivoVanScrollView(Context context) : base(context)
        {
        }

        public MivoVanScrollView(System.IntPtr handle, Android.Runtime.JniHandleOwnership transfer) :
            base(Application.Context)
        {
        }

        /// <summary>
        /// Hooks property changes on the first element only, so scroll bars can be hidden whenever
        /// the element changes.
        /// </summary>
        protected override void OnElementChanged(VisualElementChangedEventArgs e)
        {
            try
            {
                base.OnElementChanged(e);

                // Returns on any element swap or on detach, so the unhook below never runs and
                // only a first attach subscribes.
                if (e.OldElement != null || Element == null)
                    return;

                if (e.OldElement != null)
                    e.OldElement.PropertyChanged -= OnElementPropertyChanged;

                e.NewElement.PropertyChanged += OnElementPropertyChanged;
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
        /// <summary>
        /// Called for every property change; turns both scroll bars off on the first child each
        /// time, as layout may recreate it.
        /// </summary>
        protected void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (ChildCount > 0)
            {
                GetChildAt(0).HorizontalScrollBarEnabled = false;
                GetChildAt(0).VerticalScrollBarEnabled = false;
            }
        }
    }
}
