/*
 * Backs a sign-up form with bindable input fields, a per-field invalid flag for the view to
 * highlight, and two async commands. The sign-up command first runs IsSignUpDataInvalid, which
 * refreshes every flag. Only when all checks pass does it register the account, log in with the
 * same credentials, broadcast the login details over MessagingCenter and connect the SignalR
 * service. The terms command navigates to a terms page under the busy indicator.
 */
using MivoVan.Helpers;
using MivoVan.Helpers.Messaging;
using MivoVan.Models.Api.Account;
using MivoVan.Services;
using MivoVan.Views;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace MivoVan.ViewModels
{
    public class SignUpViewModel : BaseViewModel
    {
        #region -- Private helpers --
        private string _email;
        private string _username;
        private string _password;
        private string _confirmPassword;
        private bool _agreeToTerms;
        private bool _emailIsInvalid;
        private bool _usernameIsInvalid;
        private bool _passwordIsInvalid;
        private bool _confirmPasswordIsInvalid;
        private bool _isUserAdult;
        #endregion -- Private helpers --

        #region -- Public properties --
        /// <summary>
        /// Like every property below, the setter returns early on an equal value, so
        /// OnPropertyChanged fires only on a real change; strings compare by value.
        /// </summary>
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

        /// <summary>
        /// Within this class it is set only by IsSignUpDataInvalid and not by Email's setter, so it
        /// reflects the value at the last sign-up attempt rather than live typing.
        /// </summary>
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

        public string Username
        {
            get { return _username; }
            set
            {
                if (value == _username) return;
                _username = value;
                OnPropertyChanged(nameof(Username));
            }
        }

        public bool UsernameIsInvalid
        {
            get { return _usernameIsInvalid; }
            set
            {
                if (value == _usernameIsInvalid) return;
                _usernameIsInvalid = value;
                OnPropertyChanged(nameof(UsernameIsInvalid));
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                if (value == _password) return;
                _password = value;
                OnPropertyChanged(nameof(Password));
            }
        }

        public bool PasswordIsInvalid
        {
            get { return _passwordIsInvalid; }
            set
            {
                if (value == _passwordIsInvalid) return;
                _passwordIsInvalid = value;
                OnPropertyChanged(nameof(PasswordIsInvalid));
            }
        }

        public string ConfirmPassword
        {
            get { return _confirmPassword; }
            set
            {
                if (value == _confirmPassword) return;
                _confirmPassword = value;
                OnPropertyChanged(nameof(ConfirmPassword));
            }
        }

        public bool ConfirmPasswordIsInvalid
        {
            get { return _confirmPasswordIsInvalid; }
            set
            {
                if (value == _confirmPasswordIsInvalid) return;
                _confirmPasswordIsInvalid = value;
                OnPropertyChanged(nameof(ConfirmPasswordIsInvalid));
            }
        }

        public bool AgreeToTerms
        {
            get { return _agreeToTerms; }
            set
            {
                if (value == _agreeToTerms) return;
                _agreeToTerms = value;
                OnPropertyChanged(nameof(AgreeToTerms));
            }
        }

        public bool IsUserAdult
        {
            get { return _isUserAdult; }
            set
            {
                if (value == _isUserAdult) return;
                _isUserAdult = value;
                OnPropertyChanged(nameof(IsUserAdult));
            }
        }

        public ICommand SignUpCommand { get; set; }

        public ICommand TermsAndConditionsCommand { get; set; }
        #endregion -- Public properties --

        #region -- Constructor --
        public SignUpViewModel()
        {
            this.SignUpCommand = new Commands.AsyncCommand(ExecSignUp);
            this.TermsAndConditionsCommand = new Commands.AsyncCommand(ExecTermsAndConditions);
        }
        #endregion -- Constructor --

        #region -- Private helpers --
        /// <summary>
        /// When validation fails it reports problems and stops before any service call. Otherwise
        /// it runs sign-up, then login, then the message and the SignalR connect, in that order,
        /// all under one busy indicator.
        /// </summary>
        private async Task ExecSignUp(object arg)
        {
            CommandInvokedLog(nameof(SignUpViewModel), "SignUpCommand");

            if (IsSignUpDataInvalid())
            {
                var errors = new List<string>();

                // Only the terms and age failures produce a dialog; field errors show solely
                // through the invalid flags. For example, with both boxes checked and an empty
                // Username, errors stays empty and no dialog appears.
                if (!AgreeToTerms)
                {
                    errors.Add("You must accept terms and conditions, if you wish to continue.");
                }
                if (!IsUserAdult)
                {
                    errors.Add("You must be atelast 18 years old, if you wish to continue.");
                }

                if (errors.Count > 0)
                {
                    await ShowErrorMessageDialog(string.Join("\n", errors));
                }
            }
            else
            {
                await ShowBussyIndicatorAsync(async () =>
                {
                    var userService = new UserLoginService();
                    var signUpResponse = await userService.SignUp(Email, Username, Password, ConfirmPassword);

                    if (signUpResponse.IsSuccess)
                    {
                        // Logs in right after registering, using the same Username and Password.
                        // If this login fails, the account already exists but only the login error
                        // is shown.
                        var loginResponse = await userService.Login(Username, Password);
                        if (loginResponse.IsSuccess)
                        {
                            // Subscribers must listen with BaseViewModel as the sender type and
                            // exactly this key string. The args carry the entered credentials and
                            // the token from the login response.
                            MessagingCenter.Send<BaseViewModel, AuthLogInMessageArgs>(this, "RegisterdMessage", new AuthLogInMessageArgs
                            {
                                UserName = Username,
                                Password = Password,
                                AccessToken = loginResponse.TokenLoginResponse.AccessToken
                            });
                            // Connects only after a successful login, and after the message has
                            // been sent.
                            await SignalRService.Instance.Connect();
                        }
                        else
                        {
                            await ShowErrorMessageDialog(loginResponse.GetMessage());
                        }
                        // Runs whenever sign-up succeeded, even when the following login failed.
                        App.NLogLogger.Info("SignUpViewModel => ExecSignUp => User is registered!  Username: " + Username);
                    }
                    else
                    {
                        await ShowErrorMessageDialog(signUpResponse.GetMessage());
                    }
                }
            );
            }
        }

        private async Task ExecTermsAndConditions(object arg)
        {
            CommandInvokedLog(nameof(SignUpViewModel), "TermsAndConditionsCommand");

            await ShowBussyIndicatorAsync(async () =>
            {
                await NavigateAsync(false, new TermsOfServicePage());
            }
        );
        }

        /// <summary>
        /// Each flag is assigned before the combined result is computed, so all four flags refresh
        /// on every call even when an earlier one is already invalid. Password is checked only for
        /// being empty, with no length or strength rule.
        /// </summary>
        private bool IsSignUpDataInvalid()
        {
            EmailIsInvalid = string.IsNullOrEmpty(Email) || !Validations.IsEmailValid(Email);
            UsernameIsInvalid = string.IsNullOrEmpty(Username);
            PasswordIsInvalid = string.IsNullOrEmpty(Password);
            // Equals is an ordinal, case-sensitive comparison: Password "Secret" with
            // ConfirmPassword "secret" is invalid. With a null Password and a non-empty
            // ConfirmPassword, Equals returns false, which also marks the field invalid.
            ConfirmPasswordIsInvalid = string.IsNullOrEmpty(ConfirmPassword) || !ConfirmPassword.Equals(Password);

            // Also returns true for an unchecked terms or age box, which is why ExecSignUp checks
            // those two again to build its messages.
            return EmailIsInvalid || UsernameIsInvalid || PasswordIsInvalid || ConfirmPasswordIsInvalid || !AgreeToTerms || !IsUserAdult;
        }

        #endregion -- Private helpers --
    }
}
