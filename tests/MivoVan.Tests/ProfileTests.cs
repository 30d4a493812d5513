/*
 * End-to-end tests of viewing another user's profile and editing one's own, run in the phone app
 * against the shared test server. Each test seeds accounts and profile data straight into the
 * server store and starts the app logged in. It then opens a profile through a home tile, or the
 * editor through the side menu, and acts through commands. A command that raises a dialog is
 * started without awaiting, the dialog is answered, and the command's task is awaited afterwards;
 * DialogSaying and Choose find the dialog or popup row to answer. Results are checked both on the
 * view models and in the store.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using MivoVan.Helpers;
using MivoVan.Models;
using MivoVan.Server;
using MivoVan.Services;
using MivoVan.UserControls;
using MivoVan.ViewModels;
using MivoVan.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;
using static MivoVan.Tests.User;
using static MivoVan.Tests.Accounts;

namespace MivoVan.Tests
{
    /// <summary>
    /// Profiles are opened the way the app opens them, and every outcome is checked on the screen
    /// and in the server store.
    /// </summary>
    public class ProfileTests
    {
        /// <summary>
        /// Opens the user's profile as a tile of the home grid does (the tile's own view model).
        /// </summary>
        static async Task<ProfileViewModel> OpenProfile(App app, Guid userId)
        {
            // The tile needs nothing but the user id to open the profile; the page loads
            // everything else from the server.
            var tile = OnMain(() => new HomePageUserViewModel(new Models.Api.SimpleUserModel { UserId = userId }));
            await Tap(tile.ViewUserCommand);
            await Until(() => TopPage(app) is ProfilePage, "the profile page");
            var profile = (ProfileViewModel)TopPage(app).BindingContext;
            // Username stays null until the profile has arrived from the server.
            await Until(() => profile.Username != null && !profile.IsBusy, "the profile to load");
            return profile;
        }

        static async Task<ProfileEditViewModel> OpenProfileEditor(App app)
        {
            // The editor is reached through the side menu's account row.
            await Tap(Menu(app).AccountCommand);
            await Until(() => TopPage(app) is ProfileEditPage, "the profile editor");
            var editor = (ProfileEditViewModel)TopPage(app).BindingContext;
            // Dialogs raised while the editor loads are closed so that the wait can go on.
            await CloseDialogsUntil(() => editor.Username != null && !editor.IsBusy, "the profile editor to load");
            return editor;
        }

        /// <summary>
        /// Waits for the dialog that says the message; dialogs of screens behind that come first
        /// are closed.
        /// </summary>
        static async Task<MivoVanModalDialogViewModel> DialogSaying(string message)
        {
            // Reads dialogs one at a time. Each one with another message is confirmed before the
            // next is read.
            while (true)
            {
                var dialog = await Dialog();
                if (dialog.Message == message)
                    return dialog;
                await Answer(dialog, ok: true);
            }
        }

        /// <summary>
        /// Taps the row of the options popup that shows the text.
        /// </summary>
        static async Task Choose(string option)
        {
            await Until(() => PopupNavigation.PopupStack.LastOrDefault() is MivoVanOptionsDialog, "the options popup");
            await Do(() =>
            {
                // Option rows are the StackLayout children of the popup's ListStack, and each
                // keeps its text in its first label.
                var rows = PopupNavigation.PopupStack.Last().FindByName<StackLayout>("ListStack").Children.OfType<StackLayout>();
                // Single fails when no row, or more than one, shows that text.
                var row = rows.Single(r => ((Label)r.Children[0]).Text == option);
                ((TapGestureRecognizer)row.GestureRecognizers[0]).Command.Execute(null);
            });
        }

        /// <summary>
        /// Connects the user to the chat hub as their own phone would, so the server sees them online.
        /// </summary>
        static async Task GoOnline(WebApplication server, Guid userId)
        {
            // The userGuid header identifies the user to the hub in place of a login.
            using var http = new HttpClient { BaseAddress = new Uri(server.BaseUrl()) };
            http.DefaultRequestHeaders.Add("userGuid", userId.ToString());
            // Negotiation returns the ConnectionToken that the connect request has to carry.
            var negotiate = System.Text.Json.JsonDocument.Parse(await http.GetStringAsync("signalr/negotiate?clientProtocol=1.5"));
            // The token is escaped because it goes into a query string.
            var token = Uri.EscapeDataString(negotiate.RootElement.GetProperty("ConnectionToken").GetString());
            // Connecting by long polling registers the user with the hub, and that connection is
            // what the profile later reports as online.
            await http.GetStringAsync($"signalr/connect?transport=longPolling&clientProtocol=1.5&connectionToken={token}");
        }

        /// <summary>
        /// The first URL also becomes the profile photo, so at least one URL is needed; each photo
        /// gets a fresh id.
        /// </summary>
        static Profile WithPhotos(Profile profile, params string[] urls) =>
            profile with { Images = urls.Select(url => new ProfileImage(Guid.NewGuid(), url)).ToList(), ProfileImageUrl = urls[0] };

        [Fact]
        public Task ViewingAProfileShowsItAndRecordsTheView() => OnPhone.Run(static async (server, files) =>
        {
            var store = server.GetStore();
            var me = NewAccount(server);
            var other = NewAccount(server);
            var photos = new[] { StoredImageUrl(server), StoredImageUrl(server) };
            // Both users get positions, so the profile can show the distance between them.
            store.UpdateProfile(me.Id, p => p with { Latitude = 51.5074, Longitude = -0.1278 });
            store.UpdateProfile(other.Id, p => WithPhotos(p, photos) with
            {
                Headline = "Out and about", AboutMe = "I like maps.", DateOfBirth = new DateTime(1990, 5, 1), ShowAge = true,
                Height = 70, Weight = 187, SubAttributes = new[] { 902, 102, 1001, 303 }, Latitude = 48.8566, Longitude = 2.3522,
            });
            // The other user is online before the app starts, so the profile loads as online.
            await GoOnline(server, other.Id);
            var app = await StartLoggedIn(server, files, me);

            var profile = await OpenProfile(app, other.Id);

            Assert.Equal(other.UserName, profile.Username);
            Assert.Equal(("Out and about", "I like maps."), (profile.Headline, profile.AboutMe));
            // The age is computed from the birth date, so the expected value comes from the same
            // YearsPassed helper.
            Assert.Equal(new DateTime(1990, 5, 1).YearsPassed().ToString(), profile.Age);
            Assert.Equal(("Woman", "Dating", "Straight", "Athletic"), (profile.Gender.Name, profile.LookingFor.Name, profile.Sexuality.Name, profile.BodyType.Name));
            // A height of 70 inches shows as 5' 10", and the weight shows in pounds as stored.
            Assert.Equal(("5' 10\"", "187 lbs"), (profile.HeightFormated, profile.WeightFormated));
            Assert.Equal(photos, profile.Images.Select(image => image.ImagePath));
            Assert.True(profile.Online);
            Assert.True(profile.IsDistanceVisable);
            var km = Users.DistanceKm(store.ProfileOf(me.Id), store.ProfileOf(other.Id)).Value;
            // Imperial units are the default: the kilometres divided by 1.609344 give miles, shown
            // with two decimals.
            Assert.Equal((km / 1.609344).ToString("F2") + " miles away", profile.Distance);
            // Opening the profile recorded exactly one view, by me.
            Assert.Equal(new[] { me.Id }, store.ViewersOf(other.Id));
            // The first photo as the carousel shows it, with its counter.
            var counter = OnMain(() =>
            {
                // The carousel's item template is instantiated by hand with the first photo as its
                // binding context. Its counter label is kept so it can be checked after the
                // reload.
                var shown = (Grid)TopPage(app).FindByName<global::CarouselView.FormsPlugin.Abstractions.CarouselViewControl>("cvImages").ItemTemplate.CreateContent();
                shown.BindingContext = profile.Images[0];
                return shown.Children.OfType<Label>().Single(label => label.Text == "1/2");
            });

            // Coming back to the profile loads it again, now in metric units and with a photo added meanwhile.
            Settings.IsMetricUnits = true;
            store.UpdateProfile(other.Id, p => p with { Images = [.. p.Images, new ProfileImage(Guid.NewGuid(), StoredImageUrl(server))] });
            // The reload runs on the main thread, as the page runs it.
            await Device.InvokeOnMainThreadAsync(profile.LoadProfileWithIndicatiorAsync);

            // The label built before the reload now reads 1/3, so the counter follows the photo
            // count after loading again.
            Assert.Equal("1/3", OnMain(() => counter.Text));
            Assert.Equal(km.ToString("F2") + " km away", profile.Distance);
            // 70 inches is 177.8 cm, shown as 178 cm; 187 lbs is about 84.8 kg, shown as 85 kg.
            Assert.Equal(("178 cm", "85 kg"), (profile.HeightFormated, profile.WeightFormated));
        });

        [Fact]
        public Task FavouriteFromTheToolbarTogglesTheStarAndTheLists() => OnPhone.Run(static async (server, files) =>
        {
            var store = server.GetStore();
            var me = NewAccount(server);
            var other = NewAccount(server);
            var app = await StartLoggedIn(server, files, me);
            var profile = await OpenProfile(app, other.Id);
            // The star is the toolbar item whose text is Favorite; its icon reflects the state.
            var star = OnMain(() => TopPage(app).ToolbarItems.Single(item => item.Text == "Favorite"));
            // Neither position is known, so no distance is shown.
            Assert.False(profile.IsDistanceVisable);

            await Tap(profile.FavoriteCommand);

            await Until(() => profile.IsFavorite, "the star to turn on");
            Assert.Equal("favorite_mark.png", OnMain(() => ((FileImageSource)star.IconImageSource).File));
            Assert.Equal(new[] { other.Id }, store.FavoritesOf(me.Id));
            Assert.Equal(new[] { me.Id }, store.AdmirersOf(other.Id));

            // Tapping again removes the favourite from both lists and turns the icon back.
            await Tap(profile.FavoriteCommand);

            await Until(() => !profile.IsFavorite, "the star to turn off");
            Assert.Equal("favorite.png", OnMain(() => ((FileImageSource)star.IconImageSource).File));
            Assert.Empty(store.FavoritesOf(me.Id));
            Assert.Empty(store.AdmirersOf(other.Id));
        });

        [Fact]
        public Task BlockingAsksFirstThenClosesTheProfileAndTheUserLeavesMyLists() => OnPhone.Run(static async (server, files) =>
        {
            var store = server.GetStore();
            var me = NewAccount(server);
            var other = NewAccount(server);
            store.SetFavorite(me.Id, other.Id, true);
            var app = await StartLoggedIn(server, files, me);
            var profile = await OpenProfile(app, other.Id);

            // The block command waits on its confirmation, so it is started without awaiting and
            // finished after the answer.
            var block = Tap(profile.BlockUserCommand);
            await Answer(await Dialog("Block"), ok: false);
            await block;

            // Cancelling keeps the profile open and stores no block.
            Assert.IsType<ProfilePage>(TopPage(app));
            Assert.Empty(store.BlockedBy(me.Id));

            block = Tap(profile.BlockUserCommand);
            Assert.Equal("Are you sure you want to block this user?", (await Dialog("Block")).Message);
            await Answer(await Dialog("Block"), ok: true);
            await block;

            // Once confirmed, the profile closes and the block is stored.
            await Until(() => !(TopPage(app) is ProfilePage), "the profile to close");
            Assert.Equal(new[] { other.Id }, store.BlockedBy(me.Id));
            // The user drops out of my favourites as the app's own service reads them, even though
            // the favourite was set earlier.
            var favorites = await new ProfileService().GetFavoriteUsers();
            Assert.True(favorites.IsSuccess);
            Assert.Empty(favorites.Users);
        });

        [Fact]
        public Task BlockedUsersListsThemOpensTheirProfileWithoutActionsAndUnblocks() => OnPhone.Run(static async (server, files) =>
        {
            var store = server.GetStore();
            var me = NewAccount(server);
            var other = NewAccount(server);
            store.SetFavorite(me.Id, other.Id, true);
            // The other user is both a favourite and blocked, so unblocking can be seen to bring
            // the favourite back.
            store.SetBlocked(me.Id, other.Id, true);
            var app = await StartLoggedIn(server, files, me);
            var editor = await OpenProfileEditor(app);

            await Tap(editor.NavigateBlockedUserCommand);
            await Until(() => TopPage(app) is BlockedUsersPage, "the blocked users page");
            var blocked = (BlockedUsersViewModel)TopPage(app).BindingContext;
            await Until(() => blocked.BlockedUsers.Count == 1, "the blocked user");
            Assert.Equal(other.UserName, blocked.BlockedUsers[0].UserName);

            // The blocked users' commands take the user id as their argument.
            await Tap(blocked.OpenProfileCommand, other.Id);
            await Until(() => TopPage(app) is ProfilePage, "the blocked user's profile");
            var profile = (ProfileViewModel)TopPage(app).BindingContext;
            await Until(() => profile.Username == other.UserName && !profile.IsBusy, "the profile to load");
            // A blocked user's profile shows no toolbar actions.
            Assert.Empty(OnMain(() => TopPage(app).ToolbarItems));

            await Tap(profile.NavigationPopCommand);
            await Until(() => TopPage(app) is BlockedUsersPage, "the blocked users page again");
            await Tap(blocked.UnblockCommand, other.Id);

            // Unblocking removes the row and the stored block, and the earlier favourite shows
            // again. Blocking therefore hid the favourite rather than deleting it.
            await Until(() => blocked.BlockedUsers.Count == 0, "the row to go");
            Assert.Empty(store.BlockedBy(me.Id));
            Assert.Equal(new[] { other.Id }, (await new ProfileService().GetFavoriteUsers()).Users.Select(user => user.UserId));
        });

        [Fact]
        public Task ReportingAUserNeedsAReasonAndAConfirmationThenIsStored() => OnPhone.Run(static async (server, files) =>
        {
            var me = NewAccount(server);
            var other = NewAccount(server);
            var app = await StartLoggedIn(server, files, me);
            var profile = await OpenProfile(app, other.Id);
            await Tap(profile.ReportUserCommand);
            await Until(() => TopPage(app) is ReportUserPage, "the report page");
            var report = (ReportUserViewModel)TopPage(app).BindingContext;

            // Reporting with no reason chosen only asks for a reason and stores nothing.
            var send = Tap(report.ReportCommand);
            await Answer(await DialogSaying("Please select reason!"), ok: true);
            await send;
            Assert.DoesNotContain(server.GetStore().Reports, r => r.Reporter == me.Id);

            await Do(() =>
            {
                // The reason is chosen by its display name from the list the page loaded.
                report.SelectedReportReason = report.ReportAttributs.Single(reason => reason.Name == "Scammer");
                report.ReportText = "Asks for money.";
            });
            send = Tap(report.ReportCommand);
            // The confirmation titled Report has to be accepted before the report is sent.
            await Answer(await Dialog("Report"), ok: true);
            await send;

            // After sending, the report page closes back to the profile.
            await Until(() => TopPage(app) is ProfilePage, "the profile again");
            var stored = Assert.Single(server.GetStore().Reports, r => r.Reporter == me.Id);
            // A report about a user carries no feed id. The reason is stored as the id of the
            // chosen attribute, and the text as written.
            Assert.Equal((other.Id, (long?)null, 70, "Asks for money."), (stored.ReportedUser, stored.FeedId, stored.Reason, stored.ReasonText));
        });

        [Fact]
        public Task TheProfileEditorShowsMyProfileAndSavesIt() => OnPhone.Run(static async (server, files) =>
        {
            var store = server.GetStore();
            var me = NewAccount(server);
            // The stored profile has one gender attribute and one sexuality attribute, no body
            // type, and a weight of 187 lbs.
            store.UpdateProfile(me.Id, p => p with { Headline = "Hello", Height = 70, Weight = 187, SubAttributes = new[] { 902, 1001 }, DateOfBirth = new DateTime(1990, 5, 1) });
            var app = await StartLoggedIn(server, files, me);

            var editor = await OpenProfileEditor(app);
            // The height and weight pickers fill in after the rest of the editor, so they get a
            // wait of their own.
            await Until(() => editor.SelectedWeight != null, "the height and weight");

            Assert.Equal((me.UserName, me.Email, "Hello"), (editor.Username, editor.Email, editor.Headline));
            var pickers = OnMain(() => TopPage(app).Descendants().OfType<MivoVanPicker>().ToList());
            // Reads the selected text of the picker bound to the given item list. A SelectedIndex
            // below 0 means nothing is selected and gives null.
            string Shown(System.Collections.IList items) => OnMain(() =>
            {
                var picker = pickers.Single(p => p.ItemsSource == items);
                return picker.SelectedIndex < 0 ? null : picker.Items[picker.SelectedIndex];
            });
            Assert.Equal("5' 10\"", Shown(editor.HeightItems));
            // The picker lists weights in steps of 10 lbs.
            Assert.Equal("180 lbs", Shown(editor.WeightItems));
            Assert.Equal("Woman", Shown(editor.GenderAttributs));
            Assert.Equal("Straight", Shown(editor.SexualityAttributs));
            // No body type was stored, so that picker shows nothing.
            Assert.Null(Shown(editor.BodyTypeAttributs));

            var newName = NewUserName();
            await Do(() =>
            {
                editor.Username = newName;
                editor.Headline = "New here";
                editor.Gender = editor.GenderAttributs.Single(g => g.Name == "Man");
                editor.BodyType = editor.BodyTypeAttributs.Single(b => b.Name == "Athletic");
                editor.SelectedHeight = editor.HeightItems.Single(h => h.Value == 72);
                editor.Facebook = "http://facebook.com/" + newName;
            });
            // Saving closes the editor once the server has accepted the changes.
            await Tap(editor.SaveCommand);

            await Until(() => !(TopPage(app) is ProfileEditPage), "the editor to close");
            var saved = store.ProfileOf(me.Id);
            Assert.Equal(newName, store.GetAccount(me.Id).UserName);
            // The weight comes back as 180, the picker's value, not the 187 stored before.
            Assert.Equal(("New here", 72m, 180m), (saved.Headline, saved.Height, saved.Weight));
            // The gender attribute is replaced, sexuality is kept and the body type is added. The
            // ids are sorted because the stored order is not part of the check.
            Assert.Equal(new[] { 303, 901, 1001 }, saved.SubAttributes.OrderBy(id => id));
            Assert.Equal("http://facebook.com/" + newName, saved.FacebookLink);
            // The birth date was not touched and is saved unchanged.
            Assert.Equal(new DateTime(1990, 5, 1), saved.DateOfBirth);
        });

        [Fact]
        public Task TheProfileEditorChecksItsInputBeforeSaving() => OnPhone.Run(static async (server, files) =>
        {
            var store = server.GetStore();
            var me = NewAccount(server);
            var taken = NewAccount(server);
            var app = await StartLoggedIn(server, files, me);
            var editor = await OpenProfileEditor(app);

            // An invalid e-mail and an empty user name set the two invalid flags.
            await Do(() => { editor.Email = "not an e-mail"; editor.Username = ""; });
            await Tap(editor.SaveCommand);
            Assert.True(editor.EmailIsInvalid);
            Assert.True(editor.UsernameIsInvalid);

            await Do(() => { editor.Email = me.Email; editor.Username = me.UserName; editor.Facebook = "http://example.com/me"; editor.Instagram = "instagram"; });
            var save = Tap(editor.SaveCommand);
            var nl = Environment.NewLine;
            // Both malformed links are reported in one dialog, each line followed by two newlines.
            await Answer(await DialogSaying("Facebook profile url should look similar to this: http://facebook.com/example" + nl + nl
                + "Instagram profile url should look similar to this: http://instagram.com/example" + nl + nl), ok: true);
            await save;

            // A 151-character headline is refused as soon as it is set, and the headline is
            // cleared to null.
            await Do(() => editor.Headline = new string('x', 151));
            await Answer(await DialogSaying("Maximum character limit reached!"), ok: true);
            Assert.Null(editor.Headline);

            // A birth date 17 years back is refused at once and cleared.
            await Do(() => editor.DateOfBirth = DateTime.Today.AddYears(-17));
            await Answer(await DialogSaying("Must be age 18 or older."), ok: true);
            Assert.Null(editor.DateOfBirth);

            // The editor is still open and no Facebook link reached the store.
            Assert.IsType<ProfileEditPage>(TopPage(app));
            Assert.Null(store.ProfileOf(me.Id).FacebookLink);

            // The server refuses a user name another account has.
            await Do(() => { editor.Facebook = null; editor.Instagram = null; editor.Username = taken.UserName; });
            save = Tap(editor.SaveCommand);
            // The refusal comes from the server and is shown in a dialog; the stored user name
            // stays as it was.
            await Answer(await DialogSaying($"The user name '{taken.UserName}' is already taken.{Environment.NewLine}"), ok: true);
            await save;
            Assert.Equal(me.UserName, store.GetAccount(me.Id).UserName);
        });

        [Fact]
        public Task MyPhotosAddMakeProfilePhotoAndDelete() => OnPhone.Run(static async (server, files) =>
        {
            var store = server.GetStore();
            var me = NewAccount(server);
            // The image picker reads from the Pictures folder under the test's files.
            var gallery = Directory.CreateDirectory(Path.Combine(files, "Pictures")).FullName;
            File.WriteAllBytes(Path.Combine(gallery, "first.png"), Png);
            var app = await StartLoggedIn(server, files, me);
            var editor = await OpenProfileEditor(app);

            // The server refuses an empty file; no photo is left behind.
            var empty = Path.Combine(gallery, "empty.png");
            File.WriteAllBytes(empty, Array.Empty<byte>());
            // The empty file is dated a minute ahead, so it is the newest file in the gallery and
            // is picked before first.png.
            File.SetLastWriteTimeUtc(empty, DateTime.UtcNow.AddMinutes(1));
            // The add command waits on its error dialog, so it is started without awaiting.
            var add = Tap(editor.ImageAddCommand);
            await Answer(await DialogSaying("No image was sent."), ok: true);
            await add;
            Assert.Empty(editor.Images);
            // Deleting the empty file leaves first.png as the file picked next.
            File.Delete(empty);

            await Tap(editor.ImageAddCommand);

            // A toast is shown during the upload.
            Assert.Contains("[toast] Uploading and verifying image", Screen);
            var first = Assert.Single(editor.Images);
            // With no photos before it, the first one becomes the profile photo by itself.
            Assert.True(first.IsProfile);
            Assert.StartsWith(server.BaseUrl() + "images/", first.ImagePath);
            // The upload is served back byte for byte at an images URL on the server.
            using (var http = new HttpClient())
                Assert.Equal(Png, await http.GetByteArrayAsync(first.ImagePath));
            Assert.Equal(first.ImagePath, store.ProfileOf(me.Id).ProfileImageUrl);

            var second = Path.Combine(gallery, "second.png");
            File.WriteAllBytes(second, Png);
            // The same dating makes the second file the newest in the gallery.
            File.SetLastWriteTimeUtc(second, DateTime.UtcNow.AddMinutes(1));
            await Tap(editor.ImageAddCommand);

            Assert.Equal(2, editor.Images.Count);
            var secondImage = editor.Images[1];
            Assert.False(secondImage.IsProfile);
            // The editor's photos match the stored ones, both ids and URLs, in the same order.
            Assert.Equal(editor.Images.Select(i => (i.UserImageId, i.ImagePath)), store.ProfileOf(me.Id).Images.Select(i => (i.UserImageId, i.ImagePath)));

            // The photo menu waits on the options popup, so it is started first and a row is
            // chosen from the popup.
            var menu = Tap(editor.ImageMenuCommand, secondImage);
            await Choose("Make profile photo");
            await menu;

            // Making the second photo the profile photo clears the flag on the first and updates
            // the stored ProfileImageUrl.
            Assert.True(secondImage.IsProfile);
            Assert.False(first.IsProfile);
            Assert.Equal(secondImage.ImagePath, store.ProfileOf(me.Id).ProfileImageUrl);

            menu = Tap(editor.ImageMenuCommand, first);
            await Choose("Delete photo");
            // Deleting asks for confirmation in a dialog titled Delete Image.
            Assert.Equal("Are you sure you want to remove image?", (await Dialog("Delete Image")).Message);
            await Answer(await Dialog("Delete Image"), ok: true);
            await menu;

            // Only the second photo remains, in the editor and in the store.
            Assert.Equal(new[] { secondImage }, editor.Images);
            Assert.Equal(new[] { secondImage.UserImageId }, store.ProfileOf(me.Id).Images.Select(i => i.UserImageId));
        });

        [Fact]
        public Task TappingAProfilePhotoOpensTheGalleryAtIt() => OnPhone.Run(static async (server, files) =>
        {
            var me = NewAccount(server);
            var other = NewAccount(server);
            var photos = new[] { StoredImageUrl(server), StoredImageUrl(server) };
            server.GetStore().UpdateProfile(other.Id, p => WithPhotos(p, photos));
            var app = await StartLoggedIn(server, files, me);
            var profile = await OpenProfile(app, other.Id);

            // Tapping an image that is not among the profile's photos opens no gallery.
            await Tap(profile.ImageTapCommand, new ImageModel("http://127.0.0.1/not-shown.png"));
            Assert.Empty(OnMain(() => PopupNavigation.PopupStack.OfType<ImageGalleryModalDialog>().ToList()));

            await Tap(profile.ImageTapCommand, profile.Images[1]);

            var dialog = OnMain(() => PopupNavigation.PopupStack.OfType<ImageGalleryModalDialog>().Single());
            var gallery = (ImageGalleryModalViewModel)dialog.BindingContext;
            // The gallery gets all the profile's photo URLs and starts at the tapped one, position
            // 1 counted from zero.
            Assert.Equal(photos, gallery.Images);
            Assert.Equal(1, gallery.CurrentPosition);

            await Tap(gallery.CloseCommand);
            // Closing removes that gallery from the popup stack.
            await Until(() => !PopupNavigation.PopupStack.Contains(dialog), "the gallery to close");
        });

        [Fact]
        public Task ASocialLinkOpensInTheBrowser() => OnPhone.Run(static async (server, files) =>
        {
            var me = NewAccount(server);
            var other = NewAccount(server);
            server.GetStore().UpdateProfile(other.Id, p => p with { FacebookLink = "http://facebook.com/other", TwitterLink = "twitter dot com" });
            var app = await StartLoggedIn(server, files, me);
            var profile = await OpenProfile(app, other.Id);
            // Each link's visibility follows only from whether it is set, whatever its form.
            Assert.True(profile.IsFacebookVisible && profile.IsTwitterVisible && !profile.IsInstagramVisible);

            await Tap(profile.OpenLinkCommand, profile.Facebook);
            // The link opens in the browser, and the launch shows up in Screen.
            await Until(() => Screen.Contains("[browser] http://facebook.com/other"), "the link in the browser");

            await Tap(profile.OpenLinkCommand, profile.Twitter);
            // A link that is not a URL gives a dialog titled Error instead of a browser launch.
            Assert.Equal("Error", (await DialogSaying("Error opening link")).Title);
        });
    }
}
