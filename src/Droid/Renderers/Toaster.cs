/*
 * Registered with the Forms dependency service, it shows a long toast on the main thread, using
 * the current activity or, if there is none, the application context.
 */
using Android.Widget;
using MivoVan.Models;
using Xamarin.Forms;

[assembly: Dependency(typeof(MivoVan.Droid.Renderers.Toaster))]

namespace MivoVan.Droid.Renderers
{
    public class Toaster : IToast
    {
        public void SendToast(string message)
        {
            var context = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity ??
                          Android.App.Application.Context;

            Device.BeginInvokeOnMainThread(() =>
            {
                Toast.MakeText(context, message, ToastLength.Long).Show();
            });
        }
    }
}
