/*
 * Covers app start-up: the welcome page and its buttons to login and sign-up, navigation driven by
 * MessagingCenter messages, and the modal dialog service. OnPhone.Run gives each run a server and
 * a files folder. The first test passes the same folder from OnPhone.NewFolder to two runs, so
 * what the first start leaves behind decides what the second start shows.
 */
using System.Linq;
using System.Threading.Tasks;
using MivoVan.Helpers.Messaging;
using MivoVan.Models;
using MivoVan.Services;
using MivoVan.ViewModels;
using MivoVan.Views;
using Xamarin.Forms;
using Xunit;
using static MivoVan.Tests.User;

namespace MivoVan.Tests
{
    public class StartTests
    {
        [Fact]
        public async Task FirstStartShowsWelcomeAndLeavingItShowsLoginOnTheNextStart()
        {
            var folder = OnPhone.NewFolder();

            await OnPhone.Run(folder, static async (server, files) =>
            {
                var app = await Start(server, files);

                var welcome = Assert.IsType<WelcomePage>(TopPage(app));
                Assert.IsType<NavigationPage>(app.MainPage);
                // Screen is a text record of what is shown, where pages appear as lines tagged
                // [page].
                Assert.Contains("[page] WelcomePage", Screen);

                await Tap(((WelcomeViewModel)welcome.BindingContext).NavigateLoginCommand);

                await Until(() => TopPage(app) is LoginPage, "the login page");
            });
            // The second run reuses folder after the welcome page was left, so the app opens on
            // LoginPage instead.
            await OnPhone.Run(folder, static async (server, files) =>
            {
                var app = await Start(server, files);

                Assert.IsType<LoginPage>(TopPage(app));
            });
        }

        [Fact]
        public Task WelcomeSignUpOpensSignUp() => OnPhone.Run(static async (server, files) =>
        {
            var app = await Start(server, files);

            await Tap(((WelcomeViewModel)TopPage(app).BindingContext).NavigateSignUpCommand);

            await Until(() => TopPage(app) is SignUpPage, "the sign-up page");
        });

        [Fact]
        public Task NavigationMessagesPushAndPopOnTheShownStack() => OnPhone.Run(static async (server, files) =>
        {
            var app = await Start(server, files);
            var welcome = TopPage(app);
            var sender = (BaseViewModel)welcome.BindingContext;

            // The message is sent on the main thread; a push without IsModal goes onto the
            // navigation stack, giving a count of two with the welcome page beneath.
            await Device.InvokeOnMainThreadAsync(() => MessagingCenter.Send(sender, MessengerMessageConstant.NavigationPush,
                new NavigationPushMessageArgs { Page = new ForgotPasswordPage() }));
            await Until(() => TopPage(app) is ForgotPasswordPage, "the pushed page");
            Assert.Equal(2, OnMain(() => app.MainPage.Navigation.NavigationStack.Count));

            await Device.InvokeOnMainThreadAsync(() => MessagingCenter.Send(sender, MessengerMessageConstant.NavigationPop));
            // The pop must bring back the very same welcome instance, compared by reference.
            await Until(() => TopPage(app) == welcome, "the pop");

            // With IsModal set the page goes onto ModalStack instead, so the last modal page is
            // what gets checked.
            await Device.InvokeOnMainThreadAsync(() => MessagingCenter.Send(sender, MessengerMessageConstant.NavigationPush,
                new NavigationPushMessageArgs { Page = new GoldMembershipPage(), IsModal = true }));
            await Until(() => app.MainPage.Navigation.ModalStack.LastOrDefault() is GoldMembershipPage, "the modal page");
            Assert.Contains("[page] GoldMembershipPage", Screen);
        });

        [Fact]
        public Task DialogShowsItsTextAndReturnsThePressedButton() => OnPhone.Run(static async (server, files) =>
        {
            await Start(server, files);

            // The dialog task stays unawaited because it completes only once a button is pressed;
            // answering with ok false must yield DialogResult.Cancel.
            var question = Device.InvokeOnMainThreadAsync(() => ModalDialogService.ShowModalDialog("Delete account", "Are you sure?", "Yes", "No"));
            var dialog = await Dialog();
            Assert.Contains("[popup] Delete account | Are you sure? | [Yes] [No]", Screen);
            await Answer(dialog, ok: false);
            Assert.Equal(DialogResult.Cancel, await question);

            // Without button labels the dialog shows a single OK button, and pressing it yields
            // DialogResult.Ok.
            var notice = Device.InvokeOnMainThreadAsync(() => ModalDialogService.ShowModalDialog("Saved", "Done."));
            dialog = await Dialog();
            Assert.True(dialog.ShowOneButton);
            Assert.Contains("[popup] Saved | Done. | [OK]", Screen);
            await Answer(dialog, ok: true);
            Assert.Equal(DialogResult.Ok, await notice);
        });
    }
}
