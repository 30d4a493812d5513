/*
 * Sends a password-reset request for the entered email through the login service, tells the user
 * the outcome, and goes back a page when it succeeds. The view binds Email and EmailIsInvalid, and
 * SubmitCommand runs SubmitExec. SubmitExec uses _busySending to stop overlapping requests, marks
 * blank input as invalid, and runs the request behind the busy indicator.
 */
using System.Windows.Input;
using MivoVan.Models.Api.Account;
using MivoVan.Services;
using Xamarin.Forms;

namespace MivoVan.ViewModels
{
    public class ForgotPasswordViewModel : BaseViewModel
    {
        private string _email;
        private bool _emailIsInvalid;
        /// <summary>
        /// Set while a request is in flight so repeated taps return early, and cleared in the
        /// finally block.
        /// </summary>
        private bool _busySending;

        public ForgotPasswordViewModel()
        {
        }

        public string Email
        {
            get { return _email; }
            set
            {
                if (value == _email) return;
                _email = value;
                OnPropertyChanged(nameof(Email));
            }
        }

        public bool EmailIsInvalid
        {
            get { return _emailIsInvalid; }
            set
            {
                if (value == _emailIsInvalid) return;
                _emailIsInvalid = value;
                OnPropertyChanged(nameof(EmailIsInvalid));
            }
        }

        public ICommand SubmitCommand
        {
            get
            {
                // A new command is built each time the property is read, and its parameter is
                // ignored.
                return new Commands.AsyncCommand(async param =>
                {
                    await SubmitExec();
                });
            }
        }

        public async System.Threading.Tasks.Task SubmitExec()
        {
            CommandInvokedLog(nameof(ForgotPasswordViewModel), "SubmitCommand");

            // Checked before validation, so a second tap during a request returns without touching
            // EmailIsInvalid.
            if (_busySending)
                return;

            // Only an empty or whitespace-only value is rejected here, and the email format is not
            // checked.
            if (string.IsNullOrWhiteSpace(Email))
            {
                EmailIsInvalid = true;
                return;
            }

            _busySending = true;

            // Cleared only after the blank check passes, so an earlier error flag stays shown
            // until a non-blank submit.
            EmailIsInvalid = false;

            try
            {
                await ShowBussyIndicatorAsync(async () =>
                {
                    var forgotPasswordDto = new ForgotPasswordDto
                    {
                        Email = Email,

                    };

                    var loginService = new UserLoginService();
                    var resultData = await loginService.RefreshPassword(forgotPasswordDto);

                    if (resultData.IsSuccess)
                    {
                        await ShowMessageDialog("Password reset", "You should receive an email with instructions to change your password.", "OK");
                        // Goes back only on success, so after an error the user stays on the page
                        // and can edit and resend.
                        NavigationPopCommand.Execute(null);
                    }
                    else
                    {
                        await ShowErrorMessageDialog(resultData.GetMessage());
                    }
                });
            }
            finally
            {
                // Reset however the request ends, so a failed or thrown request can be retried.
                _busySending = false;
            }
        }
    }
}
