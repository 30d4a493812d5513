/*
 * Drives the logged-in app's Feed tab end to end against a test server. Each test seeds posts
 * through the server's store, starts the app as a fresh account, then works the feed's view model,
 * its list cells and its dialogs the way a user would. Checks go both ways: what the screen or
 * view model shows, and what the store holds afterwards. The private helpers find the Feed tab
 * among the bottom tabs, select it, build a cell through the list's own template selector and fire
 * tap recognizers, so the tests reach controls without any touch input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using BottomBar.XamarinForms;
using FFImageLoading.Forms;
using MivoVan.Models.Api.Feed;
using MivoVan.Server;
using MivoVan.UserControls;
using MivoVan.ViewModels;
using MivoVan.Views;
using Plugin.FirebasePushNotification;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;
using static MivoVan.Tests.User;
using static MivoVan.Tests.Accounts;

namespace MivoVan.Tests
{
    public class FeedTests
    {
        /// <summary>
        /// Feed item type codes as passed to AddFeedItem and as (int)FeedItemType reads them back:
        /// one for plain text posts and one for a photo with text.
        /// </summary>
        const int Text = 30, PhotoWithText = 40;

        /// <summary>
        /// Single() fails the test if the tabs hold no FeedPage or more than one.
        /// </summary>
        static FeedPage FeedTab(App app) => OnMain(() => Tabs(app).Children.OfType<FeedPage>().Single());

        /// <summary>Selects the Feed tab.</summary>
        static async Task<FeedViewModel> OpenFeed(App app)
        {
            var feed = FeedTab(app);
            // Setting CurrentPage is what selects the tab; the view model is read from the page's
            // BindingContext afterwards, so callers get the same object the page binds to.
            await Do(() => Tabs(app).CurrentPage = feed);
            return OnMain(() => (FeedViewModel)feed.BindingContext);
        }

        /// <summary>
        /// Single() fails both when the id is missing and when the list holds it twice, so callers
        /// first wait until the item is shown.
        /// </summary>
        static FeedDto Shown(FeedViewModel feed, long id) => OnMain(() => feed.FeedItems.Single(item => item.FeedId == id));

        /// <summary>The cell the feed's list makes for the item (its own template selector).</summary>
        static ViewCell Cell(App app, FeedDto item) => OnMain(() =>
        {
            var list = FeedTab(app).FindByName<ListView>("FeedList");
            // The template is chosen for this item exactly as the list would choose it, so a photo
            // post and a text post can yield different cell types; the content is only created,
            // never added to the list.
            var cell = (ViewCell)((DataTemplateSelector)list.ItemTemplate).SelectTemplate(item, list).CreateContent();
            // Without the binding context the cell's labels, images and visibility bindings stay
            // empty, and part lookups would see nothing of the item.
            cell.BindingContext = item;
            return cell;
        });

        /// <summary>
        /// Looks a child up by its x:Name; the result is null when the cell has no element of that
        /// name.
        /// </summary>
        static T Part<T>(Element cell, string name) where T : Element => OnMain(() => cell.FindByName<T>(name));

        /// <summary>A tap on the view, as the platform reports it; call on the main thread.</summary>
        static void TapOn(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view);

        /// <summary>
        /// Ids in list order, which is the order the feed shows them.
        /// </summary>
        static long[] Ids(FeedViewModel feed) => OnMain(() => feed.FeedItems.Select(item => item.FeedId).ToArray());

        /// <summary>
        /// Hands the push plugin a FeedMessage notification as if one had arrived; the second test
        /// relies on the app reacting to exactly this action.
        /// </summary>
        static void FeedMessagePush() => FirebasePushNotificationImplementation.ReceiveNotification(
            new Dictionary<string, object> { ["action"] = "FeedMessage", ["title"] = "Feed", ["message"] = "Someone posted" });

        [Fact]
        public Task FeedLoadsAfterLoginPagesToTheEndAndReloadsOnPull() => OnPhone.Run(static async (server, files) =>
        {
            var store = server.GetStore();
            var poster = NewAccount(server);
            // One more post than two pages hold, so paging needs a full second page and then a
            // short third; with a page size of 10 that is 21 posts, loaded as 10, 10 and 1.
            // Reversing puts the last added post at posts[0], the order the feed lists them in.
            var posts = Enumerable.Range(1, 2 * Store.FeedPageSize + 1).Select(i => store.AddFeedItem(poster.Id, Text, "post " + i, null).Id).Reverse().ToArray();
            var app = await StartLoggedIn(server, files, NewAccount(server));
            var feed = await OpenFeed(app);

            await Until(() => Ids(feed).SequenceEqual(posts.Take(Store.FeedPageSize)), "the newest page");
            Assert.Equal(poster.UserName, Shown(feed, posts[0]).SenderUserName);

            // The loop's target is the store's whole count rather than posts.Length; each round
            // raises ItemAppearing for the last shown item, as scrolling to the bottom does, and
            // waits for the length to grow so rounds never overlap.
            var all = store.FeedNewerThan(null).Count;
            while (Ids(feed).Length < all)
            {
                var shown = Ids(feed).Length;
                await Tap(feed.ItemAppearingCommand, OnMain(() => feed.FeedItems.Last()));
                await Until(() => Ids(feed).Length > shown, "the next page");
            }
            // Take limits this check to the seeded posts; the next line checks the whole list is
            // in descending id order, so pages were appended in order.
            Assert.Equal(posts, Ids(feed).Take(posts.Length));
            Assert.Equal(Ids(feed).OrderByDescending(id => id), Ids(feed));
            // Past the end, one more appearing must add nothing, and the count is checked right
            // away.
            await Tap(feed.ItemAppearingCommand, OnMain(() => feed.FeedItems.Last()));
            Assert.Equal(all, Ids(feed).Length);

            var newest = store.AddFeedItem(poster.Id, Text, "after the pull", null).Id;
            // BeginRefresh on the list starts pull-to-refresh as a user's drag would.
            await Do(() => FeedTab(app).FindByName<ListView>("FeedList").BeginRefresh());
            // A reload drops the extra pages: the list is back to one page with the new post on
            // top, and RefreshCommandBusy being false shows the command has finished.
            await Until(() => Ids(feed).Length == Store.FeedPageSize && Ids(feed)[0] == newest && !feed.RefreshCommandBusy, "the reloaded feed");
            Assert.DoesNotContain("| Something went wrong |", Screen);
        });

        [Fact]
        public Task FeedMessagePushLoadsNewPostsOnTopAndOpeningTheTabResetsItsCount() => OnPhone.Run(static async (server, files) =>
        {
            var store = server.GetStore();
            var poster = NewAccount(server);
            store.AddFeedItem(poster.Id, Text, "before", null);
            var app = await StartLoggedIn(server, files, NewAccount(server));
            var feedTab = FeedTab(app);
            // The view model is taken without selecting the tab, so the Feed tab is not the
            // current page when the first push arrives.
            var feed = OnMain(() => (FeedViewModel)feedTab.BindingContext);
            await Until(() => feed.FeedItems.Count > 0, "the feed loaded");

            var first = store.AddFeedItem(poster.Id, Text, "while away", null).Id;
            FeedMessagePush();
            // While the tab is not open the push only raises the tab's badge; the new post is not
            // put on top, which NotEqual checks.
            await Until(() => feedTab.GetBadgeCount() == 1, "the Feed tab's count");
            Assert.NotEqual(first, Ids(feed)[0]);

            await OpenFeed(app);
            await Until(() => feedTab.GetBadgeCount() == 0, "the count reset");

            var second = store.AddFeedItem(poster.Id, Text, "new 1", null).Id;
            var third = store.AddFeedItem(poster.Id, Text, "new 2", null).Id;
            // With the tab open the same push loads the new posts onto the top, including first,
            // which the earlier push left out, and the badge stays at zero.
            FeedMessagePush();

            await Until(() => Ids(feed).Take(3).SequenceEqual(new[] { third, second, first }), "the new posts on top, newest first");
            Assert.Equal(0, OnMain(() => feedTab.GetBadgeCount()));
        });

        [Fact]
        public Task PostingTextOrAGalleryPhotoShowsThePostOnTopAndClearsTheEditor() => OnPhone.Run(static async (server, files) =>
        {
            var me = NewAccount(server);
            var app = await StartLoggedIn(server, files, me);
            var feed = await OpenFeed(app);
            var text = "Hello feed " + Guid.NewGuid();

            await Do(() => feed.Message = text);
            await Tap(feed.SendCommand);

            await Until(() => feed.FeedItems.FirstOrDefault()?.Content == text, "the text post on top");
            // The post on top must carry the sender's id and the text type code.
            Assert.Equal((me.Id, Text), OnMain(() => (feed.FeedItems[0].SenderGuid, (int)feed.FeedItems[0].FeedItemType)));
            Assert.Equal("", feed.Message);

            var photo = new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3, 4 };
            // The test writes an image file into a Pictures folder under files, and the gallery
            // command attaches it; HasPhoto shows the attachment.
            Directory.CreateDirectory(Path.Combine(files, "Pictures"));
            File.WriteAllBytes(Path.Combine(files, "Pictures", "beach.png"), photo);
            await Tap(feed.ImageFromGalleryCommand);
            Assert.True(feed.HasPhoto);
            // Removing clears the attachment while the file stays, so the second pick attaches it
            // again.
            await Tap(feed.RemoveImageCommand);
            Assert.False(feed.HasPhoto);
            await Tap(feed.ImageFromGalleryCommand);
            await Do(() => feed.Message = "At the beach");
            await Tap(feed.SendCommand);

            await Until(() => feed.FeedItems.FirstOrDefault()?.Content == "At the beach", "the photo post on top");
            var post = OnMain(() => feed.FeedItems[0]);
            Assert.Equal(PhotoWithText, (int)post.FeedItemType);
            // Downloading PhotoUrl must return the written bytes unchanged, which checks the
            // upload and the URL the post carries together.
            Assert.Equal(photo, await new HttpClient().GetByteArrayAsync(post.PhotoUrl));
            Assert.Equal("", feed.Message);
            Assert.False(feed.HasPhoto);
        });

        [Fact]
        public Task PostRejectsTextOverTheLimitAndSendsNothingWhenEmpty() => OnPhone.Run(static async (server, files) =>
        {
            var store = server.GetStore();
            var app = await StartLoggedIn(server, files, NewAccount(server));
            var feed = await OpenFeed(app);
            var posts = store.FeedNewerThan(null).Count;

            await Do(() => feed.Message = "kept");
            // Setting 501 characters opens a dialog before the assignment finishes, so the task is
            // held, the dialog answered, and only then awaited.
            var tooLong = Do(() => feed.Message = new string('a', 501));
            var dialog = await Dialog("MivoVan");
            Assert.Equal("Maximum character limit reached!", dialog.Message);
            await Answer(dialog, ok: true);
            await tooLong;
            // The over-long text is refused and the earlier value stays.
            Assert.Equal("kept", feed.Message);

            await Do(() => feed.Message = "");
            // Sending empty text shows an Error dialog; comparing the store's count with the count
            // taken before shows nothing was posted.
            var send = Tap(feed.SendCommand);
            await Answer(await Dialog("Error"), ok: true);
            await send;
            Assert.Equal(posts, store.FeedNewerThan(null).Count);
        });

        [Fact]
        public Task LikeAndUnlikeChangeTheHeartAndTheServersCountAndASecondTapInFlightIsDropped() => OnPhone.Run(static async (server, files) =>
        {
            var store = server.GetStore();
            var me = NewAccount(server);
            var id = store.AddFeedItem(NewAccount(server).Id, Text, "like me", null).Id;
            var app = await StartLoggedIn(server, files, me);
            var feed = await OpenFeed(app);
            await Until(() => Ids(feed).Contains(id), "the post");
            var cell = Cell(app, Shown(feed, id));
            var heart = Part<Image>(cell, "ImgLike");
            var counter = Part<Label>(cell, "LblLikeCounter");
            Assert.Equal("0 Likes", OnMain(() => counter.Text));

            // One tap reaches both the heart and the layout around it.
            await Do(() =>
            {
                // The first tap sends the like; the second, from the layout two levels up, arrives
                // while that request is in flight, and a counter reading 1 Like rather than 0
                // shows it was dropped.
                TapOn(heart);
                TapOn((View)heart.Parent.Parent);
            });

            Assert.Equal("1 Like", OnMain(() => counter.Text));
            Assert.Equal("hm_liked.png", OnMain(() => ((FileImageSource)heart.Source).File));
            await Until(() => store.FeedLikesCount(id) == 1 && store.FeedLiked(id, me.Id), "the like on the server");
            // The refresh shows the like came back from the server, not only from the cell's own
            // update.
            await Tap(feed.RefreshCommand);
            await Until(() => Shown(feed, id) is var reloaded && reloaded.LikesCount == 1 && reloaded.IsLiked, "the like in the reloaded feed");

            // Taps are dropped until the like's request is back; the user taps until the heart changes.
            await Until(() =>
            {
                // The counter is checked before tapping, so once it has changed no further tap is
                // sent that would like the post again.
                if (counter.Text == "0 Likes")
                    return true;
                TapOn(heart);
                return false;
            }, "the unlike");
            Assert.Equal("hm_like.png", OnMain(() => ((FileImageSource)heart.Source).File));
            await Until(() => store.FeedLikesCount(id) == 0 && !store.FeedLiked(id, me.Id), "the unlike on the server");
        });

        [Fact]
        public Task PhotoTapOpensTheImageAndTheAvatarOpensThePostersProfile() => OnPhone.Run(static async (server, files) =>
        {
            var store = server.GetStore();
            var poster = NewAccount(server);
            // The image is saved in the store first, so the post's URL names an image the store
            // holds.
            var photoUrl = server.BaseUrl() + "images/" + store.SaveImage(new byte[] { 1, 2, 3 }, "image/png").Id;
            var id = store.AddFeedItem(poster.Id, PhotoWithText, "my photo", photoUrl).Id;
            var app = await StartLoggedIn(server, files, NewAccount(server));
            var feed = await OpenFeed(app);
            await Until(() => Ids(feed).Contains(id), "the post");
            // The selector must make a FeedItemTemplate for a photo post; the named parts used
            // below are looked up on that cell.
            var cell = Assert.IsType<FeedItemTemplate>(Cell(app, Shown(feed, id)));

            await Do(() => TapOn(Part<CachedImage>(cell, "FeedImage")));
            await Until(() => PopupNavigation.PopupStack.LastOrDefault() is ImageModalDialog, "the image popup");
            // The popup must show the same URL the post carries.
            var image = (UriImageSource)OnMain(() => PopupNavigation.PopupStack.Last().FindByName<CachedImage>("selectedImage").Source);
            Assert.Equal(photoUrl, image.Uri.ToString());
            await PopupNavigation.PopAsync();

            await Do(() => TapOn(Part<CachedImage>(cell, "senderPicture")));
            await Until(() => TopPage(app) is ProfilePage, "the profile page");
            // The profile opened must be the poster's, not the logged-in user's.
            Assert.Equal(poster.Id, OnMain(() => ((ProfileViewModel)TopPage(app).BindingContext).UserGuid));
        });

        [Fact]
        public Task ReportFromAPostNeedsAReasonAndStoresTheReport() => OnPhone.Run(static async (server, files) =>
        {
            var store = server.GetStore();
            var me = NewAccount(server);
            var poster = NewAccount(server);
            var id = store.AddFeedItem(poster.Id, Text, "rude words", null).Id;
            var mine = store.AddFeedItem(me.Id, Text, "my words", null).Id;
            var app = await StartLoggedIn(server, files, me);
            var feed = await OpenFeed(app);
            await Until(() => Ids(feed).Contains(id) && Ids(feed).Contains(mine), "the posts");
            // On the user's own post the report button is hidden.
            Assert.False(OnMain(() => Part<StackLayout>(Cell(app, Shown(feed, mine)), "reportButton").IsVisible));

            var cell = Cell(app, Shown(feed, id));
            await Do(() => TapOn(Part<StackLayout>(cell, "reportButton")));
            await Until(() => TopPage(app) is ReportUserPage, "the report page");
            var report = OnMain(() => (ReportUserViewModel)TopPage(app).BindingContext);
            // The report page must carry the reported post's id and its poster.
            Assert.Equal((id, poster.Id), (report.FeedId, report.UserGuid));

            // Reporting without a reason shows an Error dialog, and the command completes only
            // after it is answered.
            var noReason = Tap(report.ReportCommand);
            var dialog = await Dialog("Error");
            Assert.Equal("Please select reason!", dialog.Message);
            await Answer(dialog, ok: true);
            await noReason;

            await Do(() =>
            {
                // The reason is picked by its display name; Single fails if that name is missing
                // or appears twice.
                report.SelectedReportReason = report.ReportAttributs.Single(reason => reason.Name == "Offensive Profile");
                report.ReportText = "Not nice";
            });
            var send = Tap(report.ReportCommand);
            // A confirmation dialog titled Report must be answered before the command completes
            // and the page closes.
            await Answer(await Dialog("Report"), ok: true);
            await send;

            await Until(() => !(TopPage(app) is ReportUserPage), "the report page to close");
            // Single fails if the report was stored more than once for this post.
            var stored = Assert.Single(store.Reports, r => r.FeedId == id);
            // Reporter, reported user, reason code and text must be recorded as entered.
            Assert.Equal((me.Id, poster.Id, 30, "Not nice"), (stored.Reporter, stored.ReportedUser, stored.Reason, stored.ReasonText));
        });
    }
}
