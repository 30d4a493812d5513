/*
 * Backs the inbox page: it keeps an observable list of the logged-in user's chat rooms and fills
 * it from the chat service. The list is reloaded on first appearance, pull-to-refresh, tab
 * refresh, incoming notifications, login and search. List gestures open a room, a profile or a
 * delete dialog. Loading has two depths: LoadChatRooms syncs the chat service and then queries,
 * while GetChatRooms only queries and merges the result into ChatRooms in place. Until Initialize
 * or a login message sets the user guid, GetChatRooms does nothing, and shared flags keep
 * overlapping triggers from running twice or too early.
 */
using MivoVan.Helpers;
using MivoVan.Helpers.Messaging;
using MivoVan.Models;
using MivoVan.Models.Api;
using MivoVan.Models.Api.Profile;
using MivoVan.Services;
using MivoVan.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace MivoVan.ViewModels
{
    public class ChatRoomsViewModel : BaseViewModel
    {
        #region Private fields
        /// <summary>
        /// Base title; GetChatRooms appends the total unread count, so 3 unread rooms' messages
        /// give "Inbox(3)".
        /// </summary>
        private const string PageTitle = "Inbox";
        private string _title;
        private string _search;
        /// <summary>
        /// Guid.Empty until Initialize or a login message reads it from the credentials service;
        /// GetChatRooms returns early while it is empty.
        /// </summary>
        private Guid _logedInUserGuid;
        private Task _getChatRooms;
        private ChatService _chatService;
        private bool _isRefreshing;
        /// <summary>
        /// Incremented on each search change; a delayed search runs only if no newer change has
        /// bumped it since.
        /// </summary>
        private int _lastDebounceId;
        private bool _initialLoadingIOS;
        /// <summary>
        /// Guards OnAppearing against re-entry while its awaited work is still running; reset in
        /// its finally block.
        /// </summary>
        private bool _onAppearingHit = false;
        /// <summary>
        /// While true, Search changes start no query; it starts true so text set before the first
        /// OnAppearing does not query, and SetSerchTermToEmpty uses it to clear the text silently.
        /// </summary>
        private bool suspendSearch = true;
        /// <summary>
        /// True until Initialize runs and again after any auth change; while true, OnAppearing
        /// initializes instead of just requerying, and RefreshChatRoomsFromDb does nothing.
        /// </summary>
        private bool _isInitial = true;
        /// <summary>
        /// Set while OnNotificationReceive is running; a notification arriving then only sets
        /// _notificationReceiveAgain, so the handler reruns once afterward instead of overlapping.
        /// </summary>
        private bool _notificationReceiveBusy = false;
        private bool _notificationReceiveAgain = false;
        private bool _initialFilterChatRooms = true;
        private string selectedRoomGuid = string.Empty;
        /// <summary>
        /// Set false by a tap and true by a double tap or when an open finishes; ExecOpenRoom waits
        /// 200 ms and opens only if it is still false, so a double tap does not also open the room.
        /// </summary>
        private bool execOpenRoomHandled = true;
        #endregion

        public ChatRoomsViewModel()
        {
            ChatRooms = new ObservableCollectionEx<ChatRoom>();
            OpenRoomCommand = new Command(ExecOpenRoom);

            Title = PageTitle;

            // Both push sources post the same message name, off the main thread, so both feed one
            // handler on the main thread; a notification arriving while another is being
            // processed makes the handler run once more.
            MessagingCenter.Subscribe<FcmService, NotificationMessageArgs>(this, "NotificationMessage", (sender, args) =>
            {
                Device.BeginInvokeOnMainThread(() => OnNotificationReceive(args));
            });

            MessagingCenter.Subscribe<SignalRService, NotificationMessageArgs>(this, "NotificationMessage", (sender, args) =>
            {
                Device.BeginInvokeOnMainThread(() => OnNotificationReceive(args));
            });

            // Other view models ask for a requery without sync, the app signals login or logout,
            // and the tabbed page asks for a full sync and reload.
            MessagingCenter.Subscribe<BaseViewModel>(this, "ReloadChats", OnReloadChatsReceive);
            MessagingCenter.Subscribe<App>(this, "AuthStateChangedMessage", OnAuthStateChangedMessageReceived);
            MessagingCenter.Subscribe<MainTabbedPage>(this, "RefreshChats", RefreshChats);
        }

        public ObservableCollectionEx<ChatRoom> ChatRooms { get; private set; }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        public string Search
        {
            get { return _search; }
            set
            {
                if (_search == value)
                {
                    return;
                }

                _search = value;
                OnPropertyChanged("Search");

                // Only changes made after the page has appeared reach the debounce.
                if (!suspendSearch)
                {
                    DebounceGetChatRooms(_search);
                }
            }
        }

        private void DebounceGetChatRooms(string search)
        {
            // Changing the text to "a" then "ab" within 300 ms gives ids 1 and 2; when the first
            // delay ends _lastDebounceId is already 2, so only the query for "ab" runs. The search
            // goes straight to GetChatRooms, so it queries without syncing.
            int currentId = Interlocked.Increment(ref _lastDebounceId);

            // The continuation runs off the UI thread, so the query is posted to the main thread,
            // where ChatRooms and Title may be changed.
            Task.Delay(300).ContinueWith(task =>
            {
                if (currentId == _lastDebounceId)
                {
                    Device.BeginInvokeOnMainThread(async () => await GetChatRooms(search));
                }

                task.Dispose();
            });
        }

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                if (_isRefreshing == value)
                {
                    return;
                }

                _isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        /// <summary>
        /// While true, pull-to-refresh only clears its spinner and the tab refresh message is
        /// ignored.
        /// </summary>
        public bool InitialLoadingIOS
        {
            get { return _initialLoadingIOS; }
            set
            {
                if (_initialLoadingIOS == value)
                {
                    return;
                }

                _initialLoadingIOS = value;
                OnPropertyChanged(nameof(InitialLoadingIOS));
            }
        }

        public ICommand OpenProfileCommand
        {
            get
            {
                return new Command((param) =>
                {
                    ExecOpenProfile(param);
                });
            }
        }

        private async void ExecOpenProfile(object arg)
        {
            CommandInvokedLog(nameof(ChatRoomsViewModel), nameof(OpenProfileCommand));

            // IsBusy is shared with room opening, so a profile open is refused while a room is
            // being opened.
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            if (arg is ChatRoom chatRoom)
            {
                var profilePage = new ProfilePage { BackgroundColor = Color.Transparent };
                var vm = profilePage.BindingContext as ProfileViewModel;

                // Picks the other participant: if ApplicationUserId1 is not the logged-in user it
                // is the other one, otherwise ApplicationUserId2 is. For user U in a room with Id1
                // = U and Id2 = V, V's profile opens.
                vm.UserGuid = chatRoom.ApplicationUserId1 != _logedInUserGuid ? chatRoom.ApplicationUserId1 : chatRoom.ApplicationUserId2;
                await NavigateAsync(false, profilePage);
            }

            IsBusy = false;
        }

        public ICommand OpenRoomCommand { get; set; }

        public async void ExecOpenRoom(object arg)
        {
            CommandInvokedLog(nameof(ChatRoomsViewModel), nameof(OpenRoomCommand));

            if (!(arg is ChatRoom chatRoom))
            {
                return;
            }

            // Marks a pending single tap; a double tap within the next 200 ms sets the flag back
            // to true and this open is dropped.
            execOpenRoomHandled = false;

            await Task.Delay(200);

            // The tap is also dropped if another navigation already holds IsBusy.
            if (execOpenRoomHandled || IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;

                var roomPage = new ChatRoomPage { BackgroundColor = Color.Transparent };
                var vm = roomPage.BindingContext as ChatRoomViewModel;

                vm.GroupId = chatRoom.ChatRoomGuid;
                // Same other-participant choice as in ExecOpenProfile.
                vm.ReceiverGuid = chatRoom.ApplicationUserId1 != _logedInUserGuid ? chatRoom.ApplicationUserId1 : chatRoom.ApplicationUserId2;
                vm.Title = chatRoom.ChatRoomName;

                await NavigateAsync(false, roomPage);
            }
            finally
            {
                // Reset even if navigation throws, so later taps and the profile command are not
                // blocked.
                execOpenRoomHandled = true;
                IsBusy = false;
            }
        }

        public ICommand RefreshCommand
        {
            get
            {
                return new Commands.AsyncCommand(async (param) =>
                {
                    await ExecRefresh();
                });
            }
        }

        public async Task ExecRefresh(bool filter = true)
        {
            CommandInvokedLog(nameof(ChatRoomsViewModel), nameof(RefreshCommand));

            // During the iOS initial load the pull gesture's spinner is turned off and no load is
            // started.
            if (InitialLoadingIOS)
            {
                IsRefreshing = false;
                return;
            }

            IsRefreshing = true;

            await ShowBussyIndicatorAsync(async () =>
            {
                // True, the command's path, keeps the current search text; false loads all rooms.
                if (filter)
                {
                    await LoadChatRooms(_search);
                }
                else
                {
                    await LoadChatRooms(null);
                }
            });

            IsRefreshing = false;
        }

        public ICommand GroupDoubleTappedCommand
        {
            get
            {
                return new Commands.AsyncCommand(async (param) => await ExecGroupDoubleTapped(param));
            }
        }

        private async Task ExecGroupDoubleTapped(object param)
        {
            CommandInvokedLog(nameof(ChatRoomsViewModel), nameof(GroupDoubleTappedCommand));

            // Cancels the open that the first tap of this gesture queued in ExecOpenRoom.
            execOpenRoomHandled = true;

            if (param is ChatRoom room)
            {
                selectedRoomGuid = room.ChatRoomGuid;

                OptionsResult result;

                var options = new List<OptionsResult>();
                options.Add(OptionsResult.DeleteConversation);
                options.Add(OptionsResult.Cancel);

                result = await ModalDialogService.ShowOptionsDialog(options);

                if (result == OptionsResult.DeleteConversation)
                {
                    if (await ShowQuestionDialog("Delete conversation", "Are you sure you want to delete the conversation?", "Yes", "No"))
                    {
                        // The row leaves the list before the service is asked to delete the room.
                        ChatRooms.Remove(room);
                        await _chatService.DeleteChatRoomAsync(_logedInUserGuid.ToString(), selectedRoomGuid);
                    }
                }
            }
        }
        protected async Task LoadChatRooms(string filter = null)
        {
            MethodEnteringLog(nameof(ChatRoomsViewModel), nameof(LoadChatRooms));


            // Covers loads that arrive before Initialize or after a logout cleared the service.
            if (_chatService == null)
            {
                _chatService = await ChatService.GetInstance();
            }

            // Sync first, then query, so the list reflects the synced state.
            await _chatService.SyncAsync(true);
            await GetChatRooms(filter);

            MethodExitingLog(nameof(ChatRoomsViewModel), nameof(LoadChatRooms));
        }

        protected async Task RefreshChatRoomsFromDb()
        {
            // Before initialization and after any auth change nothing is queried; the next
            // OnAppearing initializes instead.
            if (_isInitial)
            {
                return;
            }

            await GetChatRooms(null);
        }

        private async Task GetChatRooms(string filter = null)
        {
            MethodEnteringLog(nameof(ChatRoomsViewModel), nameof(GetChatRooms));

            // No user yet: no query runs, the title is not changed and no unread count is
            // broadcast.
            if (_logedInUserGuid == Guid.Empty)
            {
                return;
            }

            try
            {
                var newChats = (await _chatService.GetRooms(_logedInUserGuid, filter)).ToList<ChatRoom>();

                // An empty list is filled in one batch with a single change notification.
                if (ChatRooms.Count == 0)
                {
                    ChatRooms.AddRangeWithNotification(newChats);
                    ChatRooms.FireNotificationChanged();
                }
                else
                {
                    // Merges in place: a room whose last message text or unread count changed is
                    // replaced by the new object at index i, a new room is inserted at i, and an
                    // unchanged room stays where it is. Old [B, A] and new [A, B', C] with only B
                    // changed: A stays, B is removed and B' inserted at 1 giving [A, B'], then C
                    // is inserted at 2.
                    for (int i = 0; i < newChats.Count; i++)
                    {
                        var oldChat = ChatRooms.FirstOrDefault(x => x.ChatRoomGuid == newChats[i].ChatRoomGuid);

                        if (oldChat != null)
                        {
                            if (oldChat.LastMessage.Message != newChats[i].LastMessage.Message || oldChat.UnreadMessagesCount != newChats[i].UnreadMessagesCount)
                            {
                                ChatRooms.Remove(oldChat);
                                ChatRooms.Insert(i, newChats[i]);
                            }
                        }
                        else
                        {
                            ChatRooms.Insert(i, newChats[i]);
                        }
                    }

                    // Rooms the service no longer returns are removed in one batch.
                    var toRemove = ChatRooms.Where(oldC => !newChats.Any(newC => newC.ChatRoomGuid == oldC.ChatRoomGuid)).ToList();
                    ChatRooms.RemoveRangeWithNotification(toRemove);
                }

                // The total is taken from the fresh result and broadcast with the count to any
                // subscriber.
                int unread = newChats.Sum(x => x.UnreadMessagesCount);

                if (unread > 0)
                {
                    Title = string.Format("{0}({1})", PageTitle, unread);
                }
                else
                {
                    Title = PageTitle;
                }

                MessagingCenter.Send<BaseViewModel, int>(this, "UnreadMessagesReceive", unread);
            }
            catch (Exception ex)
            {
                App.NLogLogger.Info("{0} => {1} => Exception thrown: {2}", nameof(ChatRoomsViewModel), nameof(GetChatRooms), ex.Message);
            }

            MethodExitingLog(nameof(ChatRoomsViewModel), nameof(GetChatRooms));
        }

        public override async void OnAppearing()
        {
            if (_onAppearingHit)
            {
                return;
            }

            _onAppearingHit = true;

            try
            {
                MethodEnteringLog(nameof(ChatRoomsViewModel), nameof(OnAppearing));

                base.OnAppearing();
                // Search edits take effect only once the page has appeared.
                suspendSearch = false;

                // Later appearances only requery without syncing; only the first after
                // initialization or an auth change runs Initialize.
                if (!_isInitial)
                {
                    await RefreshChatRoomsFromDb();
                    return;
                }

                await Initialize();
            }
            catch (Exception ex)
            {
                App.NLogLogger.Info("{0} => {1} => Exception: {2}", nameof(ChatRoomsViewModel), nameof(OnAppearing), ex.Message);
            }
            finally
            {
                _onAppearingHit = false;
            }
        }


        private async Task Initialize()
        {
            MethodEnteringLog(nameof(ChatRoomsViewModel), nameof(Initialize));

            // Cleared before any await so a second initialization is not started; requeries
            // arriving meanwhile return in GetChatRooms until the user guid below is set.
            _isInitial = false;

            _chatService = await ChatService.GetInstance();


            var credService = DependencyService.Get<ICredentialsService>(DependencyFetchTarget.GlobalInstance);
            _logedInUserGuid = credService.UserGuid;

            // Clears the text without queuing a debounced query; the load below uses no filter
            // anyway.
            SetSerchTermToEmpty();
            IsRefreshing = true;
            try
            {
                await LoadChatRooms();
            }
            finally
            {
                IsRefreshing = false;
            }

            MethodExitingLog(nameof(ChatRoomsViewModel), nameof(Initialize));
        }

        private async void OnNotificationReceive(NotificationMessageArgs args)
        {
            // Only notifications whose Action is "message", in any letter case, refresh the inbox.
            if (args?.Action == null || !"message".Equals(args?.Action, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            if (_notificationReceiveBusy)
            {
                _notificationReceiveAgain = true;
                return;
            }

            _notificationReceiveBusy = true;

            try
            {
                // Fetched again on each notification because a logout may have set the field to
                // null.
                _chatService = await ChatService.GetInstance();
                await _chatService.PullAll();
                // Broadcast once without a count; GetChatRooms then sends it again with the total.
                MessagingCenter.Send<BaseViewModel>(this, "UnreadMessagesReceive");
                await GetChatRooms(null);
            }
            catch (Exception ex)
            {
                App.NLogLogger.Info("{0} => {1} => Exception: {2}", nameof(ChatRoomsViewModel), nameof(OnNotificationReceive), ex.Message);
            }
            finally
            {
                _notificationReceiveBusy = false;
            }

            // A message that came in meanwhile may have been missed by the pull above.
            if (_notificationReceiveAgain)
            {
                _notificationReceiveAgain = false;
                // Reruns with the arguments of the notification that started this run; later
                // notifications only set the flag, and their arguments are not kept.
                OnNotificationReceive(args);
            }
        }

        /// <summary>
        /// Reset to first-run state so the next appearance initializes for the new user. On logout
        /// the list is cleared; on login the new user's id is read, then rooms are synced and
        /// reloaded.
        /// </summary>
        private async void OnAuthStateChangedMessageReceived(App obj)
        {
            MessageReceivedLog(nameof(ChatRoomsViewModel), "AuthStateChangedMessage", nameof(OnAuthStateChangedMessageReceived));

            _initialFilterChatRooms = true;
            _isInitial = true;
            SetSerchTermToEmpty();


            if (App.IsUserLoggedIn)
            {
                try
                {
                    if (_chatService == null)
                    {
                        _chatService = await ChatService.GetInstance();
                    }

                    var credService = DependencyService.Get<ICredentialsService>(DependencyFetchTarget.GlobalInstance);
                    _logedInUserGuid = credService.UserGuid;

                    await _chatService.SyncAsync(false);
                    await GetChatRooms(null);
                }
                catch (Exception ex)
                {
                    App.NLogLogger.Info("{0} => {1} => Exception: {2}", nameof(ChatRoomsViewModel), nameof(OnAuthStateChangedMessageReceived), ex.Message);
                }
            }
            else
            {
                // The chat service of the previous user is disposed on logout; the next login
                // gets the new one.
                _chatService = null;

                if (ChatRooms != null && ChatRooms.Count > 0)
                {
                    ChatRooms.Clear();
                }
            }

            MethodExitingLog(nameof(ChatRoomsViewModel), nameof(OnAuthStateChangedMessageReceived));
        }

        private async void OnReloadChatsReceive(BaseViewModel obj)
        {
            MessageReceivedLog(nameof(ChatRoomsViewModel), "ReloadChats", nameof(OnReloadChatsReceive));
            // Requeries without syncing, and only once the view model has been initialized.
            await RefreshChatRoomsFromDb();
        }

        private async void RefreshChats(MainTabbedPage obj)
        {
            MessageReceivedLog(nameof(ChatRoomsViewModel), "RefreshChats", nameof(RefreshChats));


            // Ignored while the iOS initial load or another refresh is running.
            if (InitialLoadingIOS || IsRefreshing)
            {
                return;
            }

            await ShowBussyIndicatorAsync(async () =>
            {
                // Clears the search silently, syncs and loads all rooms, then asks the list to
                // scroll to the top.
                SetSerchTermToEmpty();

                await LoadChatRooms(null);

                MessagingCenter.Send<ChatRoomsViewModel>(this, "ScrollToTop");
            });

            MethodExitingLog(nameof(ChatRoomsViewModel), nameof(RefreshChats));
        }

        private void SetSerchTermToEmpty()
        {
            // Leaves suspendSearch false even if it was true before, so after this call search
            // changes query even before the page first appears.
            suspendSearch = true;
            Search = string.Empty;
            suspendSearch = false;
        }
    }
}
