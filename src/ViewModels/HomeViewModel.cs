/*
 * Drives the home list of nearby users by supplying pages from the home-screen user query to the
 * shared user-list base. It fetches the next page when the last group scrolls into view. The
 * filter-updated and RefreshHome messages trigger a full refresh, which clears the free-limit
 * flag, and each page load sets that flag again from the server. Location is sent until one send
 * succeeds. The gold, filter and shout-out commands do not navigate themselves; they broadcast a
 * navigation message with the page to push.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using MivoVan.Commands;
using MivoVan.Helpers;
using MivoVan.Helpers.Messaging;
using MivoVan.Models;
using MivoVan.Services;
using MivoVan.Views;
using Xamarin.Forms;

namespace MivoVan.ViewModels
{
    public class HomeViewModel : BaseUserListViewModel
    {
        public HomeViewModel()
        {
            // The subscription lasts as long as this instance; any BaseViewModel that sends
            // "FiltersUpdatedMessage" causes a full reload with the new filters.
            MessagingCenter.Subscribe<BaseViewModel>(this, "FiltersUpdatedMessage",
                OnFiltersUpdatedMessageReceived);

            MessagingCenter.Subscribe<MainTabbedPage>(this, "RefreshHome",
                RefreshHome);

            // The continuation observes a faulted paging task, so its exceptions are logged one by
            // one instead of going unobserved; Flatten unwraps nested aggregate exceptions first.
            ItemAppearingCommand = new AsyncCommand(async param =>
            {
                await ItemAppearingCommandExec(param).ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        var aggregateException = t.Exception.Flatten();

                        foreach (var ex in aggregateException.InnerExceptions)
                        {
                            App.NLogLogger.Error(ex, ex.Message);
                        }
                    }
                });
            });
        }

        #region Params

        public override int AdSpaceing => 17;

        private bool _gotLocation;

        /// <summary>
        /// Success is cached: after one send returns true, later calls return true without creating
        /// a LocationHelper. A false result is stored too, so the next call tries again.
        /// </summary>
        protected override async Task<bool> SendLocation()
        {
            if (_gotLocation)
                return true;

            var locationHelper = new LocationHelper();

            return _gotLocation = await locationHelper.SendCurrentLocation();
        }

        private bool _reachedFreeLimit;

        public bool ReachedFreeLimit
        {
            get => _reachedFreeLimit;
            set
            {
                if (_reachedFreeLimit == value) return;
                _reachedFreeLimit = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The search radius passed to the home-screen query: 100000 metres, that is 100 km.
        /// </summary>
        private readonly int _distanceInMeters = 100000;

        #endregion

        #region Commands

        private async Task ItemAppearingCommandExec(object param)
        {
            CommandInvokedLog(nameof(HomeViewModel), nameof(ItemAppearingCommand));

            var guid = Guid.NewGuid();

            App.NLogLogger.Debug($"Entering {nameof(HomeViewModel)} => {nameof(ItemAppearingCommandExec)} - > guid {guid} ");

            // Re-entrancy guard: the call is skipped while the base is already fetching users or
            // while an earlier appearance is still being handled.
            if (GettingUsers || _itemAppearingBusy)
            {
                App.NLogLogger.Debug($"Exiting {nameof(HomeViewModel)} => {nameof(ItemAppearingCommandExec)} - > guid {guid} - GettingUsers {GettingUsers} - _itemAppearingBusy {_itemAppearingBusy} ");

                return;
            }

            _itemAppearingBusy = true;

            var homeGroup = param as ITemplate;

            // Non-template items, ad rows, a logged-out state and a fully loaded list never
            // trigger paging. The busy flag is cleared before this early return so later
            // appearances are not blocked.
            if (homeGroup == null || !App.IsUserLoggedIn || homeGroup.Type == TempletEnum.Ad || _gotAllUsers)
            {
                _itemAppearingBusy = false;

                App.NLogLogger.Debug($"Exiting {nameof(HomeViewModel)} => {nameof(ItemAppearingCommandExec)} - > guid {guid} - homeGroup {homeGroup} - !App.IsUserLoggedIn {!App.IsUserLoggedIn} - homeGroup.Type {homeGroup?.Type} - _gotAllUsers {_gotAllUsers} ");

                return;
            }

            // Only the last group fetches more. For example, with _groupCount 5 the item with
            // Index 4 loads the next page, and items 0 to 3 do nothing.
            if (homeGroup.Index == _groupCount - 1)
            {
                LoadingMoreUsers = true;
                await GetUsers(false, "ItemAppearingCommandExec");
                LoadingMoreUsers = false;
            }

            _itemAppearingBusy = false;

            App.NLogLogger.Debug($"Exiting {nameof(HomeViewModel)} => {nameof(ItemAppearingCommandExec)} - > guid {guid} ");

        }

        /// <summary>
        /// The gold page is the only one of these three pushed modally; a new Command is built on
        /// each read of the property.
        /// </summary>
        public ICommand OpenGoldUpgradeCommand => new Command(ExecOpenGoldUpgrade);

        private void ExecOpenGoldUpgrade()
        {
            CommandInvokedLog(nameof(HomeViewModel), nameof(OpenGoldUpgradeCommand));

            var page = new GoldMembershipPage()
            {
                BackgroundColor = Color.Transparent
            };

            // Navigation is done by whoever subscribes to "NavigationPushMessage"; this view model
            // only supplies the page and the modal flag.
            MessagingCenter.Send<BaseViewModel, NavigationPushMessageArgs>(this, "NavigationPushMessage",
                new NavigationPushMessageArgs { Page = page, IsModal = true });
        }


        public ICommand FilterCommand => new Command<object>(ExecFilter);

        public void ExecFilter(object arg)
        {
            CommandInvokedLog(nameof(HomeViewModel), nameof(FilterCommand));

            var page = new FilterPage()
            {
                BackgroundColor = Color.Transparent
            };

            MessagingCenter.Send<BaseViewModel, NavigationPushMessageArgs>(this, "NavigationPushMessage",
                new NavigationPushMessageArgs { Page = page });
        }


        public ICommand ShoutCommand => new Command<object>(ExecShout);

        public void ExecShout(object arg)
        {
            CommandInvokedLog(nameof(HomeViewModel), nameof(ShoutCommand));


            var page = new ShoutOutPage()
            {
                BackgroundColor = Color.Transparent
            };

            MessagingCenter.Send<BaseViewModel, NavigationPushMessageArgs>(this, "NavigationPushMessage", new NavigationPushMessageArgs { Page = page });
        }

        #endregion

        #region Methods

        /// <summary>
        /// After the base reload, the free-limit flag is cleared; the first LoadUsers call then
        /// sets it again from the server.
        /// </summary>
        protected override async Task RefreshCommandExec()
        {
            await base.RefreshCommandExec();

            ReachedFreeLimit = false;
        }

        /// <summary>
        /// async void is needed because MessagingCenter callbacks return void; both message
        /// handlers share the same refresh path.
        /// </summary>
        private async void OnFiltersUpdatedMessageReceived(BaseViewModel obj)
        {
            MessageReceivedLog(nameof(HomeViewModel), "FiltersUpdatedMessage", nameof(OnFiltersUpdatedMessageReceived));
            await RefreshCommandExec();
        }

        private async void RefreshHome(MainTabbedPage obj)
        {
            MessageReceivedLog(nameof(HomeViewModel), nameof(RefreshHome), nameof(RefreshHome));
            await RefreshCommandExec();
        }


        private bool _itemAppearingBusy;

        /// <summary>
        /// Requests _take users after skipping _skip, using the current App filters. On failure it
        /// shows the server message and returns null. On success it updates ReachedFreeLimit and
        /// copies the status fields and the nested Users list into the response type the base
        /// expects.
        /// </summary>
        protected override async Task<Models.Api.SimpleUsersResponse> LoadUsers()
        {
            var app = Application.Current as App;

            var filters = app.Filters;

            var userService = new UserService();

            var response = await userService.GetHomeScreenUsers(_distanceInMeters, filters, _take, _skip, "LoadUsers");

            if (!response.IsSuccess)
            {
                await ShowErrorMessageDialog(response.Message);
                return null;
            }

            ReachedFreeLimit = response.NearByUsersDto.FreeUserLimitReached;

            return new Models.Api.SimpleUsersResponse
            {
                ErrorDescription = response.ErrorDescription,
                IsSuccess = response.IsSuccess,
                Message = response.Message,
                ModelState = response.ModelState,
                Users = response.NearByUsersDto.Users
            };
        }

        #endregion
    }
}
