/*
 * Checks how the app reacts to push notifications. Each test logs in and feeds a payload to the
 * push plugin through ReceiveNotification, OpenNotification or RefreshToken. It then checks the
 * dialogs, the rendered Screen text, the inbox or the server store. Payload builds the data
 * dictionary the app reads.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MivoVan.Helpers.Messaging;
using MivoVan.Server;
using MivoVan.Services;
using MivoVan.Views;
using Plugin.FirebasePushNotification;
using Xamarin.Forms;
using Xunit;
using static MivoVan.Tests.Accounts;
using static MivoVan.Tests.User;

namespace MivoVan.Tests
{
    public class PushTests
    {
        /// <summary>
        /// Action, title and message are always set; landingLink and tag are added only when given,
        /// so their absence can be tested.
        /// </summary>
        static Dictionary<string, object> Payload(string action, string title = "", string message = "", string landingLink = null, string tag = null)
        {
            var data = new Dictionary<string, object> { ["action"] = action, ["title"] = title, ["message"] = message };
            if (landingLink != null)
                data["landingLink"] = landingLink;
            if (tag != null)
                data["tag"] = tag;
            return data;
        }

        [Fact]
        public Task AMarketingMessageWithALinkOffersMoreWhichOpensIt() => OnPhone.Run(static async (server, files) =>
        {
            var app = await StartLoggedIn(server, files, NewAccount(server));

            // The landing link is a full URL, so the popup offers More beside Dismiss.
            FirebasePushNotificationImplementation.ReceiveNotification(Payload("MarketingMessage", "Summer", "Gold is half price.", "https://example.com/summer"));
            var dialog = await Dialog("Summer");
            Assert.Contains("[popup] Summer | Gold is half price. | [More] [Dismiss]", Screen);
            // Answering ok picks More, which opens the link.
            await Answer(dialog, ok: true);

            await Until(() => Screen.Contains("[browser] https://example.com/summer"), "the link to open");
        });

        [Fact]
        public Task AMarketingMessageWithoutAUsableLinkAndAnAdministratorMessageOnlyShowTheirText() => OnPhone.Run(static async (server, files) =>
        {
            var app = await StartLoggedIn(server, files, NewAccount(server));

            // A bare word is not a usable link, so the popup offers only OK and no browser opens.
            FirebasePushNotificationImplementation.ReceiveNotification(Payload("MarketingMessage", "Summer", "Gold is half price.", "summer-sale"));
            await Answer(await Dialog("Summer"), ok: true);
            FirebasePushNotificationImplementation.ReceiveNotification(Payload("AdministratorMessage", "Notice", "Maintenance tonight."));
            await Answer(await Dialog("Notice"), ok: true);

            Assert.Contains("[popup] Summer | Gold is half price. | [OK]", Screen);
            Assert.Contains("[popup] Notice | Maintenance tonight. | [OK]", Screen);
            Assert.DoesNotContain("[browser]", Screen);
        });

        [Fact]
        public Task AMessagePushRefreshesTheInboxWhenTheChatConnectionIsGone() => OnPhone.Run(static async (server, files) =>
        {
            var account = NewAccount(server);
            var other = NewAccount(server);
            var app = await StartLoggedIn(server, files, account);
            var inbox = await ChatTests.OpenInbox(app);
            await Until(() => !inbox.IsRefreshing, "the inbox to load");
            // The chat connection is dropped and its end is confirmed on the server, so only the
            // push can tell the app about the new message.
            SignalRService.Instance.Disconnect();
            await Until(() => !server.GetChatHub().IsConnected(account.Id), "the chat connection to stop");

            var message = ChatTests.Message(server, other, account, "Are you coming?");
            // The push carries only the sender's name and text; the inbox must fetch the message
            // itself.
            FirebasePushNotificationImplementation.ReceiveNotification(Payload("Message", other.UserName, message.Content));

            await Until(() => inbox.ChatRooms.Any(room => room.LastMessage?.Message == "Are you coming?"), "the message in the inbox");
        });

        [Fact]
        public Task AnOpenedMessageNotificationWithoutARoomOpensNothing() => OnPhone.Run(static async (server, files) =>
        {
            var app = await StartLoggedIn(server, files, NewAccount(server));
            var delivered = false;
            // Subscribing under the app object shows when the opened notification has reached the
            // app.
            MessagingCenter.Subscribe<FcmService, NotificationMessageArgs>(app, "NotificationMessage", (sender, args) => delivered = true);

            // The payload names no room, so opening it must not navigate.
            FirebasePushNotificationImplementation.OpenNotification(Payload("Message", "Anna", "Hello"));

            // The longer 20-second wait allows for slow delivery.
            await Until(() => delivered, "the notification to reach the app", seconds: 20);
            // The tabbed page is still on top, so nothing was opened.
            Assert.IsType<MainTabbedPage>(TopPage(app));
        });

        [Fact]
        public Task ATokenRefreshIsNotSentWhenLoggedOut() => OnPhone.Run(static async (server, files) =>
        {
            var account = NewAccount(server);
            var app = await StartLoggedIn(server, files, account);
            await Tap(Menu(app).LogOutCommand);
            await Until(() => TopPage(app) is LoginPage, "the login page");

            // The token refresh comes after logout, when no auth token is held.
            FirebasePushNotificationImplementation.RefreshToken();

            // A direct upload reports the missing auth token, and the store holds no device token
            // for the account.
            Assert.Equal("Missing auth token", (await FcmService.Instance.UploadDeviceFcmTokenAsync()).Message);
            Assert.Empty(server.GetStore().DeviceTokensOf(account.Id));
        });
    }
}
