using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BottomBar.XamarinForms;
using Microsoft.AspNetCore.Builder;
using MivoVan.Helpers.Messaging;
using MivoVan.Models.Api.Profile;
using MivoVan.Server;
using MivoVan.ViewModels;
using MivoVan.Views;
using Xamarin.Forms;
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
            await Do(() => viewModel.UserGuid = userId);
            await Device.InvokeOnMainThreadAsync(() => app.OnNavigationPush(new NavigationPushMessageArgs { Page = profile }));
            await CloseDialogsUntil(() => !viewModel.IsBusy, "the profile to load");

            await Tap(viewModel.OpenChatCommand);
            await CloseDialogsUntil(() => TopPage(app) is ChatRoomPage, "the chat room");
            var room = (ChatRoomViewModel)TopPage(app).BindingContext;
            await Until(() => !room.IsRefreshing, "the chat room to load");
            return room;
        }

        static async Task Send(ChatRoomViewModel room, string text)
        {
            await Do(() => room.NewMessageText = text);
            await Tap(room.SendCommand);
        }

        /// <summary>
        /// The files folders of two phones side by side; each phone's user is named after its
        /// folder (see UserOf), so either phone finds the other's user.
        /// </summary>
        static (string, string) TwoPhones()
        {
            var root = OnPhone.NewFolder();
            return (Path.Combine(root, "a"), Path.Combine(root, "b"));
        }

        static Account UserOf(WebApplication server, string files)
        {
            var name = "chat" + Path.GetFileName(Path.GetDirectoryName(files)).Replace("mivovan-phone-", "") + Path.GetFileName(files);
            var store = server.GetStore();
            return store.FindAccount(name) ?? store.Register(name + "@mail.example", name, Password).Account ?? store.FindAccount(name);
        }

        static Account PeerOf(WebApplication server, string files) =>
            UserOf(server, Path.Combine(Path.GetDirectoryName(files), Path.GetFileName(files) == "a" ? "b" : "a"));

        static async Task<ChatRoomsViewModel> OpenInbox(App app)
        {
            var tabs = OnMain(() => (MainTabbedPage)((NavigationPage)((MasterHomePage)app.MainPage).Detail).CurrentPage);
            var inbox = OnMain(() => tabs.Children.OfType<ChatRoomsPage>().Single());
            await Do(() => tabs.CurrentPage = inbox);
            return (ChatRoomsViewModel)inbox.BindingContext;
        }

        static int InboxBadge(App app) => OnMain(() =>
            ((MainTabbedPage)((NavigationPage)((MasterHomePage)app.MainPage).Detail).CurrentPage).Children.OfType<ChatRoomsPage>().Single().GetBadgeCount());

        static async Task<ChatRoomViewModel> Loaded(App app)
        {
            await Until(() => TopPage(app) is ChatRoomPage, "the chat room");
            var room = (ChatRoomViewModel)TopPage(app).BindingContext;
            await Until(() => !room.IsRefreshing, "the chat room to load");
            return room;
        }

        /// <summary>
        /// The title and subtitle the toolbar shows last.
        /// </summary>
        static (string, string) Toolbar()
        {
            var lines = Screen.Split(Environment.NewLine);
            return (lines.LastOrDefault(l => l.StartsWith("[title] "))?.Substring(8), lines.LastOrDefault(l => l.StartsWith("[subtitle] "))?.Substring(11));
        }

        static bool Shows(ChatRoomViewModel room, string text) => room.ChatMessages.Any(m => m.Message == text);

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

                await Tap(inbox.OpenRoomCommand, chat);
                var room = await Loaded(app);
                Assert.True(Shows(room, "hello"));
                await Until(() => Toolbar() == (peer.UserName, "Online"), "the sender's name and state");

                await Send(room, "hi");
                await Until(() => server.GetStore().MessageChats.Any(m => m.Content == "hi"), "the answer on the server");
                var hello = server.GetStore().MessageChats.Single(m => m.Content == "hello");
                Assert.True(hello.ReadByReceiver);
            }), OnPhone.Run(sender, static async (server, files) =>
            {
                var me = UserOf(server, files);
                var peer = PeerOf(server, files);
                var app = await StartLoggedIn(server, files, me);

                var room = await OpenChatFromProfile(app, peer.Id);
                Assert.Empty(room.ChatMessages);
                await Send(room, "hello");
                Assert.True(Shows(room, "hello"));

                var store = server.GetStore();
                await Until(() => store.MessageChats.Any(m => m.Content == "hello"), "the message on the server");
                var chat = Assert.Single(store.GroupChats, r => r.HasPart(me.Id));
                var hello = store.MessageChats.Single(m => m.Content == "hello");
                Assert.Equal((chat.Id, me.Id.ToString(), peer.Id.ToString()), (hello.GroupChatId, hello.SenderGuid, hello.RecieverGuid));
                Assert.True(chat.HasPart(peer.Id));

                await Until(() => Shows(room, "hi"), "the answer in the open room", 30);
            }));
        }
    }
}
