using System;
using System.Linq;
using System.Threading.Tasks;
using MivoVan.Models;
using MivoVan.Server;
using MivoVan.Services;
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
        static IInAppPurchaseService Purchases => DependencyService.Get<IInAppPurchaseService>();

        /// <summary>
        /// Opens GoldMembershipPage from the menu, as a modal page.
        /// </summary>
        static async Task<GoldMembershipViewModel> GoldScreen(App app)
        {
            await Tap(Menu(app).GoldCommand);
            await Until(() => TopPage(app) is GoldMembershipPage, "the gold membership page");
            return (GoldMembershipViewModel)TopPage(app).BindingContext;
        }

        /// <summary>
        /// Waits for Home's first page of 10 rows, then scrolls to its last row for the next 10.
        /// </summary>
        static async Task TwoPages(HomeViewModel home)
        {
            await Until(() => !home.RefreshCommandBusy && home.Items.Count == 10, "the first page on Home");
            await Tap(home.ItemAppearingCommand, OnMain(() => home.Items.Last()));
            await Until(() => home.Items.Count(item => item.Type != TempletEnum.Ad) == 20, "the second page on Home");
        }

        [Fact]
        public Task AnActiveSubscriptionOnTheServerMakesTheUserGoldAtLogin() => OnPhone.Run(static async (server, files) =>
        {
            var account = NewAccount(server);
            server.GetStore().AddSubscription(account.Id, "gold_membership_1_month", "token", DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddDays(29));
            var app = await StartLoggedIn(server, files, account);

            Assert.True(App.IsUserGold);
            var gold = await GoldScreen(app);
            Assert.True(gold.IsUserGold);
        });

        [Fact]
        public Task AnExpiredSubscriptionIsDeactivatedAndGoldThenDependsOnTheStore() => OnPhone.Run(static async (server, files) =>
        {
            var account = NewAccount(server);
            var store = server.GetStore();
            store.AddSubscription(account.Id, "gold_membership_1_month", "token", DateTime.UtcNow.AddMonths(-2), DateTime.UtcNow.AddMonths(-1));
            var app = await StartLoggedIn(server, files, account);

            Assert.False(App.IsUserGold);
            Assert.Null(store.CurrentSubscription(account.Id));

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
            Assert.Equal((bought.ProductId, bought.PurchaseToken), (restored.ProductId, restored.PurchaseToken));
            Assert.True(restored.EndUtc > DateTime.UtcNow.AddMonths(5));
        });

        [Fact]
        public Task BuyingGoldWithTheStoreUnpaidFailsAndTheUserStaysFree() => OnPhone.Run(static async (server, files) =>
        {
            var account = NewAccount(server);
            var app = await StartLoggedIn(server, files, account);
            var gold = await GoldScreen(app);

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
            for (var i = 0; i < 60; i++)
                HomeTests.UserAt(server, spot, 1 + i * 0.1);
            HomeTests.PhoneAt(spot.Lat, spot.Lon);
            var account = NewAccount(server);
            var app = await StartLoggedIn(server, files, account);
            var home = HomeTests.Tab<HomeViewModel>(app);
            await TwoPages(home);
            Assert.Equal(TempletEnum.Ad, OnMain(() => home.Items[17].Type));
            var gold = await GoldScreen(app);
            var bought = InAppBillingImplementation.GrantPurchaseForTest(Purchases.GetSkuGoldMembership(3), ItemType.Subscription);

            var buy = Tap(gold.BuyThreeMonthSubscriptionCommand);
            var done = await Dialog("Bought");
            Assert.Equal("3 month subscription", done.Message);
            await Answer(done, ok: true);
            await buy;

            var saved = server.GetStore().CurrentSubscription(account.Id);
            Assert.Equal(bought.PurchaseToken, saved.PurchaseToken);
            Assert.InRange(saved.EndUtc, DateTime.UtcNow.AddMonths(3).AddMinutes(-5), DateTime.UtcNow.AddMonths(3));
            Assert.True(App.IsUserGold);
            await Until(() => gold.IsUserGold, "the gold label");

            await Tap(gold.CloseCommand);
            await Until(() => !app.MainPage.Navigation.ModalStack.Any(), "the gold page to close");
            await Tap(home.RefreshCommand);
            await TwoPages(home);
            Assert.DoesNotContain(OnMain(() => home.Items.ToList()), item => item.Type == TempletEnum.Ad);
            Assert.True((await HomeTests.OpenFilter(app, home)).IsUserGold);
        });
    }
}
