/*
 * Acts as the application root: it sets resources, registers the API proxies with
 * DependencyService, subscribes to MessagingCenter messages and derives login state from the
 * stored access token. When logged in, it connects SignalR and restores purchase state, blocking
 * until both finish, and then sets up FCM, user filters and a connectivity handler. Static
 * properties hold login, token, gold and location state shared across the app. Login,
 * registration, logout and account deletion each update that state and end in SetOrChangeMainPage,
 * which swaps between MasterHomePage and a NavigationPage holding the login or welcome page. The
 * navigation helpers resolve the INavigation from the shape of the current MainPage.
 */
using System;
using Xamarin.Forms;
using NLog;
using NLog.Layouts;
using MivoVan.ViewModels;
using MivoVan.Models;
using MivoVan.Services;
using MivoVan.Views;
using MivoVan.Helpers.Logging;
using MivoVan.Helpers.Resources;
using MivoVan.Helpers.Messaging;
using MivoVan.Helpers;
using System.Threading.Tasks;
using MivoVan.UserControls;
using MivoVan.Models.Api.Subscription;
using MivoVan.Models.InAppPurchase;
using MivoVan.Models.Api.InAppPurchase;
using MivoVan.Models.Api.User;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;

namespace MivoVan
{
    public partial class App : Application
    {
        /// <summary>
        /// The order matters: CheckIfUserIsLoggedIn must run before the IsUserLoggedIn check and
        /// RestorePurchaseAsync, which both read the flag it sets, and SetOrChangeMainPage runs
        /// last while _initial is still true, so the first page is assigned synchronously.
        /// </summary>
        public App()
        {
            InitializeComponent();

            // This assignment replaces whatever resource dictionary InitializeComponent set.
            this.Resources = new MivoVanResources();

            // Queued rather than run inline, so the main-thread id is recorded after the
            // constructor returns.
            Device.BeginInvokeOnMainThread(() =>
            {
                ThreadHelper.Initialize(System.Environment.CurrentManagedThreadId);
            });

            // Registered by type so that later DependencyService.Get calls can resolve these
            // proxies.
            DependencyService.Register<MivoVanApiProxyAuth>();
            DependencyService.Register<MivoVanApiProxyChat>();
            DependencyService.Register<MivoVanApiProxyFcm>();
            DependencyService.Register<MivoVanApiProxyFeed>();
            DependencyService.Register<MivoVanApiProxyInAppPurchase>();
            DependencyService.Register<MivoVanApiProxyProfile>();
            DependencyService.Register<MivoVanApiProxyUser>();

            SubscribeToMessages();
            CheckIfUserIsLoggedIn();

            if (App.IsUserLoggedIn)
            {
                // Task.Run(...).Wait() blocks the constructor until the connection finishes; a
                // failure surfaces from Wait as an AggregateException and aborts construction.
                Task.Run(async () =>
                {
                    await SignalRService.Instance.Connect();
                }).Wait();
            }

            // Runs whether or not the user is logged in; RestorePurchaseAsync itself returns early
            // when logged out.
            Task.Run(async () =>
            {
                await this.RestorePurchaseAsync();
            }).Wait();

            FcmService.Instance.Initialize();

            Filters = new UsersFilterModel();

            CrossConnectivity.Current.ConnectivityChanged += ConnectivityChanged;

            SetOrChangeMainPage();
        }

        public static readonly Logger NLogLogger = NLogManager.Instance.GetLogger(App.AppName);
        /// <summary>
        /// Shared login flag; set at startup from stored credentials and then changed by the login,
        /// registration, logout and deletion handlers.
        /// </summary>
        public static bool IsUserLoggedIn { get; set; }
        public static string AccessToken { get; set; }
        /// <summary>
        /// Reads an application property and defaults to false when it is not set.
        /// </summary>
        public static bool LoginInProgress => Application.Current.GetPropertyValueSafe("LoginInProgress", false);
        public static bool IsProfileLoading = false;
        public static string AppName => "LanveZaApp";

        public UsersFilterModel Filters { get; set; }

        public static bool IsUserGold { get; set; } = false;

        public static Location LastLocation { get; set; } = null;

        /// <summary>
        /// True only until the first SetOrChangeMainPage call, which decides whether SetLoginPage
        /// assigns the page immediately or through the main-thread dispatcher.
        /// </summary>
        private bool _initial = true;

