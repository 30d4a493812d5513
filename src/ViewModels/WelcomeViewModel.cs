/*
 * Supplies a fixed list of three image file names, a bindable Position, and two commands that open
 * the login or sign-up page. Both commands go through OpenNewPage, which clears the first-run
 * setting and then sends a navigation message, leaving the actual push to whoever subscribes.
 */
using System.Collections.Generic;
using System.Windows.Input;
using MivoVan.Helpers;
using MivoVan.Helpers.Messaging;
using MivoVan.Views;
using Xamarin.Forms;

namespace MivoVan.ViewModels
{
    public class WelcomeViewModel : BaseViewModel
    {
        private int _position;

        /// <summary>
        /// Expression-bodied, so each read builds a new list instance.
        /// </summary>
        public List<string> Items => new List<string>(3)
        {
            "welcome_1.png",
            "welcome_2.png",
            "welcome_3.png"
        };

        /// <summary>
        /// Likewise, each read of this property creates a new Command object.
        /// </summary>
        public ICommand NavigateLoginCommand => new Command(param =>
        {
            CommandInvokedLog(nameof(WelcomeViewModel), "NavigateLoginCommand");
            OpenNewPage(new LoginPage());
        });

        public ICommand NavigateSignUpCommand => new Command(param =>
        {
            CommandInvokedLog(nameof(WelcomeViewModel), "NavigateSignUpCommand");
            OpenNewPage(new SignUpPage());
        });

        public int Position
        {
            get
            {
                return _position;
            }
            set
            {
                if (_position == value)
                {
                    return;
                }

                _position = value;
                OnPropertyChanged(nameof(Position));
            }
        }

        /// <summary>
        /// Marks the first run as done and requests navigation to the page.
        /// </summary>
        private void OpenNewPage(Page page)
        {
            // Cleared before the message is sent, so the flag turns off even if no subscriber
            // handles the navigation.
            Settings.IsFirstRun = false;

            MessagingCenter.Send<BaseViewModel, NavigationPushMessageArgs>(this, "NavigationPushMessage", new NavigationPushMessageArgs() { Page = page });
        }
    }
}
