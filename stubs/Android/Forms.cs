// Stand-in of the Xamarin.Forms Android platform (Xamarin.Forms.Platform.Android), which needs the
// Android workload. Forms.Init installs the platform services (main thread, timers, opening URIs,
// named sizes); the activity's LoadApplication does what the renderers do for the app's pages:
// it sends them Appearing and Disappearing as they are shown and hidden. Nothing is drawn: the
// console is the phone's screen, and what the user would see is printed there.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            Device.PlatformServices = new PlatformServices();
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
        }

        sealed class PlatformServices : IPlatformServices
        {
            static readonly HttpClient Http = new HttpClient();

            public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;

            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(action);

            public Ticker CreateTicker() => new PhoneTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                    return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }

            /// <summary>
            /// Android's text sizes in scaled pixels.
            /// </summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Body: return 16;
                    case NamedSize.Caption: return 12;
                    case NamedSize.Subtitle: return 16;
                    case NamedSize.Title: return 24;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Http.GetStreamAsync(uri);

            public IIsolatedStorageFile GetUserStoreForApplication() => new AppStorage();

            public void OpenUriAction(Uri uri) => Console.WriteLine("[browser] " + uri);

            public void QuitApplication() => Console.WriteLine("[app] quit");

            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => Looper.MainLooper.Post(() =>
                {
                    if (!callback())
                        timer.Dispose();
                }), null, interval, interval);
            }
        }

        sealed class PhoneTicker : Ticker
        {
            Timer _timer;

            protected override void EnableTimer() =>
                _timer = new Timer(_ => Looper.MainLooper.Post(() => SendSignals()), null, 0, 16);

            protected override void DisableTimer() => _timer?.Dispose();
        }

        sealed class PhoneDeviceInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);

            public override Size ScaledScreenSize => new Size(360, 640);

            public override double ScalingFactor => 3;
        }

        sealed class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        /// <summary>
        /// The app's private storage, in the app's files folder.
        /// </summary>
        sealed class AppStorage : IIsolatedStorageFile
        {
            static string PathOf(string path) => System.IO.Path.Combine(Android.App.Application.FilesDir, path);

            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(PathOf(path)));

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(PathOf(path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(PathOf(path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(PathOf(path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
                Task.FromResult<Stream>(new FileStream(PathOf(path), mode, access, share));
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FileImageSourceHandler
    {
        /// <summary>
        /// The bitmap of a file image; no image is decoded here.
        /// </summary>
        public Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default(CancellationToken)) =>
            Task.FromResult(imagesource is FileImageSource file && !string.IsNullOrEmpty(file.File) ? new Bitmap(file.File) : null);
    }

    /// <summary>
    /// Shows the app's pages as the Android renderers would: a page that comes on screen gets
    /// Appearing (and is printed), the page it covers gets Disappearing.
    /// </summary>
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application _application;

        protected void LoadApplication(Application application)
        {
            _application = application;

            application.PageAppearing += (sender, page) =>
            {
                if (!(page is NavigationPage) && !(page.Parent is MasterDetailPage master && master.Master == page))
                    Console.WriteLine("[page] " + page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : " \"" + page.Title + "\""));
            };
            application.PropertyChanging += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    Hide(TopPage());
            };
            application.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    Show(TopPage());
            };
            application.ModalPushing += (sender, e) => Hide(TopPage());
            application.ModalPushed += (sender, e) => Show(e.Modal);
            application.ModalPopped += (sender, e) =>
            {
                Hide(e.Modal);
                Show(TopPage());
            };

            Show(TopPage());
        }

        Page TopPage()
        {
            var main = _application.MainPage;
            return main?.Navigation.ModalStack.LastOrDefault() ?? main;
        }

        static void Show(Page page)
        {
            if (page == null)
                return;

            Follow(page);
            page.SendAppearing();

            if (page is MasterDetailPage masterDetail)
            {
                Show(masterDetail.Master);
                Show(masterDetail.Detail);
            }
        }

        static void Hide(Page page)
        {
            if (page == null)
                return;

            page.SendDisappearing();

            if (page is MasterDetailPage masterDetail)
            {
                Hide(masterDetail.Master);
                Hide(masterDetail.Detail);
            }
        }

        static readonly ConditionalWeakTable<Page, object> Followed = new ConditionalWeakTable<Page, object>();

        /// <summary>
        /// Navigation and tab pages swap their current page, a master-detail page its detail: the
        /// old one is hidden and the new one shown.
        /// </summary>
        static void Follow(Page page)
        {
            if (!(page is NavigationPage || page is TabbedPage || page is MasterDetailPage) || Followed.TryGetValue(page, out _))
                return;

            Followed.Add(page, null);
            var property = page is MasterDetailPage ? nameof(MasterDetailPage.Detail) : nameof(NavigationPage.CurrentPage);

            page.PropertyChanging += (sender, e) =>
            {
                if (e.PropertyName == property)
                    Hide(Current(page));
            };
            page.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == property && IsShown(page))
                    Show(Current(page));
            };

            // One shown inside another (the home page's tabs in its navigation page) swaps its own.
            if (Current(page) is Page current)
                Follow(current);
        }

        static Page Current(Page page) =>
            page is MasterDetailPage masterDetail ? masterDetail.Detail : ((IPageContainer<Page>)page).CurrentPage;

        static bool IsShown(Page page) => (bool)typeof(Page).GetField("_hasAppeared", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);
    }
}
