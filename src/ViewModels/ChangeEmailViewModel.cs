/*
 * Lets the user change their account email. LoadUi runs on construction: it fetches the user
 * settings, fills Email, and keeps the loaded address in _currentEmail. If that load fails, it
 * shows the error and sends NavigationPopMessage. Saving validates the fields, sends the email and
 * password in an UpdateMailPasswordDto to UserService.UpdateEmail, and on success pops the page by
 * message.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using MivoVan.Commands;
using MivoVan.Helpers;
using MivoVan.Models.Api.User;
using MivoVan.Services;
using Xamarin.Forms;

namespace MivoVan.ViewModels
{
    public class ChangeEmailViewModel : BaseViewModel
    {
        public ChangeEmailViewModel()
        {
            LoadUi();
        }

        #region Email

        string _email;
        string _oldPasswordForEmail;
        string _currentEmail;
        /// <summary>
        /// Plain auto-properties; IsDataInvalid raises PropertyChanged for them by hand.
        /// </summary>
        public bool EmailIsInvalid { get; set; }
        public bool OldPasswordForEmailIsInvalid { get; set; }

        /// <summary>
        /// True while Email differs from the address loaded by LoadUi. It calls Equals on Email, so
        /// Email must not be null.
        /// </summary>
        public bool EmailChanged => !Email.Equals(_currentEmail);

        public string Email
        {
            get
            {
                return _email;
            }

            set
            {
                if (_email == value) return;

                _email = value;
                OnPropertyChanged();
            }
        }

        public string OldPasswordForEmail
        {
            get
            {
                return _oldPasswordForEmail;
            }

            set
            {
                if (_oldPasswordForEmail == value) return;

                _oldPasswordForEmail = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Commands
        /// <summary>
        /// Each read builds a new AsyncCommand.
        /// </summary>
        public ICommand SaveCommand { get { return new AsyncCommand(ExecSave); } }

        private async Task ExecSave(object arg)
        {
            CommandInvokedLog(nameof(ChangeEmailViewModel), nameof(SaveCommand));

            // When a field is invalid, its flag is shown and nothing is sent.
            if (IsDataInvalid())
                return;

            await ShowBussyIndicatorAsync(async () =>
            {
                var service = new UserService();

                var updateMail = new UpdateMailPasswordDto
                {
                    Email = _email,
                    Password = _oldPasswordForEmail
                };
                // The password is sent as typed; it may be empty when the email is unchanged.
                var result = await service.UpdateEmail(updateMail);

                if (!result.IsSuccess)
                {
                    await ShowErrorMessageDialog(result.GetMessage());
                    return;
                }

                // On success, asks the navigation layer to pop this page.
                MessagingCenter.Send<BaseViewModel>(this, "NavigationPopMessage");
            });
        }

        #endregion

        #region Private Methods
        private bool IsDataInvalid()
        {
            // The password is required, with at least 5 characters, only when the email has
            // changed. For example, a changed email with "abcd" is flagged, while an unchanged
            // email never flags the password.
            OldPasswordForEmailIsInvalid = EmailChanged && (string.IsNullOrEmpty(OldPasswordForEmail) || OldPasswordForEmail.Length < 5);
            EmailIsInvalid = string.IsNullOrEmpty(Email) || !Validations.IsEmailValid(Email);

            OnPropertyChanged(nameof(EmailIsInvalid));
            OnPropertyChanged(nameof(OldPasswordForEmailIsInvalid));

            // Both flags are computed before returning, so both errors can show at once.
            return EmailIsInvalid || OldPasswordForEmailIsInvalid;
        }


        /// <summary>
        /// Async void and started from the constructor, so the view model exists before the
        /// settings arrive.
        /// </summary>
        private async void LoadUi()
        {
            await ShowBussyIndicatorAsync(async () =>
            {
                var service = new UserService();
                var result = await service.GetUserSettings();
                if (result.IsSuccess)
                {
                    Email = result.Settings.Email;
                    _currentEmail = result.Settings.Email;
                    // Clears the password field, so an unchanged email passes validation.
                    OldPasswordForEmail = string.Empty;
                }
                else
                {
                    await ShowErrorMessageDialog(result.GetMessage());
                    MessagingCenter.Send<BaseViewModel>(this, "NavigationPopMessage");
                }
            });
        }
        #endregion
    }
}
