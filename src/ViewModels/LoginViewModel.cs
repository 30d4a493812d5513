/*
 * Backs the login screen. It holds the username and password bound from the view and validates
 * them when the login command runs. It then calls the login service behind a busy indicator. On
 * success it broadcasts the credentials and access token through MessagingCenter and connects the
 * SignalR service. The sign-up and forgot-password commands don't navigate themselves: they send a
 * NavigationPushMessage carrying a freshly built page, and a subscriber does the push.
 */
using System;
using System.Windows.Input;
using MivoVan.Commands;
using MivoVan.Helpers;
using MivoVan.Helpers.Messaging;
using Xamarin.Forms;
using System.Threading.Tasks;
using MivoVan.Models.Api.Account;
using MivoVan.Services;
using MivoVan.Views;

namespace MivoVan.ViewModels
{
  public class LoginViewModel : BaseViewModel
  {
    #region Constructor & Destructor

    public LoginViewModel() : base()
    {
      // AsyncCommand wraps ExecLogin, so the validation, the service call and the SignalR connect
      // all run inside one awaited task.
      LoginCommand = new AsyncCommand(ExecLogin);

      NavigateSignUpCommand = new Command((param) =>
      {
        CommandInvokedLog(nameof(LoginViewModel), nameof(NavigateSignUpCommand));
        // A new SignUpPage is built on each invocation, so repeated taps send separate page
        // instances.
        MessagingCenter.Send<BaseViewModel, NavigationPushMessageArgs>(this, "NavigationPushMessage",
             new NavigationPushMessageArgs()
             {
               Page = new SignUpPage()
             });
      });

      NavigateForgotPasswordCommand = new Command((param) =>
      {
        CommandInvokedLog(nameof(LoginViewModel), nameof(NavigateForgotPasswordCommand));
        MessagingCenter.Send<BaseViewModel, NavigationPushMessageArgs>(this, "NavigationPushMessage",
                           new NavigationPushMessageArgs()
                           {
                             Page = new ForgotPasswordPage()
                           });
      });
    }

    #endregion

    #region Overrides

    public override void OnAppearing()
    {
      MethodEnteringLog(nameof(LoginViewModel), nameof(OnAppearing));
      // The flag is set to true on every appearance and is not cleared anywhere in this class.
      Application.Current.Properties["LoginInProgress"] = true;
    }

    #endregion

    #region Properties

    private string _username;
    public string Username
    {
      get { return _username; }
      set
      {
        // The equality guard keeps bindings from receiving PropertyChanged when the value is
        // unchanged.
        if (value == _username) return;
        _username = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// Only IsLoginDataInvalid sets this flag, so it keeps the result of the last login attempt
    /// until the next one.
    /// </summary>
    private bool _usernameIsInvalid;
    public bool UsernameIsInvalid
    {
      get { return _usernameIsInvalid; }
      set
      {
        if (value == _usernameIsInvalid) return;
        _usernameIsInvalid = value;
        OnPropertyChanged();
      }
    }


    private string _password;
    public string Password
    {
      get { return _password; }
      set
      {
        if (value == _password) return;
        _password = value;
        OnPropertyChanged();
      }
    }

    private bool _passwordIsInvalid;
    public bool PasswordIsInvalid
    {
      get { return _passwordIsInvalid; }
      set
      {
        if (value == _passwordIsInvalid) return;
        _passwordIsInvalid = value;
        OnPropertyChanged();
      }
    }

    #endregion

    #region Commands

    public ICommand LoginCommand { get; }
    public ICommand NavigateSignUpCommand { get; set; }
    public ICommand NavigateForgotPasswordCommand { get; set; }
    #endregion


    #region Private Helpers

    private async Task ExecLogin(object param)
    {
      CommandInvokedLog(nameof(LoginViewModel), nameof(LoginCommand));

      // Validation runs before the busy indicator, so invalid input returns at once and never
      // reaches the service.
      if (IsLoginDataInvalid())
        return;

      await ShowBussyIndicatorAsync(async () =>
      {
        var result = await new UserLoginService().Login(Username,Password);

        if (result.IsSuccess)
        {
          App.NLogLogger.Info("LoginViewModel => ExecLogin => User has logged in! Username: " + Username);
          // Subscribers receive the username, password and access token. SignalR connects only
          // after this message has been sent.
          MessagingCenter.Send<BaseViewModel, AuthLogInMessageArgs>(this, "AuthLogInMessage", new AuthLogInMessageArgs()
          {
            UserName = Username,
            Password = Password,
            AccessToken = result.TokenLoginResponse.AccessToken
          });

          await SignalRService.Instance.Connect();
        }
        else
        {
          // On failure the user sees the result's message, and nothing is broadcast or connected.
          await ShowErrorMessageDialog(result.GetMessage());
        }
      });
    }

    private Boolean IsLoginDataInvalid()
    {
      UsernameIsInvalid = string.IsNullOrEmpty(Username);
      // A password of "abcd" (length 4) is invalid, while "abcde" (length 5) passes. Null and
      // empty are invalid too.
      PasswordIsInvalid = string.IsNullOrEmpty(Password) || Password.Length < 5;
      // Both flags are assigned before the return, so the view can mark both fields invalid at the
      // same time.
      return UsernameIsInvalid || PasswordIsInvalid;
    }

    #endregion
  }
}
