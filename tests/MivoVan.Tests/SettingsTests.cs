/*
 * Drives the settings, account-change and about screens end to end and checks both what the user
 * sees and what the server's store ends up holding. Each test runs inside OnPhone.Run, which hands
 * it a server and files. The test starts a logged-in app, then reaches a screen through
 * SettingsScreen or SettingsRow, which tap the menu or row command and wait for the page and its
 * view model to settle. Inputs are set through Do and commands fired with Tap. Error or confirm
 * popups are caught with Dialog and closed with Answer before the next step, so every step waits
 * on the state the previous one produced.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using MivoVan.Helpers;
using MivoVan.Server;
using MivoVan.ViewModels;
using MivoVan.Views;
using Xamarin.Forms;
using Xunit;
using static MivoVan.Tests.Accounts;
using static MivoVan.Tests.User;

namespace MivoVan.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Opens SettingsPage from the menu and waits for the settings to load.
        /// </summary>
        static async Task<SettingsViewModel> SettingsScreen(App app)
        {
            await Tap(Menu(app).SettingsCommand);
            await Until(() => TopPage(app) is SettingsPage, "the settings page");
            // The view model is read only after the page is on top, because the cast assumes the
            // top page's binding context belongs to SettingsPage.
            var settings = (SettingsViewModel)TopPage(app).BindingContext;
            // Dialogs that come up while the settings load are closed along the way; UiLoaded
            // together with not IsBusy marks the point where the switches hold the server's
            // values, which later asserts such as ShoutEnabled rely on.
            await CloseDialogsUntil(() => settings.UiLoaded && !settings.IsBusy, "the settings to load");
            return settings;
        }

        /// <summary>
        /// Opens a settings row's page, as its row does.
        /// </summary>
        static async Task<TViewModel> SettingsRow<TPage, TViewModel>(App app, Func<SettingsViewModel, System.Windows.Input.ICommand> row)
        {
            var settings = await SettingsScreen(app);
            await Tap(row(settings));
            await Until(() => TopPage(app) is TPage, "the page of the settings row");
            var page = (TViewModel)TopPage(app).BindingContext;
            // The cast through object lets the unconstrained TViewModel be treated as a
            // BaseViewModel; it throws InvalidCastException if the row's page is bound to anything
            // that is not one.
            await Until(() => !((BaseViewModel)(object)page).IsBusy, "the page to load");
            return page;
        }

        [Fact]
        public Task ShoutOutsOffAsksFirstAndNoKeepsThemOn() => OnPhone.Run(static async (server, files) =>
        {
            var account = NewAccount(server);
            var app = await StartLoggedIn(server, files, account);
            var settings = await SettingsScreen(app);
            Assert.True(settings.ShoutEnabled);

            // Switching off does not save at once but raises a confirmation; answering no must
            // flip the switch back to true and leave the server's ShoutOutEnabled flag untouched.
            await Do(() => settings.ShoutEnabled = false);
            var question = await Dialog();
            Assert.Equal("Are you sure you want to stop receiving Shout-Out!! messages?", question.Message);
            await Answer(question, ok: false);
            await Until(() => settings.ShoutEnabled && !settings.IsBusy, "the switch to flip back");
            Assert.True(server.GetStore().ProfileOf(account.Id).ShoutOutEnabled);

            await Do(() => settings.ShoutEnabled = false);
            await Answer(await Dialog(), ok: true);
            // After OK the change has to reach the server, so the wait is on the store itself
            // rather than on the switch.
            await Until(() => !server.GetStore().ProfileOf(account.Id).ShoutOutEnabled && !settings.IsBusy, "shout-outs off on the server");

            // Switching back on is not followed by any Answer here; only the server flag is
            // awaited.
            await Do(() => settings.ShoutEnabled = true);
            await Until(() => server.GetStore().ProfileOf(account.Id).ShoutOutEnabled, "shout-outs on again on the server");
        });

        [Fact]
        public Task UnitsAreChosenOnTheSystemConfigurationPage() => OnPhone.Run(static async (server, files) =>
        {
            var app = await StartLoggedIn(server, files, NewAccount(server));
            var units = await SettingsRow<SystemConfigurationPage, SystemConfigurationViewModel>(app, settings => settings.ToggleSystemConfig);
            // A new account starts with non-metric units, and Settings.IsMetricUnits is the
            // app-wide value the save is later checked against.
            Assert.False(Settings.IsMetricUnits);

            // A null selection must be refused with an error popup and the UnitsIsInvalid flag.
            await Do(() => units.Units = null);
            await Tap(units.SaveCommand);
            var error = await Dialog("Error");
            Assert.Equal("Please select units to use!", error.Message);
            Assert.True(units.UnitsIsInvalid);
            await Answer(error, ok: true);

            // Single throws unless exactly one option's name begins with Metric, so the test also
            // pins the list to one metric entry.
            await Do(() => units.Units = units.UnitsItems.Single(item => item.Name.StartsWith("Metric")));
            await Tap(units.SaveCommand);

            // A valid save returns to SettingsPage, and only then is the setting checked.
            await Until(() => TopPage(app) is SettingsPage, "the settings page again");
            Assert.True(Settings.IsMetricUnits);
        });

        [Fact]
        public Task ChangeEmailSavesANewAddressWithThePassword() => OnPhone.Run(static async (server, files) =>
        {
            var account = NewAccount(server);
            var app = await StartLoggedIn(server, files, account);
            var change = await SettingsRow<ChangeEmailPage, ChangeEmailViewModel>(app, settings => settings.ToggleChangeEmail);
            Assert.Equal(account.Email, change.Email);

            // A fresh user name gives an address that no other account holds, since a taken
            // address is refused as the next test shows.
            var email = NewUserName() + "@mail.example";
            // The current password must be given with the new address for the save to go through.
            await Do(() => { change.Email = email; change.OldPasswordForEmail = Password; });
            await Tap(change.SaveCommand);

            await Until(() => TopPage(app) is SettingsPage, "the settings page again");
            Assert.Equal(email, server.GetStore().GetAccount(account.Id).Email);
        });

        [Fact]
        public Task ChangeEmailFlagsItsFieldsAndShowsTheServersMessage() => OnPhone.Run(static async (server, files) =>
        {
            var account = NewAccount(server);
            var other = NewAccount(server);
            var app = await StartLoggedIn(server, files, account);
            var change = await SettingsRow<ChangeEmailPage, ChangeEmailViewModel>(app, settings => settings.ToggleChangeEmail);

            // Both values fail the page's own checks, and the flags are asserted straight after
            // the tap with no dialog awaited.
            await Do(() => { change.Email = "not an e-mail"; change.OldPasswordForEmail = "abcd"; });
            await Tap(change.SaveCommand);
            Assert.True(change.EmailIsInvalid);
            Assert.True(change.OldPasswordForEmailIsInvalid);

            // The password is judged before the address: other's address is already taken, yet
            // only the password message comes back.
            await Do(() => { change.Email = other.Email; change.OldPasswordForEmail = Password + "x"; });
            // The save task is kept unawaited while its error popup is open; the popup is answered
            // first and the save awaited afterwards.
            var save = Tap(change.SaveCommand);
            var error = await Dialog("Error");
            Assert.Equal("Incorrect password.", error.Message.Trim());
            await Answer(error, ok: true);
            await save;

            // With the right password, the same taken address now brings the server's own message,
            // matched loosely with Contains.
            await Do(() => change.OldPasswordForEmail = Password);
            save = Tap(change.SaveCommand);
            error = await Dialog("Error");
            Assert.Contains("already taken", error.Message);
            await Answer(error, ok: true);
            await save;

            // After both failures the page stays open and the stored address is unchanged.
            Assert.IsType<ChangeEmailPage>(TopPage(app));
            Assert.Equal(account.Email, server.GetStore().GetAccount(account.Id).Email);
        });

        [Fact]
        public Task ChangePasswordSavesItAndTheNextLoginUsesIt() => OnPhone.Run(static async (server, files) =>
        {
            var account = NewAccount(server);
            var app = await StartLoggedIn(server, files, account);
            var change = await SettingsRow<ChangePasswordPage, ChangePasswordViewModel>(app, settings => settings.ToggleChangePassword);

            // The new password is entered twice with matching values, along with the current one.
            await Do(() => { change.OldPasswordForNewPassword = Password; change.NewPassword = "changed1"; change.ConfirmNewPassword = "changed1"; });
            await Tap(change.SaveCommand);
            await Until(() => TopPage(app) is SettingsPage, "the settings page again");

            // Logging out and back in with the new password shows the server stored it;
            // MasterHomePage as MainPage marks a successful login.
            await Tap(Menu(app).LogOutCommand);
            await Until(() => TopPage(app) is LoginPage, "the login page");
            var login = (LoginViewModel)TopPage(app).BindingContext;
            await Do(() => { login.Username = account.UserName; login.Password = "changed1"; });
            await Tap(login.LoginCommand);
            await Until(() => app.MainPage is MasterHomePage, "the home page");
        });

        [Fact]
        public Task ChangePasswordFlagsItsFieldsAndShowsTheServersMessage() => OnPhone.Run(static async (server, files) =>
        {
            var account = NewAccount(server);
            var app = await StartLoggedIn(server, files, account);
            var change = await SettingsRow<ChangePasswordPage, ChangePasswordViewModel>(app, settings => settings.ToggleChangePassword);

            // A four-character new password and a confirmation that differs from it are both
            // flagged, while the correct current password is not.
            await Do(() => { change.OldPasswordForNewPassword = Password; change.NewPassword = "abcd"; change.ConfirmNewPassword = "abcde"; });
            await Tap(change.SaveCommand);
            Assert.True(change.NewPasswordIsInvalid);
            Assert.True(change.ConfirmNewPasswordIsInvalid);
            Assert.False(change.OldPasswordForNewPasswordIsInvalid);

            await Do(() => { change.OldPasswordForNewPassword = Password + "x"; change.NewPassword = "changed1"; change.ConfirmNewPassword = "changed1"; });
            var save = Tap(change.SaveCommand);
            var error = await Dialog("Error");
            Assert.Equal("Incorrect password.", error.Message.Trim());
            await Answer(error, ok: true);
            await save;

            Assert.IsType<ChangePasswordPage>(TopPage(app));
            // CheckPassword still accepting the old password shows the failed save left it in
            // place.
            Assert.NotNull(server.GetStore().CheckPassword(account.UserName, Password));
        });

        [Fact]
        public Task AboutShowsItsThreeTabsAndOpensTheirLinks() => OnPhone.Run(static async (server, files) =>
        {
            var app = await StartLoggedIn(server, files, NewAccount(server));
            await Tap(Menu(app).AboutCommand);
            await Until(() => TopPage(app) is AboutTabbedPage, "the about pages");

            // The tab pages and label texts are read through OnMain so the UI objects are touched
            // on the main thread.
            var tabs = OnMain(() => ((AboutTabbedPage)TopPage(app)).Children.ToArray());
            // The tab order matters: tabs[1] and tabs[2] below are taken to be the terms and FAQ
            // pages.
            Assert.Equal(new[] { typeof(AboutPage), typeof(TermsOfServicePage), typeof(FaqPage) }, tabs.Select(tab => tab.GetType()).ToArray());
            Assert.Contains("Terms of Use published at", OnMain(() => TextOf(tabs[1])));
            Assert.Contains("Questions about MivoVan?", OnMain(() => TextOf(tabs[2])));

            var about = (AboutViewModel)tabs[0].BindingContext;
            await Tap(about.OpenWebCommand);
            await Tap(about.OpenPrivacyPolicyCommand);
            await Tap(((TermsOfServiceViewModel)tabs[1].BindingContext).OpenTermsOfService);

            // Each link command must log one line starting with [browser] to Screen; exactly three
            // such lines are expected, each holding a well-formed absolute URI.
            var opened = Screen.Split('\n').Where(line => line.StartsWith("[browser] ")).ToArray();
            Assert.Equal(3, opened.Length);
            Assert.All(opened, line => Assert.True(Uri.IsWellFormedUriString(line.Substring("[browser] ".Length).Trim(), UriKind.Absolute), line));
        });

        /// <summary>
        /// The text of every label on the page, as the user reads it.
        /// </summary>
        static string TextOf(Element element) => string.Join("\n", element.Descendants().OfType<Label>().Select(label => label.Text));
    }
}
