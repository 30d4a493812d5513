/*
 * Lists the users returned by ProfileService.GetBlockedUsers and lets the user unblock them or
 * open their profiles. The constructor starts the load under the busy indicator. Unblocking calls
 * the service first and, on success, removes the matching entry from BlockedUsers and sends
 * FiltersUpdatedMessage. Opening a profile pushes a ProfilePage for the given user GUID.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MivoVan.Models.Api;
using MivoVan.Services;
using MivoVan.Views;
using Xamarin.Forms;

namespace MivoVan.ViewModels
{
    public class BlockedUsersViewModel : BaseViewModel
    {
        #region Properties
        public ObservableCollectionEx<SimpleUserModel> BlockedUsers { get; set; }

        #endregion

        #region Ctor
        public BlockedUsersViewModel()
        {
            BlockedUsers = new ObservableCollectionEx<SimpleUserModel>();

            UnblockCommand = new Command(ExecUnblock);
            // Starts the load from the constructor without awaiting it.
            LoadBlockedUsers();
        }

        #endregion

        #region Load

        protected void LoadBlockedUsers()
        {
            ShowBussyIndicatorAsync(async () =>
            {
                await GetBlockedUsers();
            });
        }

        private async Task GetBlockedUsers()
        {
            var service = new ProfileService();

            var response = await service.GetBlockedUsers();

            if (response.IsSuccess)
            {
                // Appends the returned users to whatever BlockedUsers already holds. On failure
                // the service message is shown in an error dialog.
                BlockedUsers.AddRangeWithNotification(response.Users);
            }
            else
            {
                await ShowErrorMessageDialog(response.GetMessage());
            }
        }

        /// <summary>
        /// Each read builds a new Command.
        /// </summary>
        public ICommand OpenProfileCommand
        {
            get
            {
                return new Command(param =>
                {
                    ExecOpenProfile(param);
                });
            }
        }

        private async void ExecOpenProfile(object arg)
        {
            CommandInvokedLog(nameof(BlockedUsersViewModel), nameof(OpenProfileCommand));

            // Only a Guid argument leads to navigation; any other argument is ignored.
            if (arg is Guid guid)
            {
                var page = new ProfilePage { BackgroundColor = Color.Transparent };
                // The page's BindingContext is expected to be a ProfileViewModel, and the user
                // GUID is set on it before navigation.
                var vm = page.BindingContext as ProfileViewModel;
                vm.UserGuid = guid;

                await NavigateAsync(false, page);
            }
        }

        #endregion

        #region Commands

        public ICommand UnblockCommand { get; set; }

        public async void ExecUnblock(object arg)
        {
            CommandInvokedLog(nameof(BlockedUsersViewModel), nameof(UnblockCommand));

            // Expects a boxed Guid; null is ignored.
            if (arg == null)
                return;

            var blockUserId = (Guid)arg;
            var service = new ProfileService();

            var response = await service.UnblockUser(blockUserId);

            if (response.IsSuccess)
            {
                //remove the user from the blocked list
                var user = BlockedUsers.FirstOrDefault(i => i.UserId == blockUserId);
                if (user != null)
                {
                    BlockedUsers.Remove(user);
                    // Sent only when a matching entry was found and removed.
                    MessagingCenter.Send<BaseViewModel>(this, "FiltersUpdatedMessage");
                }
            }
            else
            {
                await ShowErrorMessageDialog(response.GetMessage());
            }
        }
        #endregion
    }
}
