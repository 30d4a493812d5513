/*
 * Backs a user list page that switches between favorites and admirers, both loaded by the base
 * list view model through LoadUsers. The IsFavorite flag picks which ProfileService call LoadUsers
 * makes. Switching the list or a refresh message from the tabbed page runs the base refresh unless
 * one is already running.
 */
using MivoVan.Models.Api;
using MivoVan.Models.Api.Profile;
using MivoVan.Services;
using MivoVan.Views;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace MivoVan.ViewModels
{
    public class FavoritesViewModel : BaseUserListViewModel
    {
        #region Private fields
        private bool _isFavorite = true;
        #endregion

        public FavoritesViewModel()
        {
            MessagingCenter.Subscribe<MainTabbedPage>(this, "RefreshFavorites", RefreshFavorites);
        }

        public bool IsFavorite
        {
            get { return _isFavorite; }
            set
            {
                _isFavorite = value;
                OnPropertyChanged(nameof(IsFavorite));
                // IsAdmirers is derived from the same field, so both bindings are notified.
                OnPropertyChanged(nameof(IsAdmirers));
            }
        }

        public bool IsAdmirers
        {
            get { return !_isFavorite; }
        }

        public ICommand SwitchCommand
        {
            get { return new Commands.AsyncCommand(async (param) => await SwitchCommandExec(param)); }
        }

        private async Task SwitchCommandExec(object param)
        {
            CommandInvokedLog(nameof(FavoritesViewModel), nameof(SwitchCommand));

            // The parameter is parsed from its text, such as "True" or "false"; other text makes
            // bool.Parse throw.
            bool isFavorite = bool.Parse(param.ToString());

            // Ignored while a refresh is running or when that list is already shown.
            if (RefreshCommandBusy || _isFavorite == isFavorite)
                return;

            IsFavorite = isFavorite;
            await RefreshCommandExec();
        }

        private async void RefreshFavorites(MainTabbedPage obj)
        {
            MessageReceivedLog(nameof(FavoritesViewModel), "RefreshFavorites", nameof(RefreshFavorites));

            if (!RefreshCommandBusy)
            {
                await RefreshCommandExec();
            }
        }
        protected override async Task<SimpleUsersResponse> LoadUsers()
        {
            var service = new ProfileService();

            return await (IsFavorite ? service.GetFavoriteUsers() : service.GetAdmirers());
        }
    }
}
