/*
 * Changes the account password. The user enters the old password, a new one and a confirmation.
 * IsDataInvalid sets three flags and raises PropertyChanged for each. ExecSave sends the old and
 * new passwords in an UpdatePasswordDto to UserService.UpdatePassword. On success it sends
 * NavigationPopMessage; on failure it shows the service message.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using MivoVan.Commands;
using MivoVan.Models.Api.User;
using MivoVan.Services;
using Xamarin.Forms;

namespace MivoVan.ViewModels
{
    public class ChangePasswordViewModel : BaseViewModel
    {
        #region New Password

        string _oldPasswordForNewPassword;
        string _newPassword;
        string _confirmNewPassword;
        /// <summary>
        /// Plain auto-properties; IsDataInvalid raises PropertyChanged for them by hand.
        /// </summary>
        public bool NewPasswordIsInvalid { get; set; }
        public bool OldPasswordForNewPasswordIsInvalid { get; set; }
        public bool ConfirmNewPasswordIsInvalid { get; set; }

        /// <summary>
        /// True once either the new or the confirmation field has text. When both are empty, no
        /// field is flagged, so ExecSave goes on to the service call.
        /// </summary>
        public bool PasswordChanging => !string.IsNullOrEmpty(NewPassword) || !string.IsNullOrEmpty(ConfirmNewPassword);




        public string NewPassword
        {
            get
            {
                return _newPassword;
            }

            set
            {
                if (_newPassword == value) return;

                _newPassword = value;
                OnPropertyChanged();
            }
        }

        public string OldPasswordForNewPassword
        {
            get
            {
                return _oldPasswordForNewPassword;
            }

            set
            {
                if (_oldPasswordForNewPassword == value) return;

                _oldPasswordForNewPassword = value;
                OnPropertyChanged();
            }
        }

        public string ConfirmNewPassword
        {
            get
            {
                return _confirmNewPassword;
            }

            set
            {
                if (_confirmNewPassword == value) return;

                _confirmNewPassword = value;
                OnPropertyChanged();
            }
        }


        #endregion

        #region Commands


        private bool IsDataInvalid()
        {
            // For example, an old password "abcd" is flagged while a password is being changed.
            OldPasswordForNewPasswordIsInvalid = PasswordChanging && (string.IsNullOrEmpty(OldPasswordForNewPassword) || OldPasswordForNewPassword.Length < 5);
            // The new password needs at least 5 characters.
            NewPasswordIsInvalid = PasswordChanging && (string.IsNullOrEmpty(NewPassword) || NewPassword.Length < 5);
            // Uses a case-sensitive string comparison, so "Secret1" and "secret1" count as a
            // mismatch.
            ConfirmNewPasswordIsInvalid = PasswordChanging && (string.IsNullOrEmpty(ConfirmNewPassword) || !ConfirmNewPassword.Equals(NewPassword));


            OnPropertyChanged(nameof(OldPasswordForNewPasswordIsInvalid));
            OnPropertyChanged(nameof(NewPasswordIsInvalid));
            OnPropertyChanged(nameof(ConfirmNewPasswordIsInvalid));

            // All three flags are computed before returning, so every error can show at once.
            return OldPasswordForNewPasswordIsInvalid || NewPasswordIsInvalid || ConfirmNewPasswordIsInvalid;
        }


        /// <summary>
        /// Each read builds a new AsyncCommand.
        /// </summary>
        public ICommand SaveCommand { get { return new AsyncCommand(ExecSave); } }

        private async Task ExecSave(object arg)
        {
            CommandInvokedLog(nameof(ChangePasswordViewModel), nameof(SaveCommand));

            if (IsDataInvalid())
                return;

            await ShowBussyIndicatorAsync(async () =>
            {
                var service = new UserService();
                // The confirmation is checked only on the client and is not sent.
                var updatePass = new UpdatePasswordDto()
                {
                    NewPassword = this.NewPassword,
                    OldPassword = this.OldPasswordForNewPassword
                };
                var result = await service.UpdatePassword(updatePass);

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
    }
}
