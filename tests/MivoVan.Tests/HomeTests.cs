/*
 * End-to-end tests that run the phone app against a shared test server and drive the Home, Flash
 * and Favorites tabs, the side menu, the filter page and the location picker. The helpers at the
 * top create accounts, place each one a given number of kilometres north of a random spot, and set
 * the position the phone reports, so every test sees only its own users. Each test seeds the
 * server data and the phone position before starting the app. It then acts through view-model
 * commands and waits with CloseDialogsUntil or Until for lists, pages and badges to settle. Shown
 * flattens the three-to-a-row grid into user ids, which Shows and ShowsCount compare against the
 * expected accounts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using BottomBar.XamarinForms;
using Microsoft.AspNetCore.Builder;
using MivoVan.Helpers.Messaging;
using MivoVan.Models;
using MivoVan.Server;
using MivoVan.UserControls;
using MivoVan.ViewModels;
using MivoVan.Views;
using Plugin.Geolocator;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xunit;
using static MivoVan.Tests.User;
using static MivoVan.Tests.Accounts;

namespace MivoVan.Tests
{
    /// <summary>
    /// Each test runs inside OnPhone.Run with its own accounts. Nearby searches are kept apart by
    /// placing a test's users around its own random spot rather than by clearing the server between
    /// tests.
    /// </summary>
    public class HomeTests
    {
        /// <summary>
        /// One generator feeds NewSpot for every test in the class.
        /// </summary>
        static readonly Random Rng = new Random();

        /// <summary>
        /// A place of a test's own for its users, far from other tests' users on the shared server.
        /// </summary>
        internal static (double Lat, double Lon) NewSpot() => (Rng.NextDouble() * 100 - 50, Rng.NextDouble() * 340 - 170);

        /// <summary>
        /// A new account km kilometres north of the spot, an adult unless the change says otherwise.
        /// </summary>
        internal static Account UserAt(WebApplication server, (double Lat, double Lon) spot, double km, Func<Profile, Profile> change = null)
        {
            // The account is created first and its stored profile is rewritten afterwards, so the
            // user exists on the server before being placed.
            var account = NewAccount(server);
            // Dividing by 111.2 turns kilometres into degrees of latitude, at about 111.2 km per
            // degree; for example, 10 km gives about 0.0899 degrees north. The longitude stays
            // that of the spot, so a user's distance from the spot follows from latitude alone.
            // Every placed user is born 30 years and a day ago.
            var placed = new Func<Profile, Profile>(p => p with { Latitude = spot.Lat + km / 111.2, Longitude = spot.Lon, DateOfBirth = Born(30) });
            // The caller's change runs after the placement, so it can override the position, the
            // birth date or anything else. With no change, the identity function keeps the placed
            // profile as it is.
            server.GetStore().UpdateProfile(account.Id, p => (change ?? (x => x))(placed(p)));
            return account;
        }

        /// <summary>
        /// The extra day puts the birthday strictly in the past, so the age computed from it is
        /// exactly yearsAgo whatever today's date is; Born(30) gives an age of 30 on any day.
        /// </summary>
        static DateTime Born(int yearsAgo) => DateTime.UtcNow.Date.AddYears(-yearsAgo).AddDays(-1);

        /// <summary>
        /// Sets the position the geolocator plugin hands to the app. Tests call it before starting
        /// the app so that the first load already uses it.
        /// </summary>
        internal static void PhoneAt(double lat, double lon) =>
            GeolocatorImplementation.SetPosition(new Plugin.Geolocator.Abstractions.Position(lat, lon));

        /// <summary>
        /// A one-month Gold subscription that began a day ago and runs 29 more days, so it is
        /// active for the whole test.
        /// </summary>
        static void Gold(WebApplication server, Account account) =>
            server.GetStore().AddSubscription(account.Id, "gold_membership_1_month", "token", DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddDays(29));

        /// <summary>
        /// Reads the tab pages on the main thread and returns the single view model of type T.
        /// Single throws when no tab, or more than one, has such a binding context.
        /// </summary>
        internal static T Tab<T>(App app) where T : BaseViewModel => OnMain(() => Tabs(app).Children.Select(tab => tab.BindingContext).OfType<T>().Single());

        /// <summary>
        /// Makes the tab whose view model is a T the current page, as tapping it would, then
        /// returns that view model.
        /// </summary>
        static async Task<T> Select<T>(App app) where T : BaseViewModel
        {
            await Do(() => Tabs(app).CurrentPage = Tabs(app).Children.Single(tab => tab.BindingContext is T));
            return Tab<T>(app);
        }

        /// <summary>
        /// Lists user ids in display order. Each row holds up to three users, so rows are flattened
        /// and the empty slots of a short last row are dropped; items of other types fall out
        /// through OfType. For example, four users give two rows, and the second row holds only
        /// User1.
        /// </summary>
        static List<Guid> Shown(BaseUserListViewModel list) => OnMain(() => list.Items.OfType<TemplateItem<UsersTemplateViewModel>>()
            .SelectMany(row => new[] { row.Value.User1, row.Value.User2, row.Value.User3 })
            .Where(user => user != null).Select(user => user.User.UserId).ToList());

        /// <summary>
        /// Waits until the list shows the users (error dialogs on the way are closed).
        /// </summary>
        static Task Shows(BaseUserListViewModel list, IEnumerable<Account> users, string what) =>
            CloseDialogsUntil(() => !list.RefreshCommandBusy && Shown(list).SequenceEqual(users.Select(u => u.Id)), what);

        /// <summary>
        /// Like Shows, but checks only the count, for lists whose exact members or order the test
        /// leaves open.
        /// </summary>
        static Task ShowsCount(BaseUserListViewModel list, int count, string what) =>
            CloseDialogsUntil(() => !list.RefreshCommandBusy && Shown(list).Count == count, what);

        /// <summary>
        /// Error dialogs shown so far.
        /// </summary>
        static string[] Errors() => Screen.Split('\n').Where(line => line.StartsWith("[popup] Error")).ToArray();

        [Fact]
        public Task MenuRowsOpenTheirPagesAndCloseTheMenu() => OnPhone.Run(static async (server, files) =>
        {
            // A fresh account with no profile data is enough, since only navigation is checked
            // here.
            var app = await StartLoggedIn(server, files, NewAccount(server));
            var menu = Menu(app);
            var master = OnMain(() => (MasterHomeViewModel)app.MainPage.BindingContext);
            // Each menu command is paired with the page it must push onto the detail navigation.
            var rows = new (System.Windows.Input.ICommand Command, Type Page)[]
            {
                (menu.AccountCommand, typeof(ProfileEditPage)),
                (menu.ShoutOutCommand, typeof(ShoutOutPage)),
                (menu.SettingsCommand, typeof(SettingsPage)),
                (menu.AboutCommand, typeof(AboutTabbedPage)),
            };

            foreach (var (command, page) in rows)
            {
                // The menu is opened again before every tap because running a row's command closes
                // it.
                await Do(() => master.IsPresented = true);
                await Tap(command);
                // The wait ends only when the page is on top, the menu has closed and the menu has
                // finished its work. Dialogs that appear on the way are dismissed.
                await CloseDialogsUntil(() => page.IsInstanceOfType(TopPage(app)) && !master.IsPresented && !menu.IsBusy, page.Name + " and the menu closed");
                // The detail stack always holds two pages, the root and the page just opened. A
                // page opened from the menu therefore does not pile on top of the one opened in
                // the previous pass.
                Assert.Equal(2, OnMain(() => ((MasterHomePage)app.MainPage).Detail.Navigation.NavigationStack.Count));
            }

            // Gold is the one row whose page opens on the modal stack instead of the detail stack.
            await Tap(menu.GoldCommand);
            await CloseDialogsUntil(() => app.MainPage.Navigation.ModalStack.LastOrDefault() is GoldMembershipPage, "the Gold membership page");
        });

        [Fact]
        public Task HomeSendsThePositionAndListsNearbyUsersThreeToARow() => OnPhone.Run(static async (server, files) =>
        {
            var spot = NewSpot();
            var me = NewAccount(server);
            // The users are created out of distance order, at 40, 10, 30 and 20 km, so the order
            // in which they are listed has to come from the server's sorting and not from
            // creation.
            var near = new[] { 40, 10, 30, 20 }.Select(km => UserAt(server, spot, km)).ToList();
            // A fifth user, 120 km away, is expected to stay out of the list.
            UserAt(server, spot, 120);
            // The phone stands on the spot itself, so its distances to the users are the ones
            // given to UserAt.
            PhoneAt(spot.Lat, spot.Lon);

            var app = await StartLoggedIn(server, files, me);
            var home = Tab<HomeViewModel>(app);
            // All users share the spot's longitude and lie north of it, so sorting by latitude
            // sorts by distance: 10, 20, 30, 40 km.
            var nearestFirst = near.OrderBy(u => server.GetStore().ProfileOf(u.Id).Latitude).ToList();
            await Shows(home, nearestFirst, "the users nearby");

            // Four users at three per row make two rows.
            Assert.Equal(2, OnMain(() => home.Items.Count));
            var stored = server.GetStore().ProfileOf(me.Id);
            // Starting the app sent the phone's position, which the server stored on the user's
            // own profile.
            Assert.Equal((spot.Lat, spot.Lon), (stored.Latitude, stored.Longitude));
            Assert.Empty(Errors());

            // The newcomer at 5 km is nearer than everyone, so after the refresh it leads the
            // list.
            var newcomer = UserAt(server, spot, 5);
            await Tap(home.RefreshCommand);
            await Shows(home, nearestFirst.Prepend(newcomer), "the refreshed list");
        });

        [Fact]
        public Task HomeWithoutAPositionListsNoUsersUntilThePhoneHasOne() => OnPhone.Run(static async (server, files) =>
        {
            var spot = NewSpot();
            var me = NewAccount(server);
            // This test does not call PhoneAt before the start, so the app has no position to
            // send.
            var near = UserAt(server, spot, 1);

            var app = await StartLoggedIn(server, files, me);
            var home = Tab<HomeViewModel>(app);
            await Tap(home.RefreshCommand);

            // Without a position the refresh lists nobody and shows no error, and the server never
            // received a latitude.
            Assert.Empty(Shown(home));
            Assert.Null(server.GetStore().ProfileOf(me.Id).Latitude);
            Assert.Empty(Errors());

            // Once the phone reports a position, the next refresh sends it and lists the user 1 km
            // away.
            PhoneAt(spot.Lat, spot.Lon);
            await Tap(home.RefreshCommand);
            await Shows(home, new[] { near }, "the user nearby");
        });

        [Fact]
        public Task HomeLoadsTheNextPageAtTheLastRowUpToTheFreeLimitWithAnAdEvery17Rows() => OnPhone.Run(static async (server, files) =>
        {
            var spot = NewSpot();
            var me = NewAccount(server);
            // This creates two more users than the free limit, 100 metres apart starting 1 km out,
            // so each user has its own distance and the order is fixed.
            for (var i = 0; i < HomeRoutes.FreeUserLimit + 2; i++)
                UserAt(server, spot, 1 + i * 0.1);
            PhoneAt(spot.Lat, spot.Lon);

            var app = await StartLoggedIn(server, files, me);
            var home = Tab<HomeViewModel>(app);
            // The first page holds 30 users.
            await ShowsCount(home, 30, "the first page");
            Assert.False(home.ReachedFreeLimit);

            // An item appearing that is not the last one loads nothing more.
            await Tap(home.ItemAppearingCommand, OnMain(() => home.Items[3]));
            Assert.Equal(30, Shown(home).Count);

            // The last item appearing loads the next page. For a free account the list stops at
            // FreeUserLimit and ReachedFreeLimit is set.
            await Tap(home.ItemAppearingCommand, OnMain(() => home.Items.Last()));
            Assert.Equal(HomeRoutes.FreeUserLimit, Shown(home).Count);
            Assert.True(home.ReachedFreeLimit);
            // Exactly one item is an ad, the one at index 17.
            Assert.Equal(new[] { 17 }, OnMain(() => home.Items.Select((item, i) => (item, i)).Where(x => x.item.Type == TempletEnum.Ad).Select(x => x.i).ToArray()));

            // Once the limit is reached, the last item appearing again adds no users.
            await Tap(home.ItemAppearingCommand, OnMain(() => home.Items.Last()));
            Assert.Equal(HomeRoutes.FreeUserLimit, Shown(home).Count);

            // The upgrade command offered at the limit opens the Gold membership page modally.
            await Tap(home.OpenGoldUpgradeCommand);
            await CloseDialogsUntil(() => app.MainPage.Navigation.ModalStack.LastOrDefault() is GoldMembershipPage, "the Gold membership page");
        });

        [Fact]
        public Task AGoldUserPagesPastTheFreeLimitWithoutAds() => OnPhone.Run(static async (server, files) =>
        {
            var spot = NewSpot();
            var me = NewAccount(server);
            // The subscription is added before the app starts, so the first load already counts as
            // Gold.
            Gold(server, me);
            for (var i = 0; i < HomeRoutes.FreeUserLimit + 2; i++)
                UserAt(server, spot, 1 + i * 0.1);
            PhoneAt(spot.Lat, spot.Lon);

            var app = await StartLoggedIn(server, files, me);
            var home = Tab<HomeViewModel>(app);
            await ShowsCount(home, 30, "the first page");
            // Two loads past the first page reach every user, two more than a free account may
            // see.
            await Tap(home.ItemAppearingCommand, OnMain(() => home.Items.Last()));
            await Tap(home.ItemAppearingCommand, OnMain(() => home.Items.Last()));

            Assert.Equal(HomeRoutes.FreeUserLimit + 2, Shown(home).Count);
            Assert.False(home.ReachedFreeLimit);
            // A Gold account's list holds no ad items.
            Assert.DoesNotContain(OnMain(() => home.Items.ToList()), item => item.Type == TempletEnum.Ad);
        });

        /// <summary>
        /// Opens the filter page from Home and waits until its options have loaded and it is no
        /// longer busy. GenderAttributs being set is taken as the sign that the option lists are
        /// filled.
        /// </summary>
        internal static async Task<FilterViewModel> OpenFilter(App app, HomeViewModel home)
        {
            await Do(() => home.FilterCommand.Execute(null));
            await CloseDialogsUntil(() => TopPage(app) is FilterPage, "the filter page");
            var filter = (FilterViewModel)TopPage(app).BindingContext;
            await CloseDialogsUntil(() => filter.GenderAttributs != null && !filter.IsBusy, "the filter options");
            return filter;
        }

        [Fact]
        public Task FilterAppliesToHomeAndClearResetsIt() => OnPhone.Run(static async (server, files) =>
        {
            var spot = NewSpot();
            var me = NewAccount(server);
            // The first and third users share one ethnicity attribute and the second has another.
            // The third is 45, outside the 20 to 40 age range applied below.
            var asian = UserAt(server, spot, 1, p => p with { SubAttributes = new[] { 201 } });
            var white = UserAt(server, spot, 2, p => p with { SubAttributes = new[] { 206 } });
            var older = UserAt(server, spot, 3, p => p with { SubAttributes = new[] { 201 }, DateOfBirth = Born(45) });
            PhoneAt(spot.Lat, spot.Lon);
            var app = await StartLoggedIn(server, files, me);
            var home = Tab<HomeViewModel>(app);
            await Shows(home, new[] { asian, white, older }, "all users nearby");

            var filter = await OpenFilter(app, home);
            await Do(() =>
            {
                // The ethnicity is chosen by its display name from the list the page loaded.
                filter.Ethnicity = filter.EthnicityAttributs.Single(s => s.Name == "Asian");
                filter.AgeRange = new RangeValue { LowerValue = 20, UpperValue = 40 };
            });
            // Applying closes the filter page and reloads Home with the filter.
            await Tap(filter.ApplyCommand);

            await Shows(home, new[] { asian }, "the filtered list");
            Assert.IsType<MainTabbedPage>(TopPage(app));
            // The applied filter is kept on App.Filters, the ethnicity as its attribute value and
            // the age range as its two bounds.
            Assert.Equal((201, 20, 40), (app.Filters.Ethnicity.Value, app.Filters.AgeRange.Value1, app.Filters.AgeRange.Value2));

            // Reopening the page shows the filter as it was applied, read back from the app.
            filter = await OpenFilter(app, home);
            Assert.Equal("Asian", filter.Ethnicity.Name);
            Assert.Equal((20, 40), (filter.AgeRange.LowerValue, filter.AgeRange.UpperValue));
            // Clearing sets both filters on the app to null and reloads Home without them.
            await Tap(filter.ClearCommand);

            await Shows(home, new[] { asian, white, older }, "the list without filters");
            Assert.Null(app.Filters.Ethnicity);
            Assert.Null(app.Filters.AgeRange);
        });

        [Fact]
        public Task AGoldOnlyFilterOpensGoldMembershipForAFreeUser() => OnPhone.Run(static async (server, files) =>
        {
            PhoneAt(0, 0);
            var app = await StartLoggedIn(server, files, NewAccount(server));
            var filter = await OpenFilter(app, Tab<HomeViewModel>(app));

            // For an account without a subscription, the gold-only command opens the Gold
            // membership page modally.
            await Tap(filter.ShowSubscribeToGoldCommand);

            await CloseDialogsUntil(() => app.MainPage.Navigation.ModalStack.LastOrDefault() is GoldMembershipPage, "the Gold membership page");
        });

        [Fact]
        public Task NearbyMatchesEachFilterAndLeavesOutUsersBlockedEitherWay() => OnPhone.Run(static async (server, files) =>
        {
            var store = server.GetStore();
            var spot = NewSpot();
            var me = NewAccount(server);
            // Gold, so the gold-only command below opens no upgrade page and every filter can be
            // set.
            Gold(server, me);
            // Woman, Dating, Athletic, Straight, Single; 66 inches, 140 lbs; a favourite.
            Profile Wanted(Profile p) => p with { SubAttributes = new[] { 902, 102, 303, 1001, 1101 }, Height = 66, Weight = 140 };
            // The one user who meets every filter.
            var match = UserAt(server, spot, 1, Wanted);
            // Each of these users differs from the match in exactly one respect: one attribute, a
            // height above 70 or below 64, a weight above 160, no birth date, or an age of 50.
            // They sit at 2, 3, 4 km and so on, so each filter is shown to exclude users on its
            // own.
            var others = new Func<Profile, Profile>[]
            {
                p => Wanted(p) with { SubAttributes = new[] { 901, 102, 303, 1001, 1101 } },
                p => Wanted(p) with { SubAttributes = new[] { 902, 101, 303, 1001, 1101 } },
                p => Wanted(p) with { SubAttributes = new[] { 902, 102, 301, 1001, 1101 } },
                p => Wanted(p) with { SubAttributes = new[] { 902, 102, 303, 1004, 1101 } },
                p => Wanted(p) with { SubAttributes = new[] { 902, 102, 303, 1001, 1103 } },
                p => Wanted(p) with { Height = 72 },
                p => Wanted(p) with { Height = 60 },
                p => Wanted(p) with { Weight = 200 },
                p => Wanted(p) with { DateOfBirth = null },
                p => Wanted(p) with { DateOfBirth = Born(50) },
            }.Select((change, i) => UserAt(server, spot, 2 + i, change)).ToList();
            // This user meets every filter but is never made a favourite, so only the Favorites
            // filter leaves it out.
            var notFavorite = UserAt(server, spot, 20, Wanted);
            var blocked = UserAt(server, spot, 21, Wanted);
            var blocking = UserAt(server, spot, 22, Wanted);
            // The blocked users are made favourites too, so their absence comes from blocking and
            // not from the Favorites filter.
            foreach (var user in others.Append(match).Append(blocked).Append(blocking))
                store.SetFavorite(me.Id, user.Id, true);
            // One block in each direction; both must hide the user.
            store.SetBlocked(me.Id, blocked.Id, true);
            store.SetBlocked(blocking.Id, me.Id, true);
            PhoneAt(spot.Lat, spot.Lon);

            var app = await StartLoggedIn(server, files, me);
            var home = Tab<HomeViewModel>(app);
            // Before filtering the list shows the ten others, the match and notFavorite, 12 in
            // all.
            await ShowsCount(home, others.Count + 2, "everyone nearby but the blocked");
            Assert.DoesNotContain(blocked.Id, Shown(home));
            Assert.DoesNotContain(blocking.Id, Shown(home));

            var filter = await OpenFilter(app, home);
            // A Gold user tapping the gold-only command gets no modal page.
            await Tap(filter.ShowSubscribeToGoldCommand);
            Assert.Empty(OnMain(() => app.MainPage.Navigation.ModalStack.ToList()));
            await Do(() =>
            {
                filter.Gender = filter.GenderAttributs.Single(s => s.Name == "Woman");
                filter.LookingFor = filter.LookingForAttributs.Single(s => s.Name == "Dating");
                filter.BodyType = filter.BodyTypeAttributs.Single(s => s.Name == "Athletic");
                filter.Sexuality = filter.SexualityAttributs.Single(s => s.Name == "Straight");
                filter.RelationshipStatus = filter.RelationshipStatusAttributs.Single(s => s.Name == "Single");
                // Heights from 64 to 70 keep the match at 66 and drop the users at 60 and 72.
                filter.SelectedMinHeight = filter.HeightItems.Single(h => h.Value == 64);
                filter.SelectedMaxHeight = filter.HeightItems.Single(h => h.Value == 70);
                filter.WeightRange = new RangeValue { LowerValue = 120, UpperValue = 160 };
                filter.AgeRange = new RangeValue { LowerValue = 25, UpperValue = 35 };
                filter.Favorites = true;
            });
            await Tap(filter.ApplyCommand);

            // Only the user meeting every filter at once remains.
            await Shows(home, new[] { match }, "the one user matching every filter");
        });

        [Fact]
        public Task FlashSwitchesBetweenNewUsersAndWhoViewedMe() => OnPhone.Run(static async (server, files) =>
        {
            var store = server.GetStore();
            var (first, second) = (NewAccount(server), NewAccount(server));
            var me = NewAccount(server);
            // The views are recorded by first and then by second, so second is the latest viewer.
            store.RecordView(first.Id, me.Id);
            store.RecordView(second.Id, me.Id);
            var app = await StartLoggedIn(server, files, me);

            var flash = await Select<FlashViewModel>(app);
            // The default list shows the newest users, starting with second and then first, and
            // never includes the viewer's own account.
            await CloseDialogsUntil(() => !flash.RefreshCommandBusy && Shown(flash).Take(2).SequenceEqual(new[] { second.Id, first.Id }), "the newest users");
            Assert.DoesNotContain(me.Id, Shown(flash));

            // The switch argument "False" selects the who-viewed-me list.
            await Tap(flash.SwitchCommand, "False");
            await Shows(flash, new[] { second, first }, "who viewed me, latest first");
            Assert.True(flash.IsWhoViewMe);

            var third = NewAccount(server);
            store.RecordView(third.Id, me.Id);
            // Choosing the list that is already shown does not reload it, so third's later view is
            // not listed yet.
            await Tap(flash.SwitchCommand, "False");
            Assert.Equal(new[] { second.Id, first.Id }, Shown(flash));

            // Tapping the already selected Flash tab, index 1, reloads the list and picks up third
            // as the latest viewer.
            await Do(() => Tabs(app).HandleTabReselected(1));
            await Shows(flash, new[] { third, second, first }, "who viewed me after the tab was tapped again");
        });

        [Fact]
        public Task FavoritesAndAdmirersLoadAndSwitch() => OnPhone.Run(static async (server, files) =>
        {
            var store = server.GetStore();
            var (liked, admirer) = (NewAccount(server), NewAccount(server));
            var me = NewAccount(server);
            store.SetFavorite(me.Id, liked.Id, true);
            store.SetFavorite(admirer.Id, me.Id, true);
            var app = await StartLoggedIn(server, files, me);

            var favorites = await Select<FavoritesViewModel>(app);
            await Shows(favorites, new[] { liked }, "my favourites");

            // "False" switches to the users who favourited me, and "True" switches back.
            await Tap(favorites.SwitchCommand, "False");
            await Shows(favorites, new[] { admirer }, "my admirers");

            await Tap(favorites.SwitchCommand, "True");
            await Shows(favorites, new[] { liked }, "my favourites again");
        });

        [Fact]
        public Task ReselectingHomeRefreshesItAndTheBadgesShowTheCountsSent() => OnPhone.Run(static async (server, files) =>
        {
            var spot = NewSpot();
            var me = NewAccount(server);
            PhoneAt(spot.Lat, spot.Lon);
            var app = await StartLoggedIn(server, files, me);
            var home = Tab<HomeViewModel>(app);
            var tabs = Tabs(app);
            // Waits for the first load to finish with everything fetched, so the newcomer added
            // next can only appear through a reload.
            await CloseDialogsUntil(() => !home.RefreshCommandBusy && home.GotAllUsers, "the first load, with nobody nearby");
            var newcomer = UserAt(server, spot, 1);

            // Reselecting Home, tab index 0, refreshes it.
            await Do(() => tabs.HandleTabReselected(0));
            await Shows(home, new[] { newcomer }, "the user nearby after Home was tapped again");

            // The Inbox is tab index 3 and the feed is tab index 2.
            var inbox = OnMain(() => tabs.Children[3]);
            var feed = OnMain(() => tabs.Children[2]);
            var other = NewAccount(server);
            // The app's chat connection has to be up before the messages are sent, so that the app
            // receives them.
            await Until(() => server.GetChatHub().IsConnected(me.Id), "the chat connection");
            ChatTests.Message(server, other, me, "one");
            // The first message is counted even though the Inbox has never been opened.
            await Until(() => inbox.GetBadgeCount() == 1, "the first message counted with the Inbox never opened");
            ChatTests.Message(server, other, me, "two");
            await Do(() =>
            {
                // Feed items are counted from NewFeedItem messages sent within the app; two of
                // them give a badge of 2.
                MessagingCenter.Send(app, "NewFeedItem");
                MessagingCenter.Send(app, "NewFeedItem");
            });
            await Until(() => inbox.GetBadgeCount() == 2 && feed.GetBadgeCount() == 2, "the badges");

            // ResetFeedCount clears the feed badge.
            await Do(() => MessagingCenter.Send(app, "ResetFeedCount"));
            await Until(() => feed.GetBadgeCount() == 0, "the feed badge reset");
        });

        /// <summary>
        /// Pushes a location picker through the app's navigation handler. Returns its view model
        /// together with the single map in the page's grid.
        /// </summary>
        static async Task<(LocationPickViewModel Picker, ExtMap Map)> OpenLocationPick(App app)
        {
            await Do(() => app.OnNavigationPush(new NavigationPushMessageArgs { Page = new LocationPickPage("Pick a place") }));
            await Until(() => TopPage(app) is LocationPickPage, "the location picker");
            var page = (LocationPickPage)TopPage(app);
            return ((LocationPickViewModel)page.BindingContext, OnMain(() => ((Grid)page.Content).Children.OfType<ExtMap>().Single()));
        }

        /// <summary>
        /// The single pin's position, rounded to four decimals so that small floating-point
        /// differences do not fail comparisons.
        /// </summary>
        static (double, double) Pinned(ExtMap map) => OnMain(() =>
        {
            var pin = map.Pins.Single();
            return (Math.Round(pin.Position.Latitude, 4), Math.Round(pin.Position.Longitude, 4));
        });

        [Fact]
        public Task LocationPickOpensAtThePhonesPositionAndHandsBackThePickedPlace() => OnPhone.Run(static async (server, files) =>
        {
            PhoneAt(48.21, 16.37);
            var app = await Start(server, files);
            var received = new List<object>();
            // The list itself is the subscriber for both subscriptions. The picker sends
            // ReceiveLocation once with a Location and once with a place name, and each handler
            // catches only the payload type it declares.
            MessagingCenter.Subscribe<LocationPickViewModel, Location>(received, "ReceiveLocation", (sender, location) => received.Add((location.Latitude, location.Longitude)));
            MessagingCenter.Subscribe<LocationPickViewModel, string>(received, "ReceiveLocation", (sender, name) => received.Add(name));

            var (picker, map) = await OpenLocationPick(app);
            // The picker opens at the phone's position, pins it and names the place.
            await Until(() => picker.LocationName == "Vienna, Austria" && !picker.IsBusy, "the phone's place");
            Assert.Equal((48.21, 16.37), Pinned(map));

            // On a phone whose language writes a decimal comma.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-AT");
            // The culture is reset in finally so that the decimal comma does not carry over to
            // later work, even if the wait fails.
            try
            {
                // A tap on the map moves the pin and looks up the name of the tapped place.
                await Do(() => map.OnTap(new Position(47.8, 13.04)));
                await Until(() => picker.LocationName == "Salzburg, Austria", "the tapped place");
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentCulture = null;
            }
            Assert.Equal((47.8, 13.04), Pinned(map));

            // The search ignores surrounding spaces and letter case, then replaces the typed text
            // with the full place name and pins it.
            await Do(() => picker.LocationName = " new york ");
            await Tap(picker.FindLocationByNameCommand);
            Assert.Equal("New York, NY, USA", picker.LocationName);
            Assert.Equal((40.7128, -74.006), Pinned(map));

            await Do(() => picker.LocationName = "Atlantis");
            // The search waits on the dialog it shows, so it is started without awaiting and
            // finished once the dialog is answered.
            var search = Tap(picker.FindLocationByNameCommand);
            Assert.Equal("Location not found.", (await Dialog()).Message);
            await Answer(await Dialog(), ok: true);
            await search;
            // A failed search leaves the pin where the last search put it.
            Assert.Equal((40.7128, -74.006), Pinned(map));

            await Do(() => picker.LocationName = "New York, NY, USA");
            // Closing hands back the place, pops back to the welcome page and keeps the place as
            // App.LastLocation.
            await Tap(picker.CloseCommand);
            await Until(() => received.Count == 2, "the place handed back");
            Assert.IsType<WelcomePage>(TopPage(app));
            // The position comes first and the name second. Positions are rounded before
            // comparison, and the name passes through unchanged.
            Assert.Equal(new object[] { (40.7128, -74.006), "New York, NY, USA" }, received.Select(r => r is ValueTuple<double, double> p ? (Math.Round(p.Item1, 4), Math.Round(p.Item2, 4)) : r));
            Assert.Equal((40.7128, -74.006), (Math.Round(App.LastLocation.Latitude, 4), Math.Round(App.LastLocation.Longitude, 4)));
        });

        [Fact]
        public Task LocationPickWithoutAPositionOpensAtItsDefaultAndAPlaceFarFromAnyIsNotFound() => OnPhone.Run(static async (server, files) =>
        {
            // This test does not call PhoneAt, so the picker has no position of the phone to start
            // from.
            var app = await Start(server, files);

            var (picker, map) = await OpenLocationPick(app);
            await Until(() => picker.LocationName == "Salzburg, Austria" && !picker.IsBusy, "the default place");
            // Nothing was picked, so the app keeps no last location.
            Assert.Null(App.LastLocation);

            // A tap at a place the lookup cannot name reports that the location was not found.
            await Do(() => map.OnTap(new Position(0, -30)));
            Assert.Equal("Location not found.", (await Dialog()).Message);
            await Answer(await Dialog(), ok: true);
            // The pin still moves to the tapped spot, but the shown name stays the previous one.
            await Until(() => Pinned(map) == (0, -30), "the pin at the tapped spot");
            Assert.Equal("Salzburg, Austria", picker.LocationName);
        });
    }
}
