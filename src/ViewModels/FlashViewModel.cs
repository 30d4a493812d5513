/*
 * Shows one user list that switches between new users and users who viewed the current user, built
 * on BaseUserListViewModel. LoadUsers picks the matching UserService call according to IsNewUsers
 * and passes the base class's _take and _skip. SwitchCommand changes the mode and refreshes, and
 * "RefreshFlash" messages refresh unless a refresh is already running. When the last group
 * appears, ItemAppearingCommandExec loads more users, and its busy flag stops overlapping loads.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using MivoVan.Models;
using MivoVan.Models.Api;
using MivoVan.Services;
using MivoVan.Views;
using Xamarin.Forms;

namespace MivoVan.ViewModels
{
    public class FlashViewModel : BaseUserListViewModel
    {
        /// <summary>
        /// Set for the whole of ItemAppearingCommandExec; it is cleared on every return path.
        /// </summary>
        private bool _itemAppearingBusy;
        private bool _isNewUsers = true;

        #region properties

        public bool IsNewUsers
        {
            get { return _isNewUsers; }
            // Raises both properties because IsWhoViewMe is simply the negation of the same field.
            set
            {
                _isNewUsers = value;
                OnPropertyChanged(nameof(IsNewUsers));
                OnPropertyChanged(nameof(IsWhoViewMe));
            }
        }

        public bool IsWhoViewMe
        {
            get { return !_isNewUsers; }
        }

        #endregion

        #region commands

        public FlashViewModel()
        {
            ItemAppearingCommand = new Commands.AsyncCommand(ItemAppearingCommandExec);

            MessagingCenter.Subscribe<MainTabbedPage>(this, "RefreshFlash", RefreshFlash);
        }

        public ICommand SwitchCommand
        {
            get { return new Commands.AsyncCommand(async (param) => await SwitchCommandExec(param)); }
        }

        private async Task SwitchCommandExec(object param)
        {
            CommandInvokedLog(nameof(FlashViewModel), nameof(SwitchCommand));
            // The parameter is parsed from its string form with bool.Parse, so "True" or "false"
            // work and any other text throws FormatException. The method returns without reloading
            // if a refresh is running or that mode is already selected.
            var isNewUsers = bool.Parse(param.ToString());
            if (RefreshCommandBusy || _isNewUsers == isNewUsers)
                return;
            IsNewUsers = isNewUsers;
            await RefreshCommandExec();
        }


        #endregion


        #region methods

        private async void RefreshFlash(MainTabbedPage obj)
        {
            MessageReceivedLog(nameof(FlashViewModel), nameof(RefreshFlash), "RefreshFlash");
            // Skips the message if a refresh is already running.
            if (!RefreshCommandBusy)
            {
                await RefreshCommandExec();
            }
        }

        private async Task ItemAppearingCommandExec(object param)
        {
            var guid = Guid.NewGuid();
            App.NLogLogger.Debug($"Entering {nameof(FlashViewModel)} => {nameof(ItemAppearingCommandExec)} - > guid {guid} ");

            if (GettingUsers || _itemAppearingBusy)
            {
                App.NLogLogger.Debug($"Exiting {nameof(FlashViewModel)} => {nameof(ItemAppearingCommandExec)} - > guid {guid} - GettingUsers {GettingUsers} - _itemAppearingBusy {_itemAppearingBusy} ");
                return;
            }
            _itemAppearingBusy = true;
            

            var homeGroup = param as ITemplate;
            // Exits for parameters that are not an ITemplate, for logged-out users, for ad
            // entries, or once _gotAllUsers is set.
            if (homeGroup == null || !App.IsUserLoggedIn || homeGroup.Type == TempletEnum.Ad || _gotAllUsers)
            {
                _itemAppearingBusy = false;
                App.NLogLogger.Debug($"Exiting {nameof(FlashViewModel)} => {nameof(ItemAppearingCommandExec)} - > guid {guid} - homeGroup {homeGroup} - !App.IsUserLoggedIn {!App.IsUserLoggedIn} - homeGroup.Type {homeGroup?.Type} - _gotAllUsers {_gotAllUsers} ");
                return;
            }

            // Only the last group triggers a load: with _groupCount 5, only Index 4 does.
            if (homeGroup.Index == _groupCount - 1)
            {
                LoadingMoreUsers = true;
                await GetUsers(false, nameof(ItemAppearingCommandExec));
                LoadingMoreUsers = false;
            }

            _itemAppearingBusy = false;
            App.NLogLogger.Debug($"Exiting {nameof(FlashViewModel)} => {nameof(ItemAppearingCommandExec)} - > guid {guid} ");
        }

        protected override async Task<SimpleUsersResponse> LoadUsers()
        {
            var service = new UserService();
            // A new UserService is created per call, and the mode picks which endpoint receives
            // the same paging values.
            return IsNewUsers ? await service.GetFlashNewUsers(_take, _skip) : await service.GetFlashWhoViewedMe(_take, _skip);
        }

        #endregion
    }
}
