/*
 * Runs the app's chat against the in-memory server. Helpers seed messages straight into the
 * server's store as another user's phone would, open rooms and the inbox through the same commands
 * and gestures the pages use, and read the toolbar and dialogs off the printed Screen. Most tests
 * use one phone. The first test runs two OnPhone.Run calls side by side in sibling folders, and
 * each phone works out its own user and its peer from the folder names. Message keeps a static
 * Clock so that seeded messages get strictly rising send times, in the order the tests seed them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BottomBar.XamarinForms;
using Microsoft.AspNetCore.Builder;
using MivoVan.Helpers.Messaging;
using MivoVan.Models.Api.Profile;
using MivoVan.Server;
using MivoVan.UserControls;
using MivoVan.ViewModels;
using MivoVan.Views;
using Plugin.FirebasePushNotification;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xunit;
using static MivoVan.Tests.User;
using static MivoVan.Tests.Accounts;

namespace MivoVan.Tests
{
    public class ChatTests
    {
        /// <summary>
        /// Opens the user's profile as a chat avatar does and taps its chat button; returns the
        /// chat room once it has loaded. Errors of the profile's own load are closed.
        /// </summary>
        static async Task<ChatRoomViewModel> OpenChatFromProfile(App app, Guid userId)
        {
            var profile = OnMain(() => new ProfilePage { BackgroundColor = Color.Transparent });
            var viewModel = (ProfileViewModel)profile.BindingContext;
            // ProfilePage makes its own view model; the user id is set on it before the page is
            // pushed, so the page has its user before it appears. The push then goes through the
            // app's own navigation-push handler rather than a direct navigation.
            await Do(() => viewModel.UserGuid = userId);
            await Device.InvokeOnMainThreadAsync(() => app.OnNavigationPush(new NavigationPushMessageArgs { Page = profile }));
            await CloseDialogsUntil(() => !viewModel.IsBusy, "the profile to load");

            await Tap(viewModel.OpenChatCommand);
            // The room is also awaited with dialogs answered. Loaded then waits until the room's
            // first refresh ends, so the caller never sees a half-filled list.
            await CloseDialogsUntil(() => TopPage(app) is ChatRoomPage, "the chat room");
            return await Loaded(app);
        }

        static async Task Send(ChatRoomViewModel room, string text)
        {
            // Any text is sent, blank ones included; whether it is dropped is up to the room, as
            // the scrolling test checks with two spaces.
            await Do(() => room.NewMessageText = text);
            await Tap(room.SendCommand);
        }

        /// <summary>
        /// The files folders of two phones side by side; each phone's user is named after its
        /// folder (see UserOf), so either phone finds the other's user.
        /// </summary>
        static (string, string) TwoPhones()
        {
            // A fresh root with the fixed child names a and b; PeerOf relies on exactly these two
            // names to swap one for the other.
            var root = OnPhone.NewFolder();
            return (Path.Combine(root, "a"), Path.Combine(root, "b"));
        }

        static Account UserOf(WebApplication server, string files)
        {
            // The name joins 'chat', the root folder's name without its common prefix, and the
            // child name. So the two phones under one root get two different names, and both
            // phones compute the same pair. For example, a root ending in X gives 'chatXa' and
            // 'chatXb'.
            var name = "chat" + Path.GetFileName(Path.GetDirectoryName(files)).Replace("mivovan-phone-", "") + Path.GetFileName(files);
            var store = server.GetStore();
            // Find, else register, else find again. If Register yields no Account, as when the
            // other phone registered the same name in the meantime, the last lookup picks that
            // account up.
            return store.FindAccount(name) ?? store.Register(name + "@mail.example", name, Password).Account ?? store.FindAccount(name);
        }

        /// <summary>
        /// The same root with the other child name, so a's peer is b and b's is a; like UserOf, it
        /// registers the peer if it is not there yet.
        /// </summary>
        static Account PeerOf(WebApplication server, string files) =>
            UserOf(server, Path.Combine(Path.GetDirectoryName(files), Path.GetFileName(files) == "a" ? "b" : "a"));

        internal static async Task<ChatRoomsViewModel> OpenInbox(App app)
        {
            var tabs = Tabs(app);
            // There must be exactly one ChatRoomsPage among the tabs. Making it the current page
            // happens inside Do, as every page change does here.
            var inbox = OnMain(() => tabs.Children.OfType<ChatRoomsPage>().Single());
            await Do(() => tabs.CurrentPage = inbox);
            return (ChatRoomsViewModel)inbox.BindingContext;
        }

        /// <summary>
        /// The badge count on the inbox tab, which the tests expect to match the unread number in
        /// the inbox title.
        /// </summary>
        static int InboxBadge(App app) => OnMain(() => Tabs(app).Children.OfType<ChatRoomsPage>().Single().GetBadgeCount());

        static async Task<ChatRoomViewModel> Loaded(App app)
        {
            await Until(() => TopPage(app) is ChatRoomPage, "the chat room");
            var room = (ChatRoomViewModel)TopPage(app).BindingContext;
            // IsRefreshing is false again only once the room has loaded its messages.
            await Until(() => !room.IsRefreshing, "the chat room to load");
            return room;
        }

        /// <summary>
        /// The title and subtitle the toolbar shows last.
        /// </summary>
        static (string, string) Toolbar()
        {
            // Screen holds one printed item per line. The last '[title] ' and '[subtitle] ' lines
            // win, and Substring removes exactly those prefixes, 8 and 11 characters long. Either
            // part is null if it was never printed.
            var lines = Screen.Split(Environment.NewLine);
            return (lines.LastOrDefault(l => l.StartsWith("[title] "))?.Substring(8), lines.LastOrDefault(l => l.StartsWith("[subtitle] "))?.Substring(11));
        }

        /// <summary>
        /// Matches on text only, so each test keeps the texts it checks distinct.
        /// </summary>
        static bool Shows(ChatRoomViewModel room, string text) => room.ChatMessages.Any(m => m.Message == text);

        /// <summary>
        /// The other user's phone sending a message, as the server takes it in: their room with the
        /// receiver (created on first contact, smaller user id first as the app does) and the
        /// message row; the server then tells the receiver's app to pull.
        /// </summary>
        internal static MessageChatRow Message(WebApplication server, Account from, Account to, string content, int type = 0)
        {
            var store = server.GetStore();
            // An existing room of the pair is reused whichever of them is user 1, so messages both
            // ways land in one room.
            var room = store.GroupChats.FirstOrDefault(r => r.HasPart(from.Id) && r.HasPart(to.Id));
            if (room == null)
            {
                // For example, if from's id sorts before to's, from becomes user 1 and to user 2.
                var (first, second) = from.Id.CompareTo(to.Id) < 0 ? (from, to) : (to, from);
                room = store.InsertChatRow(from.Id, new GroupChatRow
                {
                    ApplicationUserId1 = first.Id, ApplicationUsername1 = first.UserName,
                    ApplicationUserId2 = second.Id, ApplicationUsername2 = second.UserName,
                }).Row;
            }

            // SentTime is now, or one tick after the previous seeded message if now is not later,
            // and it is stored back into Clock. So two messages seeded within one clock tick still
            // get strictly rising times: with Clock at tick 100 and now also 100, the message gets
            // 101.
            return store.InsertChatRow(from.Id, new MessageChatRow
            {
                Id = Guid.NewGuid().ToString(), Content = content, Type = type,
                SentTime = Clock = new DateTime(Math.Max(DateTime.UtcNow.Ticks, Clock.Ticks + 1), DateTimeKind.Utc),
                SenderGuid = from.Id.ToString(), RecieverGuid = to.Id.ToString(), GroupChatId = room.Id,
            }).Row;
        }

        /// <summary>
        /// The time of the last message sent with Message: each message is sent after the one before.
        /// </summary>
        static DateTime Clock;


        /// <summary>
        /// At most one message of the user may carry the text, else SingleOrDefault throws; null
        /// means it has not reached the server yet.
        /// </summary>
        static MessageChatRow OnServer(WebApplication server, Account user, string content) =>
            server.GetStore().MessageChats.SingleOrDefault(m => m.HasPart(user.Id) && m.Content == content);

        /// <summary>
        /// Taps a bubble of the open room (the view of that name in it, else the bubble itself)
        /// the given number of times; the cell is made from the page's own template, on a screen
        /// laid out as the phone's.
        /// </summary>
        static Task TapBubble(App app, ChatMessage message, string name = null, int taps = 1) => Do(() =>
        {
            app.MainPage.Layout(new Rectangle(0, 0, 411, 731));
            var page = (ChatRoomPage)TopPage(app);
            // The page's own 'messageTemplateSelector' picks the template for this message, so the
            // cell is the kind the list would show for its type. The cell is built fresh and bound
            // to the message, not taken from the live list.
            var cell = (ViewCell)((DataTemplateSelector)page.Resources["messageTemplateSelector"]).SelectTemplate(message, null).CreateContent();
            cell.BindingContext = message;
            var view = name == null ? cell.View : cell.FindByName<View>(name);
            // Exactly one tap recognizer must require the given number of taps. In these tests a
            // single tap opens a bubble's content and a double tap brings up its options.
            view.GestureRecognizers.OfType<TapGestureRecognizer>().Single(g => g.NumberOfTapsRequired == taps).SendTapped(view);
        });

        /// <summary>
        /// Picks an option of the app's options dialog.
        /// </summary>
        static async Task Choose(string option)
        {
            // Other dialogs are answered until the options dialog is the top popup. Each option is
            // a row inside its 'ListStack' holding one Label, found by its text, and choosing it
            // runs that row's single tap command.
            await CloseDialogsUntil(() => PopupNavigation.PopupStack.LastOrDefault() is MivoVanOptionsDialog, "the options");
            var row = OnMain(() => PopupNavigation.PopupStack.Last().FindByName<StackLayout>("ListStack").Children.OfType<StackLayout>()
                .Single(r => r.Children.OfType<Label>().Single().Text == option));
            await Tap(row.GestureRecognizers.OfType<TapGestureRecognizer>().Single().Command);
        }

        /// <summary>
        /// Pops the top page on the main thread, with no tap on any control.
        /// </summary>
        static Task Back(App app) => Device.InvokeOnMainThreadAsync(() => TopPage(app).Navigation.PopAsync());

        static async Task<ChatRoomViewModel> OpenRoom(App app, ChatRoomsViewModel inbox, string name)
        {
            // The room passed to the command must be the single one with that name; the test then
            // waits for it to load like any other room.
            await Tap(inbox.OpenRoomCommand, inbox.ChatRooms.Single(r => r.ChatRoomName == name));
            return await Loaded(app);
        }

        /// <summary>
        /// Two phones run at once against one server. The sender opens the chat from the receiver's
        /// profile and sends 'hello'. The receiver sees it in the inbox as one unread message,
        /// opens the room, sees the sender online and answers 'hi'. The sender's room, still open,
        /// must then show the answer live, and opening the room has marked 'hello' read on the
        /// server.
        /// </summary>
        [Fact]
        public async Task ATextFromAProfilesChatButtonReachesTheOtherPhoneAfterASyncAndLive()
        {
            var (sender, receiver) = TwoPhones();

            await Task.WhenAll(OnPhone.Run(receiver, static async (server, files) =>
            {
                var me = UserOf(server, files);
                var peer = PeerOf(server, files);
                var hub = server.GetChatHub();
                // Started after the sender's phone, so that this phone's screen gets what is printed.
                for (var end = DateTime.UtcNow.AddSeconds(30); !hub.IsConnected(peer.Id) && DateTime.UtcNow < end;)
                    await Task.Delay(20);
                var app = await StartLoggedIn(server, files, me);
                await Until(() => hub.IsConnected(me.Id), "the chat connection");
                var inbox = await OpenInbox(app);

                await Until(() => inbox.ChatRooms.Any(r => r.LastMessage.Message == "hello"), "the message in the inbox", 30);
                var chat = inbox.ChatRooms.Single();
                Assert.Equal((peer.UserName, 1), (chat.ChatRoomName, chat.UnreadMessagesCount));
                Assert.Equal("Inbox(1)", inbox.Title);
                await Until(() => InboxBadge(app) == 1, "the tab badge");

                var room = await OpenRoom(app, inbox, peer.UserName);
                Assert.True(Shows(room, "hello"));
                // 'Online', because the sender's phone is still connected to the hub at this
                // point.
                await Until(() => Toolbar() == (peer.UserName, "Online"), "the sender's name and state");

                await Send(room, "hi");
                await Until(() => OnServer(server, me, "hi") != null, "the answer on the server");
                // Opening the room has marked the first message read on the server.
                Assert.True(OnServer(server, me, "hello").ReadByReceiver);
            }), OnPhone.Run(sender, static async (server, files) =>
            {
                var me = UserOf(server, files);
                var peer = PeerOf(server, files);
                var app = await StartLoggedIn(server, files, me);

                var room = await OpenChatFromProfile(app, peer.Id);
                // No history yet: this is the pair's first contact, so the room is made on the
                // server by this send.
                Assert.Empty(room.ChatMessages);
                await Send(room, "hello");
                // The bubble is checked straight after the send, without waiting for the server;
                // the next wait covers the server side.
                Assert.True(Shows(room, "hello"));

                var store = server.GetStore();
                await Until(() => OnServer(server, me, "hello") != null, "the message on the server");
                var chat = Assert.Single(store.GroupChats, r => r.HasPart(me.Id));
                var hello = OnServer(server, me, "hello");
                Assert.Equal((chat.Id, me.Id.ToString(), peer.Id.ToString()), (hello.GroupChatId, hello.SenderGuid, hello.RecieverGuid));
                Assert.True(chat.HasPart(peer.Id));

                await Until(() => Shows(room, "hi"), "the answer in the open room", 30);
            }));
        }

        /// <summary>
        /// 25 messages are seeded from the other user. The room first shows the newest 20 (m6 to
        /// m25). The appearing command on the first bubble, which fires as scrolling up reaches it,
        /// puts the 5 older ones in front. A message of two spaces is dropped, so only 'last' is
        /// added: 26 in the room and 26 on the server.
        /// </summary>
        [Fact]
        public Task TheRoomShowsTheOtherUserLoadsOlderMessagesOnScrollingUpAndSendsNoEmptyMessage() => OnPhone.Run(static async (server, files) =>
        {
            var me = NewAccount(server);
            var other = NewAccount(server);
            for (var i = 1; i <= 25; i++)
                Message(server, other, me, "m" + i);
            var app = await StartLoggedIn(server, files, me);

            var room = await OpenChatFromProfile(app, other.Id);
            Assert.Equal(Enumerable.Range(6, 20).Select(i => "m" + i), room.ChatMessages.Select(m => m.Message));
            // 'Offline', since the other account never runs an app.
            await Until(() => Toolbar() == (other.UserName, "Offline"), "the other user's name and state");

            await Tap(room.MessageAppearingCommand, room.ChatMessages.First());
            Assert.Equal(Enumerable.Range(1, 25).Select(i => "m" + i), room.ChatMessages.Select(m => m.Message));

            await Send(room, "  ");
            await Send(room, "last");
            await Until(() => OnServer(server, me, "last") != null, "the message on the server");
            Assert.Equal(26, room.ChatMessages.Count);
            Assert.Equal(26, server.GetStore().MessageChats.Count(m => m.HasPart(me.Id)));
        });

        /// <summary>
        /// Pushes messages through the hub directly without storing them: one copied from a real
        /// message of the open room, and one with a room id of its own. Only the open room's
        /// message is shown, after 'first' and with the other user as author. The server has no
        /// 'live' row because it came only through the hub.
        /// </summary>
        [Fact]
        public Task AMessageTheHubForwardsShowsInItsOpenRoomAtOnce() => OnPhone.Run(static async (server, files) =>
        {
            var me = NewAccount(server);
            var other = NewAccount(server);
            var first = Message(server, other, me, "first");
            var app = await StartLoggedIn(server, files, me);
            var room = await OpenChatFromProfile(app, other.Id);

            // The record copy keeps the seeded row's sender, receiver and room and changes only
            // the id and the content.
            var live = first with { Id = Guid.NewGuid().ToString(), Content = "live" };
            var elsewhere = live with { Id = Guid.NewGuid().ToString(), Content = "elsewhere", GroupChatId = Guid.NewGuid().ToString() };
            // The other room's message is sent first, so by the time 'live' shows, 'elsewhere' has
            // had its chance to appear.
            server.GetChatHub().SendToUser(me.Id.ToString(), "SendUserMessage", elsewhere);
            server.GetChatHub().SendToUser(me.Id.ToString(), "SendUserMessage", live);

            await Until(() => Shows(room, "live"), "the live message");
            Assert.Equal(new[] { "first", "live" }, room.ChatMessages.Select(m => m.Message));
            Assert.Equal(other.Id, room.ChatMessages.Last().User.UserId);
            Assert.Null(OnServer(server, me, "live"));
        });

        /// <summary>
        /// Seeds a text, a location (type 2) and two images (type 1) from three users, plus one
        /// message between two other users. The inbox must list only my three rooms, newest first,
        /// with a location labelled 'Location' and an image 'Image'. It counts 2 + 1 + 1 = 4 unread
        /// in both the title and the badge.
        /// </summary>
        [Fact]
        public Task TheInboxListsMyRoomsNewestFirstWithLabelsAndUnreadCountsAndSearchesByName() => OnPhone.Run(static async (server, files) =>
        {
            var me = NewAccount(server);
            var (first, second, third) = (NewAccount(server), NewAccount(server), NewAccount(server));
            Message(server, first, me, "hello");
            Message(server, second, me, "48.2082 16.3738", type: 2);
            Message(server, third, me, StoredImageUrl(server), type: 1);
            Message(server, third, me, StoredImageUrl(server), type: 1);
            // Between two other users, so it must not add a fourth room.
            Message(server, first, second, "not for me");
            var app = await StartLoggedIn(server, files, me);

            var inbox = await OpenInbox(app);
            await Until(() => inbox.ChatRooms.Count == 3 && inbox.Title == "Inbox(4)", "the three rooms");
            Assert.Equal(new[] { third.UserName, second.UserName, first.UserName }, inbox.ChatRooms.Select(r => r.ChatRoomName));
            Assert.Equal(new[] { "Image", "Location", "hello" }, inbox.ChatRooms.Select(r => r.LastMessage.Message));
            Assert.Equal(new[] { 2, 1, 1 }, inbox.ChatRooms.Select(r => r.UnreadMessagesCount));
            await Until(() => InboxBadge(app) == 4, "the tab badge");

            // The list the page shows changes on the main thread only.
            var offMain = false;
            // Device.IsInvokeRequired is true on every thread but the main one, so a single change
            // made elsewhere sets the flag for good.
            await Do(() => inbox.ChatRooms.CollectionChanged += (sender, e) => offMain |= Device.IsInvokeRequired);
            // Part of the name in upper case; a name 'abcdef' would be searched as 'CDEF'. So the
            // search must match inside the name and ignore case.
            await Do(() => inbox.Search = second.UserName.Substring(2).ToUpperInvariant());
            await Until(() => inbox.ChatRooms.Count == 1, "the search result");
            Assert.Equal(second.UserName, inbox.ChatRooms.Single().ChatRoomName);
            await Do(() => inbox.Search = "");
            await Until(() => inbox.ChatRooms.Count == 3, "all rooms again");
            Assert.False(offMain, "the rooms changed off the main thread");
        });

        /// <summary>
        /// Opening a room and going back clears its unread count, the title's number and the badge.
        /// A message seeded as sent by me, as from my other phone, comes in with a refresh, which
        /// also sends the local read state to the server. A later message from the first user moves
        /// its room back on top with one unread.
        /// </summary>
        [Fact]
        public Task OpeningARoomMarksItReadANewMessageComesInAndRefreshingSyncsBothWays() => OnPhone.Run(static async (server, files) =>
        {
            var me = NewAccount(server);
            var (first, second) = (NewAccount(server), NewAccount(server));
            Message(server, first, me, "one");
            var app = await StartLoggedIn(server, files, me);
            var inbox = await OpenInbox(app);
            await Until(() => inbox.Title == "Inbox(1)", "the unread message");

            var room = await OpenRoom(app, inbox, first.UserName);
            Assert.True(Shows(room, "one"));
            await Back(app);
            await Until(() => inbox.Title == "Inbox" && inbox.ChatRooms.Single().UnreadMessagesCount == 0, "the room read");
            await Until(() => InboxBadge(app) == 0, "no badge");

            Message(server, me, second, "sent from my other phone");
            // Reading the room changed only the phone so far; the server learns of it at the
            // refresh below.
            Assert.False(OnServer(server, me, "one").ReadByReceiver);
            await Tap(inbox.RefreshCommand);
            Assert.True(OnServer(server, me, "one").ReadByReceiver);
            Assert.Equal(new[] { "sent from my other phone", "one" }, inbox.ChatRooms.Select(r => r.LastMessage.Message));

            Message(server, first, me, "two");
            await Until(() => inbox.Title == "Inbox(1)" && inbox.ChatRooms.First().LastMessage.Message == "two", "the new message on top");
        });

        /// <summary>
        /// Double-tapping a room offers 'Delete conversation'. Confirming removes the room from the
        /// inbox and flags each of my messages deleted on my side only: received ones for the
        /// receiver and sent ones for the sender. None gets Deleted set, and a refresh does not
        /// bring the room back.
        /// </summary>
        [Fact]
        public Task DeletingAConversationRemovesItForMeOnly() => OnPhone.Run(static async (server, files) =>
        {
            var me = NewAccount(server);
            var (first, second) = (NewAccount(server), NewAccount(server));
            Message(server, first, me, "bye");
            Message(server, me, first, "see you");
            Message(server, second, me, "stay");
            var app = await StartLoggedIn(server, files, me);
            var inbox = await OpenInbox(app);
            await Until(() => inbox.ChatRooms.Count == 2, "the rooms");

            var delete = Tap(inbox.GroupDoubleTappedCommand, inbox.ChatRooms.Single(r => r.ChatRoomName == first.UserName));
            await Choose("Delete conversation");
            var question = await Dialog("Delete conversation");
            Assert.Equal("Are you sure you want to delete the conversation?", question.Message);
            await Answer(question, ok: true);
            await delete;

            Assert.Equal(new[] { second.UserName }, inbox.ChatRooms.Select(r => r.ChatRoomName));
            Assert.True(OnServer(server, me, "bye").DeletedForReceiver && !OnServer(server, me, "bye").DeletedForSender);
            Assert.True(OnServer(server, me, "see you").DeletedForSender && !OnServer(server, me, "see you").DeletedForReceiver);
            Assert.DoesNotContain(server.GetStore().MessageChats, m => m.HasPart(me.Id) && m.Deleted);
            await Tap(inbox.RefreshCommand);
            Assert.Equal(new[] { second.UserName }, inbox.ChatRooms.Select(r => r.ChatRoomName));
        });

        /// <summary>
        /// A PNG is put in the phone's Pictures folder for the gallery pick. The image bubble
        /// appears at once, the menu closes, and the server stores a type 1 message whose content
        /// is the uploaded image's URL, which serves the same bytes. Then an empty file, dated a
        /// minute later so it is taken over photo.png, fails to upload: an Error dialog shows and
        /// no bubble is added.
        /// </summary>
        [Fact]
        public Task APhotoFromTheGalleryIsUploadedAndSentAsItsUrl() => OnPhone.Run(static async (server, files) =>
        {
            var me = NewAccount(server);
            var other = NewAccount(server);
            var app = await StartLoggedIn(server, files, me);
            var room = await OpenChatFromProfile(app, other.Id);
            Directory.CreateDirectory(Path.Combine(files, "Pictures"));
            File.WriteAllBytes(Path.Combine(files, "Pictures", "photo.png"), Png);

            await Tap(room.ShowMediaMenuCommand);
            Assert.True(room.IsMenuVisible);
            await Tap(room.MenuFromGaleryCommand);

            var bubble = Assert.Single(room.ChatMessages);
            Assert.Equal(ChatMessageType.Image, bubble.Type);
            Assert.False(room.IsMenuVisible);
            await Until(() => server.GetStore().MessageChats.Any(m => m.HasPart(me.Id)), "the image message on the server");
            var sent = server.GetStore().MessageChats.Single(m => m.HasPart(me.Id));
            Assert.Equal(1, sent.Type);
            Assert.Equal(bubble.Message, sent.Content);
            Assert.Equal(server.GetStore().GroupChats.Single(r => r.HasPart(me.Id)).Id, sent.GroupChatId);
            using var http = new System.Net.Http.HttpClient();
            Assert.Equal(Png, await http.GetByteArrayAsync(sent.Content));

            File.WriteAllBytes(Path.Combine(files, "Pictures", "broken.png"), new byte[0]);
            File.SetLastWriteTimeUtc(Path.Combine(files, "Pictures", "broken.png"), DateTime.UtcNow.AddMinutes(1));
            var failed = Tap(room.MenuFromGaleryCommand);
            var error = await Dialog("Error");
            Assert.Equal("Error uploading image", error.Message);
            await Answer(error, ok: true);
            await failed;
            Assert.Equal(new[] { sent.Content }, room.ChatMessages.Select(m => m.Message));
        });

        [Fact]
        public Task ALocationPickedOnTheMapIsSentAsALocationBubble() => OnPhone.Run(static async (server, files) =>
        {
            var me = NewAccount(server);
            var other = NewAccount(server);
            var app = await StartLoggedIn(server, files, me);
            var inbox = await OpenInbox(app);
            // The inbox loads before the room is opened, so the last check sees the room arrive
            // through the refresh on leaving, not through a first load.
            await Until(() => !inbox.IsRefreshing, "the inbox to load");
            var room = await OpenChatFromProfile(app, other.Id);

            await Tap(room.MenuShareLocationCommand);
            await Until(() => TopPage(app) is LocationPickPage, "the location picker");
            var picker = (LocationPickPage)TopPage(app);
            var map = OnMain(() => picker.FindByName<Grid>("pageGrid").Children.OfType<ExtMap>().Single());
            // The picker starts with one pin and a busy view model; dialogs raised while it starts
            // are answered.
            await CloseDialogsUntil(() => map.Pins.Count == 1 && !((LocationPickViewModel)picker.BindingContext).IsBusy, "the map to start");
            await Do(() => map.OnTap(new Position(48.2082, 16.3738)));
            // The exact latitude is compared: the tapped position must become the single pin
            // unchanged.
            await CloseDialogsUntil(() => map.Pins.Single().Position.Latitude == 48.2082, "the pin on the tapped place");
            await Tap(((LocationPickViewModel)picker.BindingContext).CloseCommand);

            await Until(() => TopPage(app) is ChatRoomPage && room.ChatMessages.Count == 1, "the location bubble");
            var bubble = room.ChatMessages.Single();
            Assert.Equal((ChatMessageType.Location, 48.2082, 16.3738), (bubble.Type, bubble.Location.Latitude, bubble.Location.Longitude));
            await Until(() => OnServer(server, me, "48.2082 16.3738") != null, "the location message on the server");
            // Type 2 on the server, with 'latitude longitude' as the content.
            Assert.Equal(2, OnServer(server, me, "48.2082 16.3738").Type);

            // Backing out of the picker without picking; leaving the room then refreshes the inbox.
            await Tap(room.MenuShareLocationCommand);
            await Until(() => TopPage(app) is LocationPickPage, "the location picker");
            await Back(app);
            await Until(() => TopPage(app) is ChatRoomPage, "the chat room again");
            await Back(app);
            await Until(() => inbox.ChatRooms.Any(r => r.ChatRoomName == other.UserName && r.LastMessage.Message == "Location"), "the room in the inbox");
        });

        /// <summary>
        /// Seeds two photos, a text and locations both ways, then works the bubbles' gestures. A
        /// double tap with Copy puts the text on the Android clipboard. Location bubbles open a
        /// geo: link, and their copy and map image use commas between points-decimal coordinates,
        /// even under a comma locale. A photo opens a gallery of the room's photos at that photo,
        /// and the avatar opens the sender's profile.
        /// </summary>
        [Fact]
        public Task BubblesCopyTheirTextOpenMapsShowTheRoomsPhotosAndTheSendersProfile() => OnPhone.Run(static async (server, files) =>
        {
            var me = NewAccount(server);
            var other = NewAccount(server);
            var (photo1, photo2) = (StoredImageUrl(server), StoredImageUrl(server));
            Message(server, other, me, photo1, type: 1);
            Message(server, other, me, "copy me");
            Message(server, other, me, "48.2082 16.3738", type: 2);
            Message(server, other, me, photo2, type: 1);
            Message(server, me, other, "48.21 16.37", type: 2);
            var app = await StartLoggedIn(server, files, me);
            var room = await OpenChatFromProfile(app, other.Id);
            ChatMessage Bubble(string text) => room.ChatMessages.Single(m => m.Message == text);

            await TapBubble(app, Bubble("copy me"), taps: 2);
            await Choose("Copy");
            // The clipboard is read from the Android system service of the current activity, apart
            // from the app's own code.
            var clipboard = (Android.Content.ClipboardManager)Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.GetSystemService(Android.Content.Context.ClipboardService);
            await Until(() => clipboard.Text == "copy me", "the text on the clipboard");

            // The location bubbles, the other's and mine, on a phone whose locale writes decimal commas.
            var (culture, defaultCulture) = OnMain(() => (CultureInfo.CurrentCulture, CultureInfo.DefaultThreadCurrentCulture));
            try
            {
                await Do(() => CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-AT"));
                await TapBubble(app, Bubble("48.2082 16.3738"));
                // The coordinates keep their decimal points under the comma locale, and a comma
                // separates latitude from longitude.
                await Until(() => Screen.Contains("[browser] geo:0,0?q=48.2082,16.3738"), "the maps app");
                await TapBubble(app, Bubble("48.21 16.37"));
                await Until(() => Screen.Contains("[browser] geo:0,0?q=48.21,16.37"), "my location in the maps app");
                await TapBubble(app, Bubble("48.21 16.37"), taps: 2);
                await Choose("Copy location");
                await Until(() => clipboard.Text == "48.21,16.37", "my location on the clipboard");
                // The map image's URL comes from a freshly built and bound cell, built the same
                // way TapBubble builds it. '%7C' is the encoded '|' between the marker's colour
                // and its place.
                var map = OnMain(() =>
                {
                    var cell = (ViewCell)((DataTemplateSelector)((ChatRoomPage)TopPage(app)).Resources["messageTemplateSelector"]).SelectTemplate(Bubble("48.21 16.37"), null).CreateContent();
                    cell.BindingContext = Bubble("48.21 16.37");
                    return ((UriImageSource)cell.FindByName<FFImageLoading.Forms.CachedImage>("locImgChat").Source).Uri.OriginalString;
                });
                Assert.Contains("center=48.21,16.37&", map);
                Assert.Contains("markers=color:red%7C48.21,16.37&", map);
            }
            finally
            {
                await Do(() => { CultureInfo.CurrentCulture = culture; CultureInfo.DefaultThreadCurrentCulture = defaultCulture; });
            }

            await TapBubble(app, Bubble(photo1), "imgChat");
            await Until(() => PopupNavigation.PopupStack.LastOrDefault() is ImageGalleryModalDialog, "the photo gallery");
            var gallery = (ImageGalleryModalViewModel)OnMain(() => PopupNavigation.PopupStack.Last().BindingContext);
            // Only the room's photos, in message order; the gallery opens at the tapped one, here
            // the first (position 0).
            Assert.Equal(new[] { photo1, photo2 }, gallery.Images);
            Assert.Equal(0, gallery.CurrentPosition);
            await Tap(gallery.CloseCommand);
            await Until(() => PopupNavigation.PopupStack.Count == 0, "the gallery to close");

            // 'ProfileImage' is the avatar view inside an incoming bubble.
            await TapBubble(app, Bubble("copy me"), "ProfileImage");
            await CloseDialogsUntil(() => TopPage(app) is ProfilePage, "the sender's profile");
            Assert.Equal(other.Id, ((ProfileViewModel)TopPage(app).BindingContext).UserGuid);
        });

        /// <summary>
        /// A 'Message' push carries the room id as its tag. Opening it while another room is open
        /// must replace that room: the pushed room ends up directly above the tabbed root, showing
        /// the message and the sender's name in the toolbar.
        /// </summary>
        [Fact]
        public Task ATappedMessagePushOpensItsRoomAboveTheRoot() => OnPhone.Run(static async (server, files) =>
        {
            var me = NewAccount(server);
            var other = NewAccount(server);
            var app = await StartLoggedIn(server, files, me);
            // Another room is open when the push is tapped.
            await OpenChatFromProfile(app, NewAccount(server).Id);
            var ping = Message(server, other, me, "ping");

            FirebasePushNotificationImplementation.OpenNotification(new Dictionary<string, object>
            {
                ["action"] = "Message", ["title"] = other.UserName, ["message"] = "ping", ["tag"] = ping.GroupChatId,
            });

            await Until(() => TopPage(app) is ChatRoomPage page && ((ChatRoomViewModel)page.BindingContext).GroupId == ping.GroupChatId, "the pushed room");
            var room = await Loaded(app);
            Assert.Equal(new[] { typeof(MainTabbedPage), typeof(ChatRoomPage) }, OnMain(() => TopPage(app).Navigation.NavigationStack.Select(p => p.GetType())));
            Assert.True(Shows(room, "ping"));
            await Until(() => Toolbar() == (other.UserName, "Offline"), "the sender's name");
        });

        /// <summary>
        /// The local chat store file exists only while someone is logged in: it is created at
        /// login, deleted at logout and made again at the next login. The inbox view model of the
        /// first session stays live and switches to the second user's room, and a freshly opened
        /// inbox shows the same.
        /// </summary>
        [Fact]
        public Task LoginCreatesTheChatStoreAndLogoutPurgesIt() => OnPhone.Run(static async (server, files) =>
        {
            var (first, second, other) = (NewAccount(server), NewAccount(server), NewAccount(server));
            Message(server, other, first, "for the first user");
            Message(server, other, second, "for the second user");
            // The chat store's path inside the phone's files folder.
            var store = Path.Combine(files, "mivovan.db");
            var app = await StartLoggedIn(server, files, first);
            Assert.True(File.Exists(store));
            var inbox = await OpenInbox(app);
            await Until(() => inbox.ChatRooms.Any(), "the first user's room");

            await Tap(Menu(app).LogOutCommand);
            await Until(() => TopPage(app) is LoginPage, "the login page");
            Assert.False(File.Exists(store));

            var login = (LoginViewModel)TopPage(app).BindingContext;
            await Do(() => { login.Username = second.UserName; login.Password = Password; });
            await Tap(login.LoginCommand);
            await Until(() => app.MainPage is MasterHomePage, "the home page");
            Assert.True(File.Exists(store));
            // The inbox that showed the first user's rooms now lists the second user's.
            await Until(() => inbox.Title == "Inbox(1)" && inbox.ChatRooms.Any(r => r.LastMessage.Message == "for the second user"), "the second user's room in the first inbox");
            inbox = await OpenInbox(app);
            await Until(() => inbox.ChatRooms.Any(), "the second user's room");
            Assert.Equal("for the second user", inbox.ChatRooms.Single().LastMessage.Message);
        });
    }
}
