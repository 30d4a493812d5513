/*
 * Launcher activity that hides the status bar, passes any push-notification intent to the plugin
 * and then starts MainActivity. NoHistory keeps the splash screen out of the back stack.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Plugin.FirebasePushNotification;
using Xamarin.Forms.Platform.Android;

namespace MivoVan.Droid
{
    [Activity(Label = "@string/app_name", Icon = "@drawable/icon", Theme = "@style/SplashTheme", MainLauncher = true, NoHistory = true)]
    public class SplashActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

			Window.DecorView.SystemUiVisibility = Android.Views.StatusBarVisibility.Hidden;
            ActionBar?.Hide();

			FirebasePushNotificationManager.ProcessIntent(Intent, true);
        }

        // Launches the startup task
        protected override void OnResume()
        {
            base.OnResume();

            var intent = new Intent(this, typeof(MainActivity));
			// ClearTop with SingleTop reuses an existing MainActivity, which then receives
			// OnNewIntent instead of a new instance being created.
			intent.SetFlags(ActivityFlags.ClearTop |
				ActivityFlags.SingleTop);

			StartActivity(intent);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);

			FirebasePushNotificationManager.ProcessIntent(intent, true);
        }
    }
}
