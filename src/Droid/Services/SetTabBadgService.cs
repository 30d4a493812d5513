/*
 * Sets a bottom-bar tab's badge count on the main thread, so it is safe to call from background
 * work.
 */
using BottomBar.XamarinForms;
using MivoVan.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(MivoVan.Droid.Services.SetTabBadgService))]

namespace MivoVan.Droid.Services
{
    public class SetTabBadgService : ISetTabBadgService
    {
        public void SetBadgeCount(object tabItem, int badgeCount)
        {
			Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
			{
				((BindableObject)tabItem).SetBadgeCount(badgeCount);
            });
        }
    }
}
