/*
 * Wraps one user from a list and opens that user's profile when the command runs. The command
 * compares the signed-in user's id from the credentials service with the wrapped user's id. It
 * pushes the edit page for yourself and the read-only profile page for anyone else. An app-wide
 * flag blocks a second run while one is in progress, and a finally block clears it even if
 * navigation fails.
 */
using MivoVan.Models.Api;
using MivoVan.Services;
using MivoVan.Views;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace MivoVan.ViewModels
{
    public class HomePageUserViewModel : BaseViewModel
    {
        public HomePageUserViewModel()
        { }

        public HomePageUserViewModel(SimpleUserModel user) => User = user;

        #region Params

        public SimpleUserModel User { get; set; }

        #endregion

        #region Commands

        public ICommand ViewUserCommand => new Command(ExecViewUser);

        public async void ExecViewUser(object arg)
        {
            // Any profile navigation already running, from this or another list item, makes this
            // call return at once, so a double tap cannot push two pages.
            if (App.IsProfileLoading) return;

            App.IsProfileLoading = true;

            CommandInvokedLog(nameof(HomePageUserViewModel), nameof(ViewUserCommand));

            try
            {
                try
                {
                    var credentialsService = DependencyService.Get<ICredentialsService>();

                    var currentUserId = credentialsService.UserGuid;

                    if (currentUserId == User.UserId)
                    {
                        var page = new ProfileEditPage()
                        {
                            BackgroundColor = Color.Transparent,
                        };

                        await NavigateAsync(false, page);
                    }
                    else
                    {
                        var page = new ProfilePage()
                        {
                            BackgroundColor = Color.Transparent,
                        };

                        // The profile page creates its own view model, and UserGuid is set on it
                        // before the push so the page shows this user rather than a default one.
                        var vm = page.BindingContext as ProfileViewModel;
                        vm.UserGuid = User.UserId;

                        await NavigateAsync(false, page);
                    }
                }
                catch (Exception ex)
                {
                    // The error is shown as a dialog, and the outer finally still resets the
                    // loading flag so later taps work.
                    await ShowErrorMessageDialog(ex.Message);
                }
            }
            finally
            {
                App.IsProfileLoading = false;
            }
        }

        #endregion
    }
}
