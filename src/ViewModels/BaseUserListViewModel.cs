/*
 * Loads users page by page from the abstract LoadUsers into Items, packing them three to a row as
 * TemplateItem entries and, for users who are not gold, inserting an ad placeholder every
 * AdSpaceing rows. A refresh clears Items and the paging state, awaits SendLocation, then runs
 * GetUsers for the first page. A refresh can come from RefreshCommand, from InitialGetUsers on
 * first appearance, or from the IsUserGoldUpdate message. _skip, _groupCount and GotAllUsers carry
 * state from one GetUsers call to the next; once GotAllUsers is set, no further page loads until
 * the next refresh. _isLoading and _isGettingUsers keep refreshes and fetches from overlapping.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using MivoVan.Commands;
using MivoVan.Models;
using MivoVan.Models.Api;
using Xamarin.Forms;

namespace MivoVan.ViewModels
{
    public abstract class BaseUserListViewModel : BaseViewModel
    {
        #region Fields
        /// <summary>
        /// Set for the whole of RefreshCommandExec; a second refresh arriving while it is set
        /// returns at once.
        /// </summary>
        bool _isLoading;
        volatile bool _gettingUsers;

        /// <summary>
        /// The GetUsers task started by the latest refresh; a new refresh waits on it briefly if it
        /// is still running.
        /// </summary>
        protected Task _usersLoadTask;

        bool _loadingMoreUsers;
        bool _refreshCommandBusy;
        /// <summary>
        /// Count of users requested so far. It grows by _take after each non-empty page, even a
        /// short one, and goes back to 0 on refresh.
        /// </summary>
        protected int _skip;

        /// <summary>
        /// Running row counter. It gives each row its Index and decides where ads go; it is not
        /// reset between pages, only on refresh.
        /// </summary>
        protected int _groupCount;
        protected bool _gotAllUsers;
        /// <summary>
        /// Cleared once InitialGetUsers has finished its refresh, so later OnAppearing calls don't
        /// start the automatic load again.
        /// </summary>
        private bool _initialTasks = true;
        /// <summary>
        /// Page size. A page with fewer users than this marks the list as complete.
        /// </summary>
        protected int _take = 30;

        /// <summary>
        /// Set while GetUsers runs and cleared in its finally block. It stops a second GetUsers and
        /// makes RefreshCommandExec return early.
        /// </summary>
        bool _isGettingUsers;

        #endregion

        #region Properties

        /// <summary>
        /// Number of user rows between ad placeholders; any value of 0 or less, such as this
        /// default of -1, turns ads off.
        /// </summary>
        public virtual int AdSpaceing { get { return -1; } }
        #endregion


        #region Ctor

        protected BaseUserListViewModel()
        {
            Items = new ObservableCollectionEx<ITemplate>();
        }

        #endregion

        #region Public Properties
        public bool GettingUsers
        {
            get
            {
                return _gettingUsers;
            }
            set
            {
                _gettingUsers = value;
                OnPropertyChanged(nameof(GettingUsers));
            }
        }

        public bool LoadingMoreUsers
        {
            get
            {
                return _loadingMoreUsers;
            }
            set
            {
                _loadingMoreUsers = value;
                OnPropertyChanged(nameof(LoadingMoreUsers));
            }
        }

        public bool GotAllUsers
        {
            get { return _gotAllUsers; }
            set
            {
                // Raises PropertyChanged only when the value actually changes.
                if (_gotAllUsers == value) return;
                _gotAllUsers = value;
                OnPropertyChanged(nameof(GotAllUsers));
            }
        }

        public bool RefreshCommandBusy
        {
            get
            {
                return _refreshCommandBusy;
            }
            set
            {
                _refreshCommandBusy = value;
                OnPropertyChanged(nameof(RefreshCommandBusy));
            }
        }


        public ObservableCollectionEx<ITemplate> Items { get; set; }
        #endregion

        #region Commands

        public ICommand ItemAppearingCommand { get; internal set; }

        /// <summary>
        /// Each read builds a new AsyncCommand around RefreshCommandExec.
        /// </summary>
        public ICommand RefreshCommand
        {
            get
            {
                return new AsyncCommand(async param =>
                {
                    await RefreshCommandExec();
                });
            }
        }
        #endregion


        #region Methods

        #region Refresh
        protected virtual async Task RefreshCommandExec()
        {
            CommandInvokedLog(nameof(BaseUserListViewModel), nameof(RefreshCommand));

            // A refresh while another refresh or a fetch is running is dropped without touching
            // the busy flags.
            if (_isLoading || _isGettingUsers) return;


            // If the user is not logged in, the only effect is clearing RefreshCommandBusy and
            // _isLoading.
            if (App.IsUserLoggedIn)
            {
                _isLoading = true;
                RefreshCommandBusy = true;

                if (_usersLoadTask != null && !_usersLoadTask.IsCompleted)
                {
                    try
                    {
                        App.NLogLogger.Debug($"Entering BaseUserListViewModel => RefreshCommandExec - > if (_usersLoadTask != null && !_usersLoadTask.IsCompleted) ");
                        // Blocks the calling thread for up to 10 ms. Any exception from waiting or
                        // disposing is swallowed, and the refresh goes on either way.
                        _usersLoadTask.Wait(10);
                        _usersLoadTask.Dispose();
                        App.NLogLogger.Debug($"Exiting BaseUserListViewModel => RefreshCommandExec - > if (_usersLoadTask != null && !_usersLoadTask.IsCompleted) ");
                    }
                    catch
                    {
                        //likely this task still wasn't run, so creat a new one
                    }
                }

                // Resets the paging state before the first page, so GetUsers isn't stopped by a
                // GotAllUsers left over from the previous list.
                Items.Clear();
                _groupCount = 0;
                _skip = 0;
                GotAllUsers = false;
                LoadingMoreUsers = false;


                // The first page is loaded only when SendLocation reports true.
                var sendLocationResult = await SendLocation();

                if (sendLocationResult)
                {
                    _usersLoadTask = GetUsers(true);
                    await
                        _usersLoadTask;
                }
            }
            RefreshCommandBusy = false;
            _isLoading = false;
        }


        /// <summary>
        /// Hook run before each refresh load; an override that returns false leaves the list empty.
        /// </summary>
        protected virtual Task<bool> SendLocation()
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// callerName is filled in by CallerMemberName and only appears in the exit log.
        /// </summary>
        protected async Task GetUsers(bool isInitial, [CallerMemberName] string callerName = null)
        {
            App.NLogLogger.Debug("Entrence BaseUserListViewModel => GetUsers");

            if ((GotAllUsers) || _isGettingUsers) //if we have loaded all the users we aren't doing anything here
            {
                App.NLogLogger.Debug($"Exiting {nameof(BaseUserListViewModel)} => {nameof(GetUsers)} - > GotAllUsers {GotAllUsers}");
                return;
            }

            _isGettingUsers = true;
            try
            {
                // Exceptions from loading or building rows are logged at debug level and
                // swallowed. A null or unsuccessful response adds nothing and leaves GotAllUsers
                // false, so a later call tries again.
                var response = await LoadUsers(); //Must be overriden in inheriting viemodels

                var isGold = App.IsUserGold;
                if (response != null && response.IsSuccess)
                {
                    if (response.Users.Any()) //it may be 0, but at the end of the list
                    {
                        // The offset moves by a full _take, not by the number of users actually
                        // returned.
                        _skip += _take;
                        //we get the users in DataCellRow layout, so 3 users in a row, now we have to convert to template items
                        var users = response.Users.ToList();

                        // Example: 7 users give rows (0,1,2) and (3,4,5), then a row with only
                        // user 6. That last row lacks a third user, so GotAllUsers is set and the
                        // loop stops. Any row without User3 ends loading, so 8 users also end it.
                        for (int i = 0; i < users.Count; i += 3)
                        {
                            var newItem = new TemplateItem<UsersTemplateViewModel>();

                            newItem.Index = _groupCount++;
                            newItem.Type = TempletEnum.Users;
                            newItem.Value = new UsersTemplateViewModel();
                            newItem.Value.User1 = new HomePageUserViewModel(users[i]);


                            if (i + 1 < users.Count)
                            {
                                newItem.Value.User2 = new HomePageUserViewModel(users[i + 1]);
                            }
                            else
                            {
                                newItem.Value.User2 = null;
                            }

                            if (i + 2 < users.Count)
                            {
                                newItem.Value.User3 = new HomePageUserViewModel(users[i + 2]);
                            }
                            else
                            {
                                newItem.Value.User3 = null;
                                GotAllUsers = true; //if we load the last one, we don't need to load more
                            }
                            // Rows and ads are added through AddWithoutNotification.
                            // FireNotificationChanged is then called once after the loop,
                            // including when the loop breaks early.
                            Items.AddWithoutNotification(newItem);

                            if (GotAllUsers)
                                break;

                            // Example: with AdSpaceing 5, an ad follows the rows with Index 4, 9,
                            // 14 and so on, and the count carries across pages. The final partial
                            // row never gets an ad because the loop breaks before this check.
                            if (!isGold && AdSpaceing > 0 && _groupCount % AdSpaceing == 0)
                            {
                                var adspace = new TemplateItem<object>();
                                adspace.Type = TempletEnum.Ad;
                                Items.AddWithoutNotification(adspace);
                            }
                        }


                        Items.FireNotificationChanged();
                        //Skip is amount of people we have retrived from service
                        if (users.Count < _take)
                        {
                            // This return is inside the try, so the finally block still clears
                            // _isGettingUsers.
                            GotAllUsers = true; //if less then 30 users then most likely we loaded all of them
                            return;
                        }
                    }
                    else
                    {
                        // A successful but empty page ends loading.
                        GotAllUsers = true; //means the service returned nothing
                    }
                }
            }
            catch (Exception ex)
            {
                App.NLogLogger.Debug($"Exception {nameof(BaseUserListViewModel)} => {nameof(GetUsers)} - > Exception: {ex}");
            }
            finally
            {
                _isGettingUsers = false;
                App.NLogLogger.Debug($"Exiting BaseUserListViewModel => GetUsers - > CallerName " + callerName);
            }
        }

        /// <summary>
        /// Supplies one page of users; derived classes can page with the protected _skip and _take.
        /// </summary>
        protected abstract Task<SimpleUsersResponse> LoadUsers();


        /// <summary>
        /// InitialGetUsers is started without being awaited. The IsUserGoldUpdate subscription is
        /// made on each appearance.
        /// </summary>
        public override void OnAppearing()
        {
            MethodEnteringLog(nameof(BaseUserListViewModel), nameof(OnAppearing));

            base.OnAppearing();
            if (App.IsUserLoggedIn && _initialTasks)
                InitialGetUsers();

            MessagingCenter.Subscribe<App>(this, "IsUserGoldUpdate", OnIsUserGoldUpdate);

        }

        /// <summary>
        /// A change in gold status triggers a full refresh, so ad rows are added or dropped to
        /// match the new status.
        /// </summary>
        protected virtual async void OnIsUserGoldUpdate(App obj)
        {
            MessageReceivedLog(nameof(BaseUserListViewModel), "IsUserGoldUpdate", nameof(OnIsUserGoldUpdate));

            await RefreshCommandExec();
        }
        public override void OnDisappearing()
        {
            MethodEnteringLog(nameof(BaseUserListViewModel), nameof(OnDisappearing));

            base.OnDisappearing();
        }

        /// <summary>
        /// On iOS the refresh is delayed by 1.5 s. _initialTasks is cleared only after the refresh
        /// returns.
        /// </summary>
        protected async Task InitialGetUsers()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                //workaround
                await Task.Delay(1500);
            }
            await RefreshCommandExec();
            _initialTasks = false;
        }

        #endregion

        #endregion
    }
}
