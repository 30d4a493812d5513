/*
 * Drives the app's account screens end to end against the in-memory server. Each test runs inside
 * OnPhone.Run, which hands over the server and a files folder, starts the app with Start, and
 * works its view models through their commands; it then checks both the app's saved Credentials
 * and the server's Store. Sign-up and login follow one pattern: fields are set inside Do, the
 * command is tapped, and any Error dialog is read and answered before the tapped command is
 * awaited. The last tests cover what outlasts one step: the saved login reused by a second start
 * in the same folder, deleting the account, and the push device token kept on the server.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using MivoVan.Server;
using MivoVan.Services;
using MivoVan.ViewModels;
using MivoVan.Views;
using Plugin.FirebasePushNotification;
using Xamarin.Forms;
using Xunit;
using static MivoVan.Tests.User;
using static MivoVan.Tests.Accounts;

namespace MivoVan.Tests
{
    public class AccountTests
    {
        /// <summary>
        /// Starts from the welcome page, whose binding context must be the WelcomeViewModel. It
        /// returns the sign-up view model only once the sign-up page is on top, so the final cast
        /// never sees the welcome page's context.
        /// </summary>
        static async Task<SignUpViewModel> SignUpScreen(App app)
        {
            await Tap(((WelcomeViewModel)TopPage(app).BindingContext).NavigateSignUpCommand);
            await Until(() => TopPage(app) is SignUpPage, "the sign-up page");
            return (SignUpViewModel)TopPage(app).BindingContext;
        }

        /// <summary>
        /// Fills the sign-up form as it must be for the sign-up to go through.
        /// </summary>
        static Task FillSignUp(SignUpViewModel signUp, string name, string email) => Do(() =>
        {
            signUp.Username = name;
            signUp.Email = email;
            // Both password fields get the shared test Password, the same one used to log in to
            // the account again later, so a form-made account can be logged into like a seeded
            // one.
            signUp.Password = Password;
            signUp.ConfirmPassword = Password;
            // Both boxes must be ticked: without them the form raises the Error dialog that
            // SignUpChecksTheFormBeforeSendingIt reads, and it never sends.
            signUp.AgreeToTerms = true;
            signUp.IsUserAdult = true;
        });

        /// <summary>
        /// A valid form makes the app register, log in at once and put the profile editor on top of
        /// the home page. The saved credentials must then name the new account and hold a token
        /// that the server maps back to it.
        /// </summary>
        [Fact]
        public Task SignUpRegistersLogsInAndOpensTheProfileEditor() => OnPhone.Run(static async (server, files) =>
        {
            var app = await Start(server, files);
            var signUp = await SignUpScreen(app);
            // A fresh name, so that the server cannot refuse it as taken.
            var name = NewUserName();

            await FillSignUp(signUp, name, name + "@mail.example");
            await Tap(signUp.SignUpCommand);

            await Until(() => app.MainPage is MasterHomePage && TopPage(app) is ProfileEditPage, "the profile editor on the home page");
            // The account is found by name in the server's store because the app never shows its
            // id. That id must match both the saved user guid and the owner of the saved access
            // token.
            var account = server.GetStore().FindAccount(name);
            Assert.Equal(account.Id, Credentials.UserGuid);
            Assert.Equal(account.Id, server.GetStore().UserOfToken(Credentials.AccessToken));
        });

        /// <summary>
        /// The form is first filled validly and then broken in four ways: a malformed e-mail, a
        /// mismatched confirmation and both boxes cleared. Only the two box rules reach the Error
        /// dialog, joined by a newline in the order terms, then age. The field rules set the view
        /// model's invalid flags instead, and no account reaches the server.
        /// </summary>
        [Fact]
        public Task SignUpChecksTheFormBeforeSendingIt() => OnPhone.Run(static async (server, files) =>
        {
            var app = await Start(server, files);
            var signUp = await SignUpScreen(app);
            var name = NewUserName();

            await FillSignUp(signUp, name, "not an e-mail");
            await Do(() =>
            {
                signUp.ConfirmPassword = Password + "x";
                signUp.AgreeToTerms = false;
                signUp.IsUserAdult = false;
            });
            // The tap is held, not awaited: the command does not end until its dialog is answered,
            // so the dialog is read and answered first and the tap is awaited afterwards.
            var attempt = Tap(signUp.SignUpCommand);
            var dialog = await Dialog("Error");
            Assert.Equal("You must accept terms and conditions, if you wish to continue.\nYou must be atelast 18 years old, if you wish to continue.", dialog.Message);
            await Answer(dialog, ok: true);
            await attempt;

            Assert.True(signUp.EmailIsInvalid);
            Assert.True(signUp.ConfirmPasswordIsInvalid);
            // The name was valid, so its flag stays clear; the flags are set per field, not all at
            // once.
            Assert.False(signUp.UsernameIsInvalid);
            Assert.Null(server.GetStore().FindAccount(name));
        });

        /// <summary>
        /// The name is registered on the server first, so the form passes every check on the phone
        /// and only the server refuses it. The dialog must carry the server's message, which names
        /// the taken user name, and the app stays on the sign-up page.
        /// </summary>
        [Fact]
        public Task SignUpWithATakenNameShowsTheServersMessage() => OnPhone.Run(static async (server, files) =>
        {
            var taken = NewAccount(server);
            var app = await Start(server, files);
            var signUp = await SignUpScreen(app);

            // A new e-mail with the taken name, so that the name is the only conflict.
            await FillSignUp(signUp, taken.UserName, NewUserName() + "@mail.example");
            var attempt = Tap(signUp.SignUpCommand);
            var dialog = await Dialog("Error");
            Assert.Contains(taken.UserName, dialog.Message);
            await Answer(dialog, ok: true);
            await attempt;

            Assert.IsType<SignUpPage>(TopPage(app));
        });

        /// <summary>
        /// Logs in with the e-mail rather than the user name. Credentials.UserName must then hold
        /// exactly what was typed, here the e-mail, while the user guid and the token's owner are
        /// the account's id. Screen, the printed record of what the phone showed, must list the
        /// home page.
        /// </summary>
        [Fact]
        public Task LogInSavesTheLoginAndOpensHome() => OnPhone.Run(static async (server, files) =>
        {
            var account = NewAccount(server);
            var app = await Start(server, files);

            await LogIn(app, account.Email);

            Assert.Equal(account.Email, Credentials.UserName);
            Assert.Equal(account.Id, Credentials.UserGuid);
            Assert.Equal(account.Id, server.GetStore().UserOfToken(Credentials.AccessToken));
            Assert.Contains("[page] MasterHomePage", Screen);
        });

        /// <summary>
        /// A wrong password passes the client's own checks, so the request reaches the server. The
        /// server's message appears in an Error popup with a single OK button, as the Screen line
        /// shows; the app stays on the login page and saves no token.
        /// </summary>
        [Fact]
        public Task LogInWithAWrongPasswordShowsTheServersMessage() => OnPhone.Run(static async (server, files) =>
        {
            var account = NewAccount(server);
            var app = await Start(server, files);
            var login = await LoginScreen(app);

            await Do(() => { login.Username = account.UserName; login.Password = Password + "x"; });
            var attempt = Tap(login.LoginCommand);
            var dialog = await Dialog();
            Assert.Contains("[popup] Error | The user name or password is incorrect. | [OK]", Screen);
            await Answer(dialog, ok: true);
            await attempt;

            Assert.IsType<LoginPage>(TopPage(app));
            Assert.Null(Credentials.AccessToken);
        });

        [Fact]
        public Task LogInFlagsAnEmptyNameAndAShortPasswordAndSendsNothing() => OnPhone.Run(static async (server, files) =>
        {
            var app = await Start(server, files);
            var login = await LoginScreen(app);
            // The server's token count before any attempt; it must be the same at the end, since
            // neither attempt logs in.
            var tokens = server.GetStore().Tokens.Count;

            await Do(() => { login.Username = ""; login.Password = "abcd"; });
            // Awaited directly: with an empty name and a four-character password the command
            // raises no dialog and only sets both flags.
            await Tap(login.LoginCommand);

            Assert.True(login.UsernameIsInvalid);
            Assert.True(login.PasswordIsInvalid);

            // Five characters is one more than the refused four and clears the password flag. The
            // name passes too, so the request goes out; no login succeeds, and the Error that
            // comes back must be answered before the tap ends.
            await Do(() => { login.Username = "someone"; login.Password = "abcde"; });
            var attempt = Tap(login.LoginCommand);
            await Answer(await Dialog("Error"), ok: true);
            await attempt;

            Assert.False(login.UsernameIsInvalid);
            Assert.False(login.PasswordIsInvalid);
            Assert.Equal(tokens, server.GetStore().Tokens.Count);
        });

        /// <summary>
        /// An empty e-mail only sets the invalid flag. With the account's e-mail the app shows a
        /// 'Password reset' dialog, goes back to the login page once it is answered, and the server
        /// records a reset for that user.
        /// </summary>
        [Fact]
        public Task ForgotPasswordSendsTheResetAndGoesBack() => OnPhone.Run(static async (server, files) =>
        {
            var account = NewAccount(server);
            var app = await Start(server, files);
            var login = await LoginScreen(app);
            await Tap(login.NavigateForgotPasswordCommand);
            await Until(() => TopPage(app) is ForgotPasswordPage, "the forgot-password page");
            var forgot = (ForgotPasswordViewModel)TopPage(app).BindingContext;

            await Tap(forgot.SubmitCommand);
            Assert.True(forgot.EmailIsInvalid);

            await Do(() => forgot.Email = account.Email);
            var submit = Tap(forgot.SubmitCommand);
            var dialog = await Dialog();
            Assert.Equal("Password reset", dialog.Title);
            await Answer(dialog, ok: true);
            await submit;

            await Until(() => TopPage(app) is LoginPage, "the login page again");
            Assert.Contains(server.GetStore().PasswordResets, reset => reset.UserId == account.Id);
        });

        /// <summary>
        /// Waits until the hub sees the user and a device token is stored, so the logout is seen to
        /// undo both: the hub connection drops, the user's device tokens are removed on the server,
        /// and the saved token is cleared.
        /// </summary>
        [Fact]
        public Task LogOutFromTheMenuEndsTheSessionEverywhere() => OnPhone.Run(static async (server, files) =>
        {
            var account = NewAccount(server);
            var app = await Start(server, files);
            await LogIn(app, account.UserName);
            var hub = server.GetChatHub();
            await Until(() => hub.IsConnected(account.Id), "the chat connection");
            Assert.NotEmpty(server.GetStore().DeviceTokensOf(account.Id));

            var menu = Menu(app);
            await Tap(menu.LogOutCommand);

            await Until(() => TopPage(app) is LoginPage, "the login page");
            await Until(() => !hub.IsConnected(account.Id), "the chat connection to stop");
            Assert.Empty(server.GetStore().DeviceTokensOf(account.Id));
            Assert.Null(Credentials.AccessToken);
        });

        /// <summary>
        /// Two runs share one files folder, so what the first run saves is there when the second
        /// starts. The second start must go straight to the home page with its five tabs in this
        /// order and reconnect to chat, using the saved login: the server's token count does not
        /// grow.
        /// </summary>
        [Fact]
        public async Task ASecondStartWithTheSavedLoginOpensHomeWithItsTabs()
        {
            var folder = OnPhone.NewFolder();

            await OnPhone.Run(folder, static async (server, files) =>
            {
                var app = await Start(server, files);
                await LogIn(app, NewAccount(server).UserName);
            });
            await OnPhone.Run(folder, static async (server, files) =>
            {
                var tokens = server.GetStore().Tokens.Count;
                var app = await Start(server, files);

                var home = Assert.IsType<MasterHomePage>(app.MainPage);
                var tabs = Assert.IsType<MainTabbedPage>(OnMain(() => ((NavigationPage)home.Detail).CurrentPage));
                Assert.Equal(new[] { typeof(HomePage), typeof(FlashPage), typeof(FeedPage), typeof(ChatRoomsPage), typeof(FavoritesPage) },
                    OnMain(() => tabs.Children.Select(tab => tab.GetType()).ToArray()));
                await Until(() => server.GetChatHub().IsConnected(Credentials.UserGuid), "the chat connection");
                Assert.Equal(tokens, server.GetStore().Tokens.Count);
            });
        }

        /// <summary>
        /// Opens the editor from the menu and waits for its load, answering any dialogs it raises,
        /// then confirms 'Delete account'. The account must be gone both on the server and on the
        /// phone, and logging in again with the old name and password must fail like any unknown
        /// login.
        /// </summary>
        [Fact]
        public Task DeleteAccountFromTheProfileEditorRemovesItForGood() => OnPhone.Run(static async (server, files) =>
        {
            var account = NewAccount(server);
            var app = await Start(server, files);
            await LogIn(app, account.UserName);

            var menu = Menu(app);
            await Tap(menu.AccountCommand);
            await Until(() => TopPage(app) is ProfileEditPage, "the profile editor");
            var editor = (ProfileEditViewModel)TopPage(app).BindingContext;
            await CloseDialogsUntil(() => !editor.IsBusy, "the profile editor to load");

            var delete = Tap(editor.DeleteAccountCommand);
            await Answer(await Dialog("Delete account"), ok: true);
            await delete;

            await Until(() => TopPage(app) is LoginPage, "the login page");
            Assert.Null(server.GetStore().GetAccount(account.Id));
            Assert.Null(Credentials.AccessToken);

            var login = (LoginViewModel)TopPage(app).BindingContext;
            await Do(() => { login.Username = account.UserName; login.Password = Password; });
            // The tap is dropped, not awaited: the test ends once the Error message is checked,
            // leaving the dialog unanswered.
            _ = Tap(login.LoginCommand);
            Assert.Equal("The user name or password is incorrect.", (await Dialog("Error")).Message);
        });

        [Fact]
        public Task DeviceTokenIsRemovedWithAGivenTokenAfterTheStoredLoginIsGone() => OnPhone.Run(static async (server, files) =>
        {
            var account = NewAccount(server);
            var app = await Start(server, files);
            await LogIn(app, account.UserName);
            var accessToken = Credentials.AccessToken;

            // The saved credentials are cleared first, so the delete call can only work from the
            // token it is handed.
            Credentials.DeleteCredentials();
            var result = await FcmService.Instance.DeleteDeviceFcmTokenAsync(accessToken);

            Assert.True(result.IsSuccess);
            Assert.Empty(server.GetStore().DeviceTokensOf(account.Id));
        });

        /// <summary>
        /// Logging in uploads the push plugin's current token once, with the device type and
        /// project values the pair below fixes. A refreshed token must then reach the server as
        /// well.
        /// </summary>
        [Fact]
        public Task DeviceTokenIsUploadedAtLoginAndOnRefresh() => OnPhone.Run(static async (server, files) =>
        {
            var account = NewAccount(server);
            var app = await Start(server, files);
            await LogIn(app, account.UserName);

            var uploaded = Assert.Single(server.GetStore().DeviceTokensOf(account.Id));
            Assert.Equal(CrossFirebasePushNotification.Current.Token, uploaded.Token);
            Assert.Equal(("Android", 1), (uploaded.DeviceType, uploaded.ProjectName));

            // RefreshToken returns the new token. The wait only checks that some stored token
            // equals it, so the old one may still be there.
            var refreshed = FirebasePushNotificationImplementation.RefreshToken();

            await Until(() => server.GetStore().DeviceTokensOf(account.Id).Any(token => token.Token == refreshed), "the new token on the server");
        });
    }
}