        private void CheckIfUserIsLoggedIn()
        {
            NLogLogger.Info("Entering: App => CheckIfUserIsLoggedIn");

            var credentialsService = DependencyService.Get<ICredentialsService>(DependencyFetchTarget.GlobalInstance);

            var accessToken = credentialsService.AccessToken;

            // Login state depends only on whether a token is stored, so a null, empty or
            // whitespace-only token counts as logged out.
            IsUserLoggedIn = !string.IsNullOrWhiteSpace(accessToken);
            AccessToken = accessToken;

            if (IsUserLoggedIn)
                NLogLogger.Info("App => CheckIfUserIsLoggedIn " + "The user is logged in!! Username: " + credentialsService.UserName);

            NLogLogger.Info("Exiting: App => CheckIfUserIsLoggedIn");
        }

        /// <summary>
        /// Recomputes IsUserGold from the backend subscription. If it is still current, the user is
        /// gold. If it has expired, all server subscriptions are disabled and the store is asked
        /// for an active purchase, which is re-registered on the server. Example: the server end
        /// date was yesterday but the store returns a renewed purchase, so a new record is created
        /// and IsUserGold becomes true.
        /// </summary>
        private async Task RestorePurchaseAsync()
        {
            NLogLogger.Info("Entering: App => RestorePurchaseAsync");

            if (!IsUserLoggedIn)
            {
                NLogLogger.Info("Exiting: App => RestorePurchaseAsync. User is not logged in!!");
                return;
            }

            var inAppPurchaseService = DependencyService.Get<IInAppPurchaseService>(DependencyFetchTarget.GlobalInstance);
            // Reset first, so a failed call or a missing subscription leaves the user non-gold.
            IsUserGold = false;

            var subscription = await inAppPurchaseService.ApiGetActiveSubscription();

            if (subscription.IsSuccess && subscription.Subscription != null)
            {

                // The end date is compared against UtcNow, so the stored value must be in UTC for
                // the check to be correct.
                if (subscription.Subscription.SubscriptionEnd < DateTime.UtcNow)
                {
                    await inAppPurchaseService.ApiDisableAllSubscriptions();

                    var references = await inAppPurchaseService.GetActiveSubscription();

                    // When the store reports no active purchase, the disabled state stands and
                    // IsUserGold stays false.
                    if (references != null)
                    {
                        var NewSubscriptionApiModel = new NewSubscriptionModel()
                        {
                            ProductId = references.ProductId,
                            PurchaseToken = references.PurchaseToken,
                            IsPayed = true,
                            SubscriptionStartUtc = references.SubscriptionStartUtc,
                            SubscriptionEndUtc = references.SubscriptionEndUtc
                        };

                        await inAppPurchaseService.ApiCreateSubscription(NewSubscriptionApiModel);
                        IsUserGold = true;
                    }
                }
                else
                {
                    IsUserGold = true;
                }

            }

            // Sent on every logged-in run, even when the lookup failed, so listeners can refresh
            // from IsUserGold.
            MessagingCenter.Send(this, "IsUserGoldUpdate");
            NLogLogger.Info("Exiting: App => RestorePurchaseAsync");
        }

