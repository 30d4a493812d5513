/*
 * Backs a settings screen with a shout-out toggle and three commands that open sub-pages. The
 * constructor starts an asynchronous load of the user's settings, and the loaded value is written
 * into ShoutEnabled. Any later ShoutEnabled change runs SubscribeToShouts, which asks for
 * confirmation before turning shout-outs off and then sends the new value to the user service. The
 * _isUiLoading flag keeps the load itself from being sent back to the server.
 */
using System.Threading.Tasks;
using System.Windows.Input;

using MivoVan.Services;
using MivoVan.Models.Api;

using Xamarin.Forms;

using MivoVan.Views;
using MivoVan.Helpers.Messaging;
using System.ComponentModel;
using System;

namespace MivoVan.ViewModels
{
	public class SettingsViewModel : BaseViewModel
    {
        #region Private objects
        bool _isUiLoading;
        bool _isUiLoaded;
        /// <summary>
        /// Defaults to true until LoadUi overwrites it with the server value.
        /// </summary>
        bool _shoutEnabled = true;
        #endregion

		#region Constructor
		public SettingsViewModel()
        {
            // The handler is attached before LoadUi starts, so the ShoutEnabled assignment made
            // during loading does reach it; _isUiLoading is what suppresses that assignment.
            PropertyChanged += OnSettingsPropertyChanged;

            _isUiLoading = true;
            _isUiLoaded = false;

            // LoadUi is async void, so the constructor returns before the settings arrive.
            LoadUi();            
        }
		#endregion
		#region Private Methods
		/// <summary>
		/// Subscription to the Property Change event.
		/// </summary>
		private async void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ShoutEnabled))
            {
                await SubscribeToShouts();
            }
        }


        #endregion

        #region Command Properties
        public ICommand ToggleSystemConfig
        {
            get
            {
                // Each read of a command property builds a new Command around the matching Exec
                // method.
                return new Command(() => ExecOpenSystemConfigPage());
            }
        }

        public ICommand ToggleChangeEmail
        {
            get
            {
                return new Command(() => ExecOpenChangeEmailPage());
            }
        }

        public ICommand ToggleChangePassword
        {
            get
            {
                return new Command(() => ExecOpenChangePasswordPage());
            }
        }
        #endregion

        #region Commands

        void ExecOpenSystemConfigPage()
        {
            CommandInvokedLog("SettingsViewModel", "ToggleSystemConfig");

            var page = new SystemConfigurationPage()
            {
                BackgroundColor = Color.Transparent
            };

            // The push message is sent with BaseViewModel as its sender type, and IsModal is left
            // unset; the other two Exec methods follow the same pattern.
            MessagingCenter.Send<BaseViewModel, NavigationPushMessageArgs>(this, "NavigationPushMessage", new NavigationPushMessageArgs
            {
                Page = page
            });
        }

        void ExecOpenChangeEmailPage()
        {
            CommandInvokedLog("SettingsViewModel", "ToggleChangeEmail");

            var page = new ChangeEmailPage()
            {
                BackgroundColor = Color.Transparent
            };

            MessagingCenter.Send<BaseViewModel, NavigationPushMessageArgs>(this, "NavigationPushMessage", new NavigationPushMessageArgs
            {
                Page = page
            });
        }

        void ExecOpenChangePasswordPage()
        {
            CommandInvokedLog("SettingsViewModel", "ToggleChangePassword");

            var page = new ChangePasswordPage()
            {
                BackgroundColor = Color.Transparent
            };

            MessagingCenter.Send<BaseViewModel, NavigationPushMessageArgs>(this, "NavigationPushMessage", new NavigationPushMessageArgs
            {
                Page = page
            });
        }
        #endregion

        #region Public properties

        public bool ShoutEnabled
        {
            get => _shoutEnabled;
            set
            {
                if (_shoutEnabled == value) return;

                _shoutEnabled = value;
                OnPropertyChanged();
            }
        }

        public bool UiLoaded
        {
            get => _isUiLoaded;
            set
            {
                if (_isUiLoaded == value) return;

                _isUiLoaded = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Private Methods
        private async Task SubscribeToShouts()
        {
            // This returns while settings are loading, and also if the load failed, because
            // _isUiLoading then stays true.
            if (_isUiLoading) return;

            if (!_shoutEnabled)
            {
                // If the app-name resource is missing, the dialog title falls back to an empty
                // string.
                var confirmOut = await ShowQuestionDialog(AppResources.GetString("Appname") ?? "",
                                                            $"Are you sure you want to stop receiving {AppResources.GetString("Shoutout")} messages?",
                                                            "Yes",
                                                            "No");

                if (confirmOut)
                {
                    await SubscribeToShoutsAsync();
                }
                else
                {
                    // The field is reset directly, then the event is raised so the bound switch
                    // flips back. That event re-enters OnSettingsPropertyChanged, and with
                    // _shoutEnabled now true the call takes the else branch and sends ShoutOut =
                    // true.
                    _shoutEnabled = true;
                    OnPropertyChanged(nameof(ShoutEnabled));
                }
            }
            else
            {
                await SubscribeToShoutsAsync();
            }
        }

        private async Task SubscribeToShoutsAsync()
        {
            // If IsBusy is already true, the busy helper skips this lambda, so the server update
            // is not sent.
            await ShowBussyIndicatorAsync(async () =>
            {
                var service = new UserService();
                // The value of _shoutEnabled is read when the request is built, not when the
                // toggle changed.
                var response = await service.UpdateSystemConfiguratin(new Models.Api.User.UpdateSystemConfigurationDto
                {
                    ShoutOut = _shoutEnabled
                });

                if (!response.IsSuccess)
                {
                    await ShowErrorMessageDialog(response.GetMessage());
                }
            });
        }

        private async void LoadUi()
        {
            await ShowBussyIndicatorAsync(async () =>
            {
                _isUiLoading = true;

                var service = new UserService();
                var response = await service.GetUserSettings();

                if (response.IsSuccess)
                {
                    UiLoaded = true;
                    
                    // The setter raises PropertyChanged, and the async handler runs
                    // SubscribeToShouts synchronously up to its first check. That check still sees
                    // _isUiLoading as true and returns, so the loaded value is not sent back;
                    // _isUiLoading is cleared only on the next line for that reason.
                    ShoutEnabled = response.Settings.ShoutOutEnabled;
                    _isUiLoading = false;
                }
                else
                {
                    // On failure UiLoaded stays false and _isUiLoading stays true, so later
                    // toggles neither ask for confirmation nor reach the server.
                    await ShowErrorMessageDialog(response.GetMessage());
                }
            });            
        }
        #endregion
    }
}
