/*
 * Runs the app end to end to check gold subscriptions and paid shout-outs. Each test seeds the
 * server store, starts the app logged in and taps commands through the view models. It then
 * answers the dialogs the app raises and checks both the app's state and what the store recorded.
 * A purchase succeeds only when one was granted beforehand with GrantPurchaseForTest; the unpaid
 * tests grant nothing and expect the payment error. The last test runs two sessions, and the
 * second logs in as the receiver chosen in the first.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MivoVan.Models;
using MivoVan.Server;
using MivoVan.Services;
using MivoVan.UserControls;
using MivoVan.ViewModels;
using MivoVan.Views;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using Xamarin.Forms;
using Xunit;
using static MivoVan.Tests.Accounts;
using static MivoVan.Tests.User;

namespace MivoVan.Tests
{
    public class PurchaseTests
    {
        /// <summary>
        /// Resolved through DependencyService on every access, so it returns whatever service the
        /// running app has registered. Only its SKU lookups are used here.
        /// </summary>
        static IInAppPurchaseService Purchases => DependencyService.Get<IInAppPurchaseService>();

        /// <summary>
        /// Opens GoldMembershipPage from the menu, as a modal page.
        /// </summary>
        static async Task<GoldMembershipViewModel> GoldScreen(App app)
        {
            await Tap(Menu(app).GoldCommand);
            // The modal push happens after the tap returns, so the top page is polled before its
            // binding context is read.
            await Until(() => TopPage(app) is GoldMembershipPage, "the gold membership page");
            return (GoldMembershipViewModel)TopPage(app).BindingContext;
        }

        /// <summary>
        /// Waits for Home's first page of 10 rows, then scrolls to its last row for the next 10.
        /// </summary>
        static async Task TwoPages(HomeViewModel home)
        {
            // RefreshCommandBusy must also be false, so a count of 10 left from an earlier load is
            // not taken as the finished first page.
            await Until(() => !home.RefreshCommandBusy && home.Items.Count == 10, "the first page on Home");
            // The last row is read on the main thread and passed to ItemAppearingCommand, as the
            // list does when that row scrolls into view; this asks for the next page.
            await Tap(home.ItemAppearingCommand, OnMain(() => home.Items.Last()));
            // Ad rows are left out of the count because the second page can contain them; 20 means
            // both pages of 10 user rows have loaded.
            await Until(() => home.Items.Count(item => item.Type != TempletEnum.Ad) == 20, "the second page on Home");
        }

        [Fact]
        public Task AnActiveSubscriptionOnTheServerMakesTheUserGoldAtLogin() => OnPhone.Run(static async (server, files) =>
        {
            var account = NewAccount(server);
            // The subscription began a day ago and ends in 29 days, so it is current at login.
            server.GetStore().AddSubscription(account.Id, "gold_membership_1_month", "token", DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddDays(29));
            var app = await StartLoggedIn(server, files, account);

            Assert.True(App.IsUserGold);
            var gold = await GoldScreen(app);
            // Gold must show both in the static App flag and on the gold screen's view model.
            Assert.True(gold.IsUserGold);
        });

        [Fact]
        public Task AnExpiredSubscriptionIsDeactivatedAndGoldThenDependsOnTheStore() => OnPhone.Run(static async (server, files) =>
        {
            var account = NewAccount(server);
            var store = server.GetStore();
            // The subscription began two months ago and ended one month ago, so login finds it
            // expired and the store then reports no current subscription.
            store.AddSubscription(account.Id, "gold_membership_1_month", "token", DateTime.UtcNow.AddMonths(-2), DateTime.UtcNow.AddMonths(-1));
            var app = await StartLoggedIn(server, files, account);

            Assert.False(App.IsUserGold);
            Assert.Null(store.CurrentSubscription(account.Id));

            // The same expired entry is added again, so the second login starts from the same
            // state, this time with a six-month purchase granted in the store.
            store.AddSubscription(account.Id, "gold_membership_1_month", "token", DateTime.UtcNow.AddMonths(-2), DateTime.UtcNow.AddMonths(-1));
            var bought = InAppBillingImplementation.GrantPurchaseForTest(Purchases.GetSkuGoldMembership(6), ItemType.Subscription);
            await Tap(Menu(app).LogOutCommand);
            await Until(() => TopPage(app) is LoginPage, "the login page");
            var login = (LoginViewModel)TopPage(app).BindingContext;
            await Do(() => { login.Username = account.UserName; login.Password = Password; });
            await Tap(login.LoginCommand);
            await Until(() => app.MainPage is MasterHomePage, "the home page");

            Assert.True(App.IsUserGold);
            var restored = store.CurrentSubscription(account.Id);
            // The restored subscription must carry the granted purchase's product id and token,
            // not those of the expired entry.
            Assert.Equal((bought.ProductId, bought.PurchaseToken), (restored.ProductId, restored.PurchaseToken));
            // An end more than five months away shows that the six-month length was applied.
            Assert.True(restored.EndUtc > DateTime.UtcNow.AddMonths(5));
        });

        [Fact]
        public Task BuyingGoldWithTheStoreUnpaidFailsAndTheUserStaysFree() => OnPhone.Run(static async (server, files) =>
        {
            var account = NewAccount(server);
            var app = await StartLoggedIn(server, files, account);
            var gold = await GoldScreen(app);

            // The tap is started but not awaited, because the command waits on the error dialog
            // until that dialog is answered.
            var buy = Tap(gold.BuyOneMonthSubscriptionCommand);
            var error = await Dialog("Error");
            Assert.Equal("Payment does not seem to be enabled/allowed, please try again.", error.Message);
            await Answer(error, ok: true);
            await buy;

            Assert.False(App.IsUserGold);
            Assert.False(gold.IsUserGold);
            Assert.Null(server.GetStore().CurrentSubscription(account.Id));
        });

        [Fact]
        public Task BuyingGoldThatTheStoreApprovesSavesItAndUnlocksGold() => OnPhone.Run(static async (server, files) =>
        {
            var spot = HomeTests.NewSpot();
            // 60 users at distances 1.0, 1.1 and so on up to 6.9 from the spot, more than the two
            // pages of 10 that Home loads.
            for (var i = 0; i < 60; i++)
                HomeTests.UserAt(server, spot, 1 + i * 0.1);
            HomeTests.PhoneAt(spot.Lat, spot.Lon);
            var account = NewAccount(server);
            var app = await StartLoggedIn(server, files, account);
            var home = HomeTests.Tab<HomeViewModel>(app);
            await TwoPages(home);
            // For a free user the second page holds an ad at index 17; going gold must remove it.
            Assert.Equal(TempletEnum.Ad, OnMain(() => home.Items[17].Type));
            var gold = await GoldScreen(app);
            // A three-month grant lets the purchase made by BuyThreeMonthSubscriptionCommand
            // succeed.
            var bought = InAppBillingImplementation.GrantPurchaseForTest(Purchases.GetSkuGoldMembership(3), ItemType.Subscription);

            var buy = Tap(gold.BuyThreeMonthSubscriptionCommand);
            var done = await Dialog("Bought");
            Assert.Equal("3 month subscription", done.Message);
            await Answer(done, ok: true);
            await buy;

            var saved = server.GetStore().CurrentSubscription(account.Id);
            Assert.Equal(bought.PurchaseToken, saved.PurchaseToken);
            // The end must fall between five minutes before and exactly three months from now,
            // which checks both the length and that it started at purchase.
            Assert.InRange(saved.EndUtc, DateTime.UtcNow.AddMonths(3).AddMinutes(-5), DateTime.UtcNow.AddMonths(3));
            Assert.True(App.IsUserGold);
            // The view model's flag is polled because it can change after the dialog has closed.
            await Until(() => gold.IsUserGold, "the gold label");

            await Tap(gold.CloseCommand);
            // The gold page was pushed modally, so an empty modal stack means Home is on top
            // again.
            await Until(() => !app.MainPage.Navigation.ModalStack.Any(), "the gold page to close");
            // Home is refreshed so its rows are fetched again now that the user is gold.
            await Tap(home.RefreshCommand);
            await TwoPages(home);
            Assert.DoesNotContain(OnMain(() => home.Items.ToList()), item => item.Type == TempletEnum.Ad);
            // The filter screen must also see the user as gold.
            Assert.True((await HomeTests.OpenFilter(app, home)).IsUserGold);
        });
    
        /// <summary>
        /// Opens ShoutOutPage from the menu.
        /// </summary>
        static async Task<ShoutOutViewModel> ShoutOutScreen(App app)
        {
            await Tap(Menu(app).ShoutOutCommand);
            // Any dialogs shown on the way are closed while waiting for the page.
            await CloseDialogsUntil(() => TopPage(app) is ShoutOutPage, "the shout-out page");
            return (ShoutOutViewModel)TopPage(app).BindingContext;
        }

        /// <summary>
        /// Taps the page's location field, which opens LocationPickPage at the phone's position, and
        /// closes the picker once it has named the place.
        /// </summary>
        static async Task PickLocation(App app, ShoutOutViewModel shout, string place)
        {
            // The location control is found by its name locPick, and its first child with a
            // gesture recognizer is the tappable field; this is read on the main thread.
            var field = OnMain(() => ((ShoutOutPage)TopPage(app)).FindByName<MivoVanLocationPick>("locPick").Children.First(view => view.GestureRecognizers.Any()));
            // SendTapped on the field's single TapGestureRecognizer acts as a user tap.
            await Do(() => field.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(field));
            await Until(() => TopPage(app) is LocationPickPage, "the location picker");
            var picker = (LocationPickViewModel)TopPage(app).BindingContext;
            // The picker must have turned the phone's position into the expected name and stopped
            // being busy before it is closed.
            await Until(() => picker.LocationName == place && !picker.IsBusy, "the phone's place");
            await Tap(picker.CloseCommand);
            // The shout-out page's Text must equal the place, which shows the choice was carried
            // back.
            await Until(() => TopPage(app) is ShoutOutPage && shout.Text == place, "the place on the shout-out page");
        }

        /// <summary>
        /// The command runs on a worker task because it waits on its dialog. Dialog() returns the
        /// first dialog shown, and the caller checks and answers it.
        /// </summary>
        static Task<MivoVanModalDialogViewModel> Purchase(ShoutOutViewModel shout) => Task.Run(async () =>
        {
            await Tap(shout.PurchaseCommand);
            return await Dialog();
        });

        /// <summary>
        /// Linz, a place the geocoding stand-in knows; shout receivers are put north of it.
        /// </summary>
        static readonly (double Lat, double Lon) Linz = (48.3069, 14.2858);

        /// <summary>
        /// The checks come in a fixed order: radius, then text or photo, then location; each step
        /// meets one requirement so the next missing one appears.
        /// </summary>
        [Fact]
        public Task AShoutOutNeedsARadiusATextOrPhotoAndALocation() => OnPhone.Run(static async (server, files) =>
        {
            HomeTests.PhoneAt(Linz.Lat, Linz.Lon);
            var app = await StartLoggedIn(server, files, NewAccount(server));
            var shout = await ShoutOutScreen(app);

            var dialog = await Purchase(shout);
            Assert.Equal(("Purchase", "Select radius"), (dialog.Title, dialog.Message));
            await Answer(dialog, ok: true);

            await Do(() => shout.Radius = shout.Radiuses[0]);
            dialog = await Purchase(shout);
            Assert.Equal(("Shout-Out!!", "Enter text or photo to purchase."), (dialog.Title, dialog.Message));
            await Answer(dialog, ok: true);

            await Do(() => shout.NewMessageText = "Party at the lake!");
            dialog = await Purchase(shout);
            Assert.Equal("Pick a location to send from.", dialog.Message);
            await Answer(dialog, ok: true);

            await PickLocation(app, shout, "Linz, Austria");
            // Picking the place also sets App.LastLocation, which is rounded to 4 decimals to
            // match the Linz coordinates.
            Assert.Equal(Linz, (Math.Round(App.LastLocation.Latitude, 4), Math.Round(App.LastLocation.Longitude, 4)));
        });

        [Fact]
        public Task AShoutOutTheStoreDoesNotPayForIsNotSent() => OnPhone.Run(static async (server, files) =>
        {
            HomeTests.PhoneAt(Linz.Lat, Linz.Lon);
            var account = NewAccount(server);
            var app = await StartLoggedIn(server, files, account);
            var shout = await ShoutOutScreen(app);
            await PickLocation(app, shout, "Linz, Austria");
            await Do(() => { shout.Radius = shout.Radiuses[2]; shout.NewMessageText = "Party at the lake!"; });

            // Radius and text are set but no purchase was granted, so the store refuses payment.
            var dialog = await Purchase(shout);
            Assert.Equal("Shout-Out!! purchase failed!", dialog.Title);
            Assert.Equal("Payment does not seem to be enabled/allowed, please try again.", dialog.Message);
            await Answer(dialog, ok: true);

            // Nothing from this sender reached the store, and the text is kept so the user can try
            // again.
            Assert.DoesNotContain(server.GetStore().MessageChats, message => message.SenderGuid == account.Id.ToString());
            Assert.Equal("Party at the lake!", shout.NewMessageText);
        });

        [Fact]
        public async Task AShoutOutTheStoreApprovesReachesTheUsersInRangeWithShoutOutsOn()
        {
            await OnPhone.Run(static async (server, files) =>
            {
                // Two receivers are at 4.0 from Linz, one with shout-outs on and one with them
                // off, and a third is at 12.0 with them on. Only the first should receive at the
                // smallest radius.
                var receivers = new[] { (4.0, true), (4.0, false), (12.0, true) }.Select(r => HomeTests.UserAt(server, Linz, r.Item1, p => p with { ShoutOutEnabled = r.Item2 })).ToList();
                HomeTests.PhoneAt(Linz.Lat, Linz.Lon);
                var app = await StartLoggedIn(server, files, NewAccount(server));
                var shout = await ShoutOutScreen(app);
                await PickLocation(app, shout, "Linz, Austria");
                // The first receiver's user name is appended to the text so the second run can
                // find that account from the message.
                await Do(() => { shout.Radius = shout.Radiuses[0]; shout.NewMessageText = "Party at the lake! " + receivers[0].UserName; });
                // A granted shout-out purchase lets the store approve it.
                InAppBillingImplementation.GrantPurchaseForTest(Purchases.GetSkuShoutOut(1), ItemType.InAppPurchase);

                var dialog = await Purchase(shout);
                Assert.Equal("Shout-Out!! sent!", dialog.Message);
                await Answer(dialog, ok: true);

                // After a send the form is reset: no radius and empty text.
                Assert.Null(shout.Radius);
                Assert.Equal("", shout.NewMessageText);
                // No in-app purchase is left, so the bought shout-out was consumed.
                Assert.Empty(await CrossInAppBilling.Current.GetPurchasesAsync(ItemType.InAppPurchase));
                // For each receiver, counts the messages addressed to them that carry a ShoutGuid.
                var received = receivers.Select(r => server.GetStore().MessageChats.Count(m => m.RecieverGuid == r.Id.ToString() && m.ShoutGuid != null)).ToArray();
                Assert.Equal(new[] { 1, 0, 0 }, received);
            });

            await OnPhone.Run(static async (server, files) =>
            {
                // The second run finds the shout-out in the store, so the store's messages carry
                // over between the two runs.
                var message = server.GetStore().MessageChats.Last(m => m.ShoutGuid != null && m.Content.StartsWith("Party at the lake! "));
                // The receiver's user name is what follows the fixed prefix in the content.
                var receiver = server.GetStore().FindAccount(message.Content.Substring("Party at the lake! ".Length));
                var app = await StartLoggedIn(server, files, receiver);

                var inbox = await ChatTests.OpenInbox(app);
                // The receiver's inbox must show the shout-out as the last message of a room.
                await Until(() => inbox.ChatRooms.Any(room => room.LastMessage?.Message == message.Content), "the shout-out in the inbox");
            });
        }
    }
}