        private void SubscribeToMessages()
        {
            NLogLogger.Info("Entering: App => SubscribeToMessages");

            // MessagingCenter matches on the sender type as well as the message name, so the same
            // message sent by BaseViewModel and by App needs two subscriptions.
            MessagingCenter.Subscribe<BaseViewModel>(this, "AuthLogOutMessage", async sender => await OnLogOutMessageReceive().ConfigureAwait(true));
            MessagingCenter.Subscribe<App>(this, "AuthLogOutMessage", async sender => await OnLogOutMessageReceive().ConfigureAwait(true));
            MessagingCenter.Subscribe<BaseViewModel, AuthLogInMessageArgs>(this, "AuthLogInMessage", async (sender, args) => await OnLogInMessageReceive(args).ConfigureAwait(true));
            MessagingCenter.Subscribe<BaseViewModel, AuthLogInMessageArgs>(this, "RegisterdMessage", async (sender, args) => await OnRegisterdMessage(args).ConfigureAwait(true));
            MessagingCenter.Subscribe<BaseViewModel>(this, "NavigationPopMessage", async sender => await OnNavgationPop(sender));
            MessagingCenter.Subscribe<BaseViewModel, NavigationPushMessageArgs>(this, "NavigationPushMessage", async (sender, args) => await OnNavigationPush(args));
            MessagingCenter.Subscribe<App, NavigationPushMessageArgs>(this, "NavigationPushMessage", async (sender, args) => await OnNavigationPush(args));
            // NotificationMessage is handled the same way whether it comes from FcmService or
            // SignalRService.
            MessagingCenter.Subscribe<FcmService, NotificationMessageArgs>(this, "NotificationMessage", (sender, args) => OnNotificationReceive(args));
            MessagingCenter.Subscribe<FcmService, string>(this, "ShowChatRoom", (sender, args) => OnShowChatRoomsRecive(args));
            MessagingCenter.Subscribe<SignalRService, NotificationMessageArgs>(this, "NotificationMessage", (sender, args) => OnNotificationReceive(args));

            NLogLogger.Info("Exiting: App => SubscribeToMessages");
        }

        /// <summary>
        /// Dispatches on args.Action, compared case-insensitively; null args or an unknown action
        /// fall through to the exit log. Each handled action returns early, so its exit log line is
        /// skipped.
        /// </summary>
        private void OnNotificationReceive(NotificationMessageArgs args)
        {
            NLogLogger.Info("Entering: App => OnNotificationReceive");

            try
            {
                if (args != null && "MarketingMessage".Equals(args.Action, StringComparison.OrdinalIgnoreCase))
                {
                    // The dialog is queued on the main thread, so an exception thrown inside this
                    // lambda happens later and is not caught by the surrounding try.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        var currentPage = Application.Current?.MainPage;

                        if (currentPage != null)
                        {
                            // Only an absolute MarketingUrl gets the More/Dismiss choice and opens
                            // the link on Ok; anything else shows a plain OK dialog.
                            if (Uri.TryCreate(args.MarketingUrl, UriKind.Absolute, out var marketingUri))
                            {
                                var dialogResult = await ModalDialogService.ShowModalDialog(args.Title, args.Message, "More", "Dismiss");

                                if (dialogResult == DialogResult.Ok)
                                {
                                    Device.OpenUri(marketingUri);
                                }
                            }
                            else
                            {
                                await ModalDialogService.ShowModalDialog(args.Title, args.Message, "OK", null);
                            }
                        }
                    });

                    return;
                }

                if (args != null && "FeedMessage".Equals(args.Action, StringComparison.OrdinalIgnoreCase))
                {
                    // Relayed as NewFeedItem with App as the sender, so subscribers must listen
                    // for the App sender type.
                    MessagingCenter.Send(this, "NewFeedItem");

                    return;
                }

