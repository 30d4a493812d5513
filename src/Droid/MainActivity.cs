/*
 * Hosts the Xamarin.Forms app on Android. OnCreate sets the tab and toolbar layouts and caches the
 * toolbar view ids before base.OnCreate. It then initializes Forms, crash reporting, custom
 * renderers, maps, dialogs, ads, mobile services, SQLite and image caching, preloads chat images,
 * loads the App and handles any push-notification intent. The toolbar's title, subtitle and logo
 * views are looked up again on every resume and before each SetTitle, SetSubtitle or SetIcon call,
 * and those calls only switch which of the three views is visible. Permission and billing results
 * are forwarded to their plugins.
 */
using System;
using System.Reflection;
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using CarouselView.FormsPlugin.Android;
using FFImageLoading;
using FFImageLoading.Config;
using FFImageLoading.Forms.Platform;
using Android.Gms.Ads;
using HockeyApp.Android;
using Microsoft.WindowsAzure.MobileServices;
using Plugin.Connectivity;
using Plugin.CurrentActivity;
using Plugin.FirebasePushNotification;
using Plugin.Permissions;
using RoundedBoxView.Forms.Plugin.Droid;
using SQLitePCL;
using Xamarin.Forms;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;
using Plugin.InAppBilling;
using MivoVan.Models.Tables;
using MivoVan.Helpers.Logging;
using Android.Support.V7.App;
using MivoVan.UserControls;

