/*
 * Renders Forms scroll views on Android and turns off the scroll bars of their first native child.
 * Property changes on the element are the trigger: OnElementChanged moves the PropertyChanged
 * subscription from the old element to the new one, and each change event disables both bars
 * again. The bars are therefore switched off after every property change rather than once.
 */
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
        /// Hooks property changes on each new element, so scroll bars can be hidden whenever the
        /// element changes.
        /// </summary>
        protected override void OnElementChanged(VisualElementChangedEventArgs e)
        {
            try
            {
                base.OnElementChanged(e);

                // A swapped or detached element is unhooked first; on detach nothing is hooked.
                if (e.OldElement != null)
                    e.OldElement.PropertyChanged -= OnElementPropertyChanged;

                if (Element == null)
                    return;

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
        /// Runs for every property change, whatever the property's name.
        /// </summary>
        protected void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Before the native child exists ChildCount is zero, so nothing is touched.
            if (ChildCount > 0)
            {
                GetChildAt(0).HorizontalScrollBarEnabled = false;
                GetChildAt(0).VerticalScrollBarEnabled = false;
            }
        }
    }
}