                if (args != null && "AdministratorMessage".Equals(args.Action, StringComparison.OrdinalIgnoreCase))
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await ModalDialogService.ShowModalDialog(args.Title, args.Message, "OK", null);
                    });

                    return;
                }
            }
            catch
            {
            }

            NLogLogger.Info("Exiting: App => OnNotificationReceive");
        }

        /// <summary>
        /// Login sequence: set state, create the chat instance, restore purchases, upload the FCM
        /// token, swap to the home page, then ask for unread messages.
        /// </summary>
        private async Task OnLogInMessageReceive(AuthLogInMessageArgs args)
        {
            NLogLogger.Info("Entering: App => OnLogInMessageReceive");

            // Must be set before RestorePurchaseAsync, which returns early while this flag is
            // false.
            IsUserLoggedIn = true;
            AccessToken = args.AccessToken;
            await ChatService.GetInstance();

            await RestorePurchaseAsync();

            await FcmService.Instance.UploadDeviceFcmTokenAsync();

            SetOrChangeMainPage();

            MessagingCenter.Send(this, "UnreadMessagesReceive");
            NLogLogger.Info("Exiting: App => OnLogInMessageReceive");
        }

        /// <summary>
        /// Follows the login sequence, then defaults units to non-metric and opens the profile
        /// editor.
        /// </summary>
        private async Task OnRegisterdMessage(AuthLogInMessageArgs args)
        {
            NLogLogger.Info("Entering: App => OnRegisterdMessage");

            IsUserLoggedIn = true;
            AccessToken = args.AccessToken;
            await ChatService.GetInstance();

            await RestorePurchaseAsync();

            await FcmService.Instance.UploadDeviceFcmTokenAsync();

            Settings.IsMetricUnits = false;

            SetOrChangeMainPage();

            // Pushed after the main page swap, so the editor lands on the new page's navigation
            // stack.
            await OnNavigationPush(new NavigationPushMessageArgs() { Page = new ProfileEditPage(true) { BackgroundColor = Xamarin.Forms.Color.Transparent } });

            NLogLogger.Info("Exiting: App => OnRegisterdMessage");
        }

        /// <summary>
        /// Clears local state and the chat instance first; the stored credentials are deleted only
        /// after the FCM token deletion request and the SignalR disconnect.
        /// </summary>
        private async Task OnLogOutMessageReceive()
        {
            NLogLogger.Info("Entering: App => OnLogOutMessageReceive");

            IsUserLoggedIn = false;
            AccessToken = null;
            await ChatService.DisposeInstance();
            IsUserGold = false;

            var credentialsService = DependencyService.Get<ICredentialsService>(DependencyFetchTarget.GlobalInstance);
            await FcmService.Instance.DeleteDeviceFcmTokenAsync().ConfigureAwait(true);

            SignalRService.Instance.Disconnect();
            credentialsService.DeleteCredentials();

            SetOrChangeMainPage();

            MessagingCenter.Send(this, "IsUserGoldUpdate");

            NLogLogger.Info("Exiting: App => OnLogOutMessageReceive");
        }

        /// <summary>
        /// Logs the user out locally and then asks the server to delete the account. If the server
        /// deletion fails, the user sees an error, but the local logout still happens and the page
        /// still switches to login.
        /// </summary>
        public async Task ClearDataAndDeleteAccount()
        {
            NLogLogger.Info("Entering: App => ClearDataAndDeleteAccount");

            var credentialsService = DependencyService.Get<ICredentialsService>(DependencyFetchTarget.GlobalInstance);
            var profileService = new ProfileService();

            // Captured before DeleteCredentials so the token can be passed explicitly to the FCM
            // and account-deletion calls.
            var accessToken = credentialsService.AccessToken;

            IsUserLoggedIn = false;
            AccessToken = null;
            IsUserGold = false;

            credentialsService.DeleteCredentials();

            await ChatService.DisposeInstance();
            SignalRService.Instance.Disconnect();

            await FcmService.Instance.DeleteDeviceFcmTokenAsync(accessToken);

            var result = await profileService.DeleteAccount(accessToken);

            if (!result.IsSuccess)
            {
                await ModalDialogService.ShowModalDialog("Error", result.GetMessage() + Environment.NewLine + "Please log-in again later to complete account deletion.");
            }

            SetOrChangeMainPage();

            MessagingCenter.Send(this, "IsUserGoldUpdate");

            NLogLogger.Info("Exiting: App => ClearDataAndDeleteAccount");
        }

        /// <summary>
        /// Pushes args.Page, modally or not, onto the current navigation stack. Exceptions are
        /// logged and not rethrown.
        /// </summary>
        public async Task OnNavigationPush(NavigationPushMessageArgs args)
        {
            NLogLogger.Info("Entering: App => OnNavigationPush");

            try
            {
                // The page's old parent is cleared before it is pushed again.
                if (args.Page.Parent != null)
                {
                    NLogLogger.Info("App => OnNavigationPush - args.Page.Parent != null");
                    args.Page.Parent = null;
                    NLogLogger.Info("App => OnNavigationPush - ParentSet to null");
                }

                // The null-conditional call yields a null Task when no navigation is available,
                // and awaiting null would throw, hence the check below.
                Task pushTask;
                if (args.IsModal)
                    pushTask = GetCurrentNavigation()?.PushModalAsync(args.Page);
                else
                    pushTask = GetCurrentNavigation()?.PushAsync(args.Page);

                if (pushTask != null)
                    await pushTask;
            }
            catch (Exception ex)
            {
                NLogLogger.Error($"Error in  {nameof(App)} => {nameof(OnNavigationPush)}, Ex: {ex}");
                NLogLogger.Error("Error in  App => OnNavigationPush, Page type: " + args.Page.GetType().ToString());
            }

            NLogLogger.Info("Exiting: App => OnNavigationPush");
        }

        public async Task OnNavgationPop(BaseViewModel obj)
        {
            NLogLogger.Info("Entering: App => OnNavgationPop");

            var popTask = GetCurrentNavigation()?.PopAsync();
            if (popTask != null)
                await popTask;

            NLogLogger.Info("Exiting: App => OnNavgationPop");
        }

        /// <summary>
        /// Does nothing when GetCurrentNavigation finds no stack.
        /// </summary>
        public async Task OnNavigationPopToRoot()
        {
            var popTask = GetCurrentNavigation()?.PopToRootAsync();
            if (popTask != null)
                await popTask;
        }

        /// <summary>
        /// An async void handler, so its exceptions are not observable by the MessagingCenter
        /// sender.
        /// </summary>
        private async void OnShowChatRoomsRecive(string groupId)
        {
            // Pops to the root first, so the chat room sits directly above the root page.
            await OnNavigationPopToRoot();

            ChatRoomPage page = new ChatRoomPage() { BackgroundColor = Xamarin.Forms.Color.Transparent };
            ChatRoomViewModel viewModel = (page.BindingContext as ChatRoomViewModel);

            // GroupId is set before the push so the view model holds the room id when the page
            // appears.
            viewModel.GroupId = groupId;

            await OnNavigationPush(new NavigationPushMessageArgs { Page = page, IsModal = false});
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        protected override void OnSleep()
        {
            base.OnSleep();
        }

        private void ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            NLogLogger.Info("Entering: App => ConnectivityChanged");

            // Stores the latest connectivity state in Settings.
            Settings.IsConnected = e.IsConnected;

            NLogLogger.Info("Exiting: App => ConnectivityChanged");
        }

        /// <summary>
        /// For a MasterDetailPage, pushes go to the Detail page's stack. For a NavigationPage, they
        /// go to its own stack. Any other MainPage, or none, returns null, and callers then skip
        /// navigation.
        /// </summary>
        private INavigation GetCurrentNavigation()
        {
            NLogLogger.Info("Entering: App => GetCurrentNavigation");

            if (MainPage == null)
            {
                NLogLogger.Info("Exiting: App => GetCurrentNavigation, MainPage is null!!");
                return null;
            }

            if (MainPage is MasterDetailPage masterDetail)
            {
                NLogLogger.Info("Exiting: App => GetCurrentNavigation, MainPage is MasterDetailPage");
                return masterDetail.Detail.Navigation;
            }

            if (MainPage is NavigationPage navigationPage)
            {
                NLogLogger.Info("Exiting: App => GetCurrentNavigation, MainPage is NavigationPage");
                return navigationPage.Navigation;
            }

            NLogLogger.Info("Exiting: App => GetCurrentNavigation, returning null");
            return null;
        }

        public void SetOrChangeMainPage()
        {
            NLogLogger.Info("Entering: App => SetOrChangeMainPage");

            // The home page is assigned directly on the calling thread. Only the login path may be
            // deferred.
            if (IsUserLoggedIn)
                Application.Current.MainPage = new MasterHomePage();
            else
                SetLoginPage();

            // When SetLoginPage defers its assignment, this message can arrive before MainPage has
            // actually changed.
            MessagingCenter.Send<App>(this, "AuthStateChangedMessage");

            _initial = false;

            NLogLogger.Info("Exiting: App => SetOrChangeMainPage");
        }

        private void SetLoginPage()
        {
            NLogLogger.Info("Entering: App => SetLoginPage");

            // WelcomePage is shown on first run and LoginPage afterwards, each wrapped in a
            // NavigationPage so GetCurrentNavigation can find a stack.
            var page = !Settings.IsFirstRun ? (MivoVanContentPage)new LoginPage() : new WelcomePage();

            // During construction the page is set immediately, so MainPage exists when the
            // constructor returns. Later calls queue the assignment on the main thread.
            if (_initial)
            {
                Application.Current.MainPage = new NavigationPage(page);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Application.Current.MainPage = new NavigationPage(page);
                });
            }

            NLogLogger.Info("Exiting: App => SetLoginPage");
        }
    }
}