namespace MivoVan.Droid
{
    /// <summary>
    /// Listing Orientation and ScreenSize in ConfigurationChanges means rotation or resizing does
    /// not recreate the activity. MainLauncher is false because SplashActivity starts this
    /// activity.
    /// </summary>
    [Activity(Label = "@string/app_name", Icon = "@drawable/icon", Theme = "@style/MivoVanTheme", MainLauncher = false, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
	public class MainActivity : FormsAppCompatActivity, MivoVan.Models.IMainActivity
	{
        /// <summary>
        /// These ids are cached in OnCreate so InitializeTitleAndLogo can find the custom toolbar
        /// views later.
        /// </summary>
        private int _toolbarId;
        private int _toolbarTitleId;
		private int _toolbarSubtitleId;
		private int _toolbarIconId;

        /// <summary>
        /// These stay null until the toolbar has been inflated. InitializeTitleAndLogo overwrites
        /// them whenever it finds the toolbar.
        /// </summary>
        private TextView _title;
		private TextView _subTitle;
		private ImageView _logo;

        protected override void OnCreate(Bundle bundle)
        {
            // These must be set before base.OnCreate, because FormsAppCompatActivity reads them
            // when it builds its tab bar and toolbar.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;
			
			FirebasePushNotificationManager.IconResource = Resource.Drawable.icon;

            _toolbarId = Resource.Id.toolbar;
            _toolbarTitleId = Resource.Id.toolbarTitle;
			_toolbarSubtitleId = Resource.Id.toolbarSubtitle;
			_toolbarIconId = Resource.Id.toolbarIcon;

            // base.OnCreate runs only after the layout resources above are assigned.
            base.OnCreate(bundle);

            // Forms must be initialized before any renderer Init call and before LoadApplication.
            Xamarin.Forms.Forms.Init(this, bundle);

            InitializeHockeyApp();

            CarouselViewRenderer.Init();
            RoundedBoxViewRenderer.Init();
			
            Xamarin.FormsMaps.Init(this, bundle);

            UserDialogs.Init(this);
            
			// Touches the carousel type so its assembly is loaded before any XAML refers to it.
			LoadCarouselViewAssembly();

			// The ad SDK is initialized here, before any AdViewRenderer can request an ad.
			MobileAds.Initialize(ApplicationContext, AppConfig.AdmobAppId);

			// Mobile services and the SQLite native provider are set up before LoadApplication, so
			// App code can use them straight away.
			CurrentPlatform.Init();
			Batteries.Init();
			CachedImageRenderer.Init(false);

			// The image service is configured with the app's logger before LoadImages, which is
			// its first use.
			var config = new Configuration
			{
				Logger = new MivoVan.Helpers.Logging.FFImageLogger()
			};
			ImageService.Instance.Initialize(config);

            // Preloading puts the chat bubble and icon images into the image cache so chat screens
            // do not wait on them the first time.
            LoadImages();

			LoadApplication(new App());

			// Handles a notification intent that started this activity. OnNewIntent covers intents
			// that arrive while the activity already exists.
			FirebasePushNotificationManager.ProcessIntent(this.Intent, true);
        }

		protected override void OnResume()
		{
			base.OnResume();

            // The toolbar views can be replaced while the app runs, so the cached references are
            // refreshed on each resume.
            InitializeTitleAndLogo();
		}

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            // Forwarding to the permissions plugin lets its pending permission requests complete.
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
			base.OnActivityResult(requestCode, resultCode, data);

			// Any exception from the billing handler is logged at Info level and swallowed, so it
			// never escapes this callback.
			try
			{
				InAppBillingImplementation.HandleActivityResult(requestCode, resultCode, data);
			}
			catch(Exception e)
			{
				App.NLogLogger.Info("{0} => {1} => Exception: {2}", nameof(MainActivity), nameof(OnActivityResult), e.Message);
			}
        }

		protected override void OnDestroy()
		{
			base.OnDestroy();

            // Unregistering happens in both OnPause and OnDestroy.
            UpdateManager.Unregister();
		}

		protected override void OnPause()
		{
			base.OnPause();

            UpdateManager.Unregister();
        }

		protected override void OnNewIntent(Intent intent)
		{
			base.OnNewIntent(intent);

			FirebasePushNotificationManager.ProcessIntent(intent, true);
		}

        /// <summary>
        /// The title view is shown only when all three toolbar views were found; otherwise the call
        /// does nothing. SetTitle hides the subtitle, so call SetSubtitle after SetTitle.
        /// </summary>
        public void SetTitle(string title)
        {
            InitializeTitleAndLogo();

			if (_title == null || _subTitle == null || _logo == null)
				return;

			_subTitle.Visibility = Android.Views.ViewStates.Gone;

            _title.Visibility = Android.Views.ViewStates.Visible;
            _title.Text = title;

			_logo.Visibility = Android.Views.ViewStates.Gone;
        }

		/// <summary>
		/// Shows the subtitle but leaves the title and logo visibility unchanged. It has no effect
		/// if any toolbar view is missing.
		/// </summary>
		public void SetSubtitle(string subtitle)
        {
			InitializeTitleAndLogo();

            if (_title == null || _subTitle == null || _logo == null)
				return;

			_subTitle.Visibility = Android.Views.ViewStates.Visible;
			_subTitle.Text = subtitle;
        }

        /// <summary>
        /// Shows only the bitmap logo and hides both text views. A later SetTitle hides the logo
        /// again.
        /// </summary>
        public void SetIcon(Android.Graphics.Bitmap bm)
        {
			InitializeTitleAndLogo();

			if (_title == null || _subTitle == null || _logo == null)
				return;

			_subTitle.Visibility = Android.Views.ViewStates.Gone;

			_title.Visibility = Android.Views.ViewStates.Gone;

			_logo.Visibility = Android.Views.ViewStates.Visible;
			_logo.SetImageBitmap(bm);
        }

		private void LoadImages()
		{
			ImageService.Instance.LoadCompiledResource("hm_chatMessage_other_top.png").Preload();
			ImageService.Instance.LoadCompiledResource("hm_chatMessage_other_middle.png").Preload();
			ImageService.Instance.LoadCompiledResource("hm_chatMessage_other_bottom.png").Preload();

			ImageService.Instance.LoadCompiledResource("hm_chatMessage_my_top.png").Preload();
			ImageService.Instance.LoadCompiledResource("hm_chatMessage_my_middle.png").Preload();
			ImageService.Instance.LoadCompiledResource("hm_chatMessage_my_bottom.png").Preload();

			ImageService.Instance.LoadCompiledResource("loading.png").Preload();
			ImageService.Instance.LoadCompiledResource("hm_close.png").Preload();
			ImageService.Instance.LoadCompiledResource("hm_search.png").Preload();
			ImageService.Instance.LoadCompiledResource("hm_send_message.png").Preload();
			ImageService.Instance.LoadCompiledResource("hm_send_image.png").Preload();
		}

		/// <summary>
		/// If the toolbar is not found, the previously cached views are kept, and they may still be
		/// null. A view with an unexpected type makes the cast throw.
		/// </summary>
		private void InitializeTitleAndLogo()
		{
			var toolBar = (Android.Support.V7.Widget.Toolbar)this.FindViewById(_toolbarId);

			if (toolBar != null)
			{
				_title = (TextView)toolBar.FindViewById(_toolbarTitleId);
				_subTitle = (TextView)toolBar.FindViewById(_toolbarSubtitleId);
				_logo = (ImageView)toolBar.FindViewById(_toolbarIconId);
			}
		}

        private void InitializeHockeyApp()
        {
            // Registration is skipped when the id is blank or equals the literal "HockeyAppId".
            if (string.IsNullOrWhiteSpace(AppConfig.HockeyAppId) || AppConfig.HockeyAppId == "HockeyAppId")
            {
                return;
            }

            // The listener attaches collected logs and the stored user name to each crash report.
            CrashManager.Register(this, AppConfig.HockeyAppId, new MyCrashManagerListener());
            HockeyApp.Android.Metrics.MetricsManager.Register(Application, AppConfig.HockeyAppId);
        }

        /// <summary>
        /// This will ensure that the assembly for Xamarin.Forms.CarouselView is 
        /// loaded so that the XAML can resolve the namespace.
        /// </summary>
        private static void LoadCarouselViewAssembly()
        {
            var carouselType = typeof(Xamarin.Forms.CarouselView);
            Assembly assembly = Assembly.Load(carouselType.FullName);
        }

        /// <summary>
        /// Crashes are uploaded without asking the user. Description and UserID return an empty
        /// string on any exception, so a failure to gather logs or the user name never blocks the
        /// report.
        /// </summary>
        private class MyCrashManagerListener : CrashManagerListener
        {
            public override bool ShouldAutoUploadCrashes()
            {
                return true;
            }

            public override string Description
            {
                get
                {
                    try
                    {
                        return NLogManager.Instance.CollectLogs();
                    }
                    catch 
                    {
                        return string.Empty;
                    }
                }
            }

            public override string UserID
            {
                get
                {
                    try
                    {
                        // Inside MivoVan.Droid this resolves to the Android CredentialsService,
                        // which reads from the platform account store.
                        var credentialsService = new Services.CredentialsService();

                        return credentialsService.UserName;
                    }
                    catch 
                    {
                        return string.Empty;
                    }
                }
            }
        }
    }
}
