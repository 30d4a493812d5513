/*
 * Closes the app by finishing the activity held in Forms.Context.
 */
using Android.App;
using MivoVan.Services;
using Xamarin.Forms;

using DroidApp = Android.App.Application;

[assembly: Dependency(typeof(MivoVan.Droid.Services.CloseApplicationService))]

namespace MivoVan.Droid.Services
{
    public class CloseApplicationService : ICloseApplicationService
    {
        public void CloseApplication()
        {
			var activity = (Activity)Forms.Context;
			activity.Finish();
        }
    }
}
