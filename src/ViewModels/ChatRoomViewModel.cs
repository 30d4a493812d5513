/*
 * Runs a one-to-one chat screen. On the first appearance it syncs the chat store, resolves the
 * room and the two users, and loads the newest page of messages. Older pages load when the top
 * message scrolls into view, and unread messages are merged in when notifications arrive or the
 * page comes back. Text, photo and location sends each add a local bubble at once, then send
 * through the shared SignalR service and save through the chat service. Guard flags keep the page
 * lifecycle from reloading or unsubscribing while the camera, gallery or location picker covers
 * the page.
 */
using MivoVan.Commands;
using MivoVan.Helpers.Messaging;
using MivoVan.Models;
using MivoVan.Models.Api;
using MivoVan.Models.Api.Profile;
using MivoVan.Models.Tables;
using MivoVan.Services;
using MivoVan.Views;
using Plugin.Media.Abstractions;
using Plugin.Settings;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Location = MivoVan.Models.Location;

namespace MivoVan.ViewModels
{
    /// <summary>
    /// OnAppearing must run before any send or load, because it is the only place that assigns
    /// _chatService; every room lookup and save goes through that field.
    /// </summary>
    public class ChatRoomViewModel : BaseViewModel
    {
        private string _title;
        private bool _isMenuVisible;
        /// <summary>
        /// Starts true so OnUserMessageRecived drops hub messages until InitializeChat has finished
        /// the first load and set it to false.
        /// </summary>
        private bool _isRefreshing = true;
        /// <summary>
        /// Starts true and is set to false only at the start of InitializeChat, so hub messages are
        /// also dropped before the first load begins.
        /// </summary>
        private bool _initialLoadingIOS = true;
        /// <summary>
        /// Reassigned from ChatService.GetInstance on every OnAppearing, including the early return
        /// taken while a picker is open. It is null before the first appearance.
        /// </summary>
        private ChatService _chatService;

        private readonly DeviceMediaService _mediaService;

        /// <summary>
        /// Page size, used for the first load, for each older page, and as the minimum list size
        /// that enables paging in ExecMessageAppearing.
        /// </summary>
        private int _messageTakeCount = 20;

        private string _newMessageText;

        /// <summary>
        /// The same singleton hub connection is used for sending. The constructor subscribes to its
        /// messages for receiving.
        /// </summary>
        private SignalRService _signalRService = SignalRService.Instance;

        public ChatRoomViewModel()
        {
            // The extended collection lets GetChatMessages insert a whole page silently and then
            // raise a single change notification.
            ChatMessages = new ObservableCollectionEx<ChatMessage>();

            var credentialsService = DependencyService.Get<ICredentialsService>();

            // Read once at construction. It is the sender id of every outgoing message and decides
            // which side of a room record is this user.
            _logedInUserGuid = credentialsService.UserGuid;
            _mediaService = new DeviceMediaService();

            // The hub posts off the main thread; the list is changed on the main thread only.
            MessagingCenter.Subscribe<SignalRService, MessageChat>(this, "UserMessageRecived", (sender, args) =>
            {
                Device.BeginInvokeOnMainThread(() => OnUserMessageRecived(args));
            });
        }

        public ObservableCollectionEx<ChatMessage> ChatMessages { get; private set; }

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        public bool IsMenuVisible
        {
            get => _isMenuVisible;
            set
            {
                _isMenuVisible = value;
                OnPropertyChanged("IsMenuVisible");
            }
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;

            set
            {
                _isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
        }

        /// <summary>
        /// Returns early when the value is unchanged, so bindings are notified only on a real
        /// change.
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
                OnPropertyChanged("InitialLoadingIOS");
            }
        }

        public string NewMessageText
        {
            get => _newMessageText;
            set
            {
                _newMessageText = value;
                OnPropertyChanged("NewMessageText");
            }
        }
        /// <summary>
        /// The caller may preset this. Otherwise the first lookup fills it from GetRoomId, and
        /// GetGroupId creates the room if none exists.
        /// </summary>
        public string GroupId { get => _groupId; set => _groupId = value; }
        /// <summary>
        /// Set by the caller, but GetReceiverUserFromDb overwrites it with the other user's id from
        /// the stored room record.
        /// </summary>
        public Guid ReceiverGuid { get; set; }

        /// <summary>
        /// Each read builds a new AsyncCommand. Re-entry is therefore blocked by the busy flags
        /// inside the Exec methods, not by the command.
        /// </summary>
        public ICommand MenuCaptureImageCommand
        {
            get
            {
                return new AsyncCommand(async (param) =>
                {
                    await ExecMenuCaptureImage();
                });
            }
        }

        public readonly Guid _logedInUserGuid;

        /// <summary>
        /// A busy flag stops a second capture from starting while one is open. The lifecycle guards
        /// are raised before the camera covers the page, so the OnDisappearing and OnAppearing it
        /// causes are skipped. The finally block lowers the guards again on success, cancel or
        /// exception.
        /// </summary>
        public async Task ExecMenuCaptureImage()
        {
            CommandInvokedLog("ChatRoomViewModel", "MenuCaptureImageCommand");

            if (_isExecMenuCaptureImageBusy)
            {
                return;
            }

            _isExecMenuCaptureImageBusy = true;

            try
            {
                _isOnAppearingDisabled = true;
                _isOnDissapearingDisabled = true;

                // The upload is awaited inside the using block, so the media file stays open until
                // SavePhotoMesage is done with it. A null result means nothing was taken.
                using (MediaFile photo = await _mediaService.CapturePhotoWithCamera(1920, 100))
                {
                    IsMenuVisible = false;
                    if (photo != null)
                    {
                        await SavePhotoMesage(photo);
                    }
                }
            }
            finally
            {
                _isExecMenuCaptureImageBusy = false;
                // The menu is hidden again here so it also closes when capture throws before the
                // earlier line runs.
                IsMenuVisible = false;

                _isOnAppearingDisabled = false;
                _isOnDissapearingDisabled = false;
            }
        }

        /// <summary>
        /// Filled by GetUsers, or lazily by CheckLogedInUser. It stays null when both the room
        /// record and the API lookup fail, and sends then stop with an error dialog.
        /// </summary>
        private SimpleUserModel _logedInUser;

        /// <summary>
        /// Filled by GetUsers from the room record or the API. CreateChatMessage and GetGroupId
        /// read its members, so they need it loaded.
        /// </summary>
        private SimpleUserModel _receiverUser;

        public ICommand MenuFromGaleryCommand
        {
            get
            {
                return new AsyncCommand(async (param) =>
                {
                    await ExecMenuFromGalery();
                });
            }
        }

        /// <summary>
        /// Set while ExecSend runs, so a double tap cannot send the same text twice. It is cleared
        /// on every exit path.
        /// </summary>
        private bool _isExecSendBusy;

        private bool _isExecMenuFromGaleryBusy;
        private bool _isExecMenuCaptureImageBusy;

        /// <summary>
        /// Works like ExecMenuCaptureImage, with the gallery picker in place of the camera and its
        /// own busy flag.
        /// </summary>
        public async Task ExecMenuFromGalery()
        {
            CommandInvokedLog("ChatRoomViewModel", "MenuFromGaleryCommand");

            if (_isExecMenuFromGaleryBusy)
            {
                return;
            }

            _isExecMenuFromGaleryBusy = true;

            try
            {
                _isOnAppearingDisabled = true;
                _isOnDissapearingDisabled = true;

                using (MediaFile photo = await _mediaService.PickPhotoFromGallery(1920, 100))
                {
                    IsMenuVisible = false;
                    if (photo != null)
                    {
                        await SavePhotoMesage(photo);
                    }
                }
            }
            finally
            {
                _isExecMenuFromGaleryBusy = false;
                IsMenuVisible = false;
                _isOnAppearingDisabled = false;
                _isOnDissapearingDisabled = false;
            }
        }

        public ICommand MenuShareLocationCommand
        {
            get
            {
                return new AsyncCommand(async (param) =>
                {
                    await ExecMenuShareLocation();
                });
            }
        }

        /// <summary>
        /// The lifecycle guards stay set while the picker covers the page. They are cleared when
        /// the page appears again, also when the user backs out without picking, and by the
        /// ReceiveLocation handler after sending.
        /// </summary>
        public async Task ExecMenuShareLocation()
        {
            CommandInvokedLog("ChatRoomViewModel", "MenuShareLocationCommand");

            _isOnAppearingDisabled = true;
            _isOnDissapearingDisabled = true;
            IsMenuVisible = false;

            // Only opens the picker and returns. The chosen location comes back later through the
            // ReceiveLocation message subscribed in OnAppearing.
            await NavigateAsync(false, new LocationPickPage("Select Location")
            {
                BackgroundColor = Color.Transparent
            });
        }

        /// <summary>
        /// Adds the location bubble first, then resolves or creates the room, sends over the hub
        /// and saves. Any failure is logged and not shown to the user, apart from the missing-user
        /// dialog.
        /// </summary>
        private async Task SendLocation(Location position)
        {
            try
            {
                bool userExists = await CheckLogedInUser();
                if (!userExists)
                {
                    await ShowErrorMessageDialog("Couldn't send chat message right now. Please try again.");
                    return;
                }

                ChatMessage message = new ChatMessage();
                message.DateTime = System.DateTime.Now;
                message.User = _logedInUser;
                // Invariant culture keeps a dot as the decimal separator whatever the device
                // locale, so a position of 52.5, 13.4 is always stored as "52.5 13.4" with a space
                // between the two numbers.
                message.Message = position.Latitude.ToString(CultureInfo.InvariantCulture) + " " + position.Longitude.ToString(CultureInfo.InvariantCulture);
                message.Type = ChatMessageType.Location;
                ChatMessages.Add(message);

                MessagingCenter.Send(this as BaseViewModel, "ScrollToBottom");

                // May create the room record when this is the first message between the two users.
                string groupId = await GetGroupId();

                var messageChat = new MessageChat();
                messageChat.GroupChatId = groupId;
                messageChat.Content = message.Message;
                messageChat.Type = (int)ChatMessageType.Location;
                messageChat.SenderGuid = _logedInUserGuid.ToString();
                messageChat.RecieverGuid = ReceiverGuid.ToString();
                messageChat.SentTime = DateTime.UtcNow;
                // A fresh GUID per message. This Id is what OnUserMessageRecived and
                // DoSilentLoadNewMessage compare to skip messages already in the list.
                messageChat.Id = Guid.NewGuid().ToString();

                try
                {
                    // A hub failure is only logged, so the message is still saved through the chat
                    // service below.
                    _signalRService.SendMessageToUser(messageChat);
                }
                catch (Exception e)
                {
                    App.NLogLogger.Warn($"{nameof(ChatRoomViewModel)} => {nameof(SendLocation)} => SignalR end exception: {e}");
                }

                _chatService.MessageSaveAsync(messageChat);

                NewMessageText = string.Empty;
            }
            catch (Exception ex)
            {
                App.NLogLogger.Warn($"{nameof(ChatRoomViewModel)} => {nameof(SendLocation)} exception: {ex}");
            }
        }

        public ICommand MenuCancelCommand
        {
            get
            {
                return new AsyncCommand(async (param) =>
                {
                    await ExecMenuCancel();
                });
            }
        }

        /// <summary>
        /// Only hides the media menu. Nothing else is reset.
        /// </summary>
        public async Task ExecMenuCancel()
        {
            CommandInvokedLog("ChatRoomViewModel", "MenuCancelCommand");

            IsMenuVisible = false;
        }

        public ICommand SendCommand
        {
            get
            {
                return new AsyncCommand(async (param) =>
                {
                    await ExecSend();
                });
            }
        }

        /// <summary>
        /// Rejects empty or whitespace-only text, such as "   ", and calls made while a send is
        /// running. It then adds the bubble, clears the entry, resolves the room, sends over the
        /// hub and saves, clearing the busy flag on each way out.
        /// </summary>
        public async Task ExecSend()
        {
            CommandInvokedLog("ChatRoomViewModel", "SendCommand");

            try
            {
                if (_isExecSendBusy || string.IsNullOrWhiteSpace(NewMessageText))
                {
                    return;
                }

                _isExecSendBusy = true;

                bool userExists = await CheckLogedInUser();
                if (!userExists)
                {
                    _isExecSendBusy = false;
                    await ShowErrorMessageDialog("Couldn't send chat message right now. Please try again.");
                    return;
                }



                ChatMessage message = new ChatMessage();
                message.DateTime = System.DateTime.Now;
                message.User = _logedInUser;
                message.Message = NewMessageText;
                message.Type = ChatMessageType.Text;
                ChatMessages.Add(message);

                MessagingCenter.Send(this as BaseViewModel, "ScrollToBottom");

                // The text is copied before the entry is cleared, so the saved content does not
                // depend on the bound property after the awaits below.
                var messageText = NewMessageText;
                NewMessageText = string.Empty;

                string groupId = await GetGroupId();

                var messageChat = new MessageChat();
                messageChat.Content = messageText;
                messageChat.Type = (int)ChatMessageType.Text;
                messageChat.SenderGuid = _logedInUserGuid.ToString();
                messageChat.RecieverGuid = ReceiverGuid.ToString();
                messageChat.GroupChatId = groupId;
                messageChat.ReadByReceiver = false;
                messageChat.SentTime = DateTime.UtcNow;
                messageChat.Id = Guid.NewGuid().ToString();

                try
                {
                    _signalRService.SendMessageToUser(messageChat);
                }
                catch (Exception e)
                {
                    App.NLogLogger.Warn($"{nameof(ChatRoomViewModel)} => {nameof(ExecSend)} => SignalR end exception: {e}");
                }

                _chatService.MessageSaveAsync(messageChat);

                _isExecSendBusy = false;
            }
            catch (Exception ex)
            {
                App.NLogLogger.Warn($"{nameof(ChatRoomViewModel)} => {nameof(ExecSend)} exception: {ex}");
                _isExecSendBusy = false;
            }
        }

        public ICommand ShowMediaMenuCommand
        {
            get
            {
                return new AsyncCommand(async (param) =>
                {
                    await ExecShowMediaMenu();
                });
            }
        }

        /// <summary>
        /// Toggles, so the same command both opens and closes the media menu.
        /// </summary>
        public async Task ExecShowMediaMenu()
        {
            CommandInvokedLog("ChatRoomViewModel", "ShowMediaMenuCommand");

            IsMenuVisible = !IsMenuVisible;
        }

        public ICommand MessageAppearingCommand
        {
            get
            {
                return new AsyncCommand(async (param) =>
                {
                    await ExecMessageAppearing(param);
                });
            }
        }

        /// <summary>
        /// Set for the length of OnAppearing. OnAppearing is async void, so a second appearance can
        /// start before the first has finished its awaits; this flag makes that second one return
        /// early.
        /// </summary>
        public bool IsOnAppearingBusy { get; private set; }

        /// <summary>
        /// Paging trigger: more history is fetched only when the appearing item is the oldest one
        /// in the list and the list holds at least one full page. For example, with 20 loaded and
        /// the top bubble shown, GetChatMessages(20, 20) skips 20 and takes 20 more. With 15
        /// loaded, nothing is requested.
        /// </summary>
        public async Task ExecMessageAppearing(object param)
        {
            CommandInvokedLog("ChatRoomViewModel", "MessageAppearingCommand");

            var chatMessage = param as ChatMessage;

            if (ChatMessages.Count >= _messageTakeCount && chatMessage == ChatMessages.FirstOrDefault())
            {
                await GetChatMessages(ChatMessages.Count, _messageTakeCount);
            }
        }

        /// <summary>
        /// Raised while the camera, gallery or location picker is open, so that the lifecycle calls
        /// those screens cause do not reload the chat or drop subscriptions.
        /// </summary>
        private bool _isOnAppearingDisabled;
        private bool _isOnDissapearingDisabled;

        /// <summary>
        /// True while the location and notification subscriptions made in OnAppearing are active.
        /// OnDisappearing clears it after unsubscribing.
        /// </summary>
        private bool _subscribedToMessages;
        /// <summary>
        /// Records that the newest message was visible when the page last disappeared, so the next
        /// appearance scrolls back to the bottom if it is off screen.
        /// </summary>
        private bool _onAppearingShowLast;

        private string _groupId;

        /// <summary>
        /// First appearance: load the chat. Later appearances: merge unread messages, then
        /// subscribe to location and notification messages unless the subscriptions are still
        /// active.
        /// </summary>
        public override async void OnAppearing()
        {
            MethodEnteringLog("ChatRoomViewModel", "OnAppearing");

            // Fetched before the guard check, so the service is also set when this call only
            // clears the picker guards.
            _chatService = await ChatService.GetInstance();

            // Skipped while the camera, gallery or location picker is open. Returning from those
            // screens raises the page lifecycle, and a reload or unsubscribe at that point would
            // disturb the chat. The page is on screen again, so what covered it has closed and
            // the guards are cleared.
            if (_isOnAppearingDisabled || IsOnAppearingBusy)
            {
                _isOnAppearingDisabled = false;
                _isOnDissapearingDisabled = false;
                return;
            }

            IsOnAppearingBusy = true;

            base.OnAppearing();

            if (ChatMessages == null || ChatMessages.Count == 0)
            {
                await InitializeChat();
            }
            else
            {
                // The bottom is checked both before and after the merge, because the merge can add
                // messages below the one that was last.
                if (_onAppearingShowLast)
                {
                    if (ChatMessages?.LastOrDefault()?.IsVisible == false)
                    {
                        MessagingCenter.Send<BaseViewModel>(this, "ScrollToBottom");
                    }
                }

                await DoSilentLoadNewMessage();

                if (_onAppearingShowLast)
                {
                    if (ChatMessages?.LastOrDefault()?.IsVisible == false)
                    {
                        MessagingCenter.Send<BaseViewModel>(this, "ScrollToBottom");
                    }
                }
            }

            // Subscriptions are still active when no full OnDisappearing ran since the last
            // subscribe, so subscribing again is skipped.
            if (_subscribedToMessages)
            {
                IsOnAppearingBusy = false;
                return;
            }

            // Unsubscribing first means this instance never holds two handlers for the same
            // message, even if state got out of step.
            MessagingCenter.Unsubscribe<FcmService, NotificationMessageArgs>(this, "NotificationMessage");
            MessagingCenter.Unsubscribe<LocationPickViewModel, Location>(this, "ReceiveLocation");
            MessagingCenter.Unsubscribe<SignalRService, NotificationMessageArgs>(this, "NotificationMessage");

            MessagingCenter.Subscribe<LocationPickViewModel, Location>(this, "ReceiveLocation", async (sender, location) =>
            {
                MessageReceivedLog("ChatRoomViewModel", "ReceiveLocation", "method in body");

                // The chosen location is also stored app-wide before it is sent as a chat message.
                App.LastLocation = location;
                await SendLocation(location);

                // The location picker flow also clears the lifecycle guards here, after the chosen
                // location is sent, because ExecMenuShareLocation returns as soon as the picker
                // opens.
                _isOnAppearingDisabled = false;
                _isOnDissapearingDisabled = false;
            });

            // FCM push and SignalR both publish "NotificationMessage". Both are routed to the same
            // handler on the main thread, where the list may be changed.
            MessagingCenter.Subscribe<FcmService, NotificationMessageArgs>(this, "NotificationMessage", (sender, args) =>
            {
                Device.BeginInvokeOnMainThread(() => OnNotificationReceive(args));
            });

            MessagingCenter.Subscribe<SignalRService, NotificationMessageArgs>(this, "NotificationMessage", (sender, args) =>
            {
                Device.BeginInvokeOnMainThread(() => OnNotificationReceive(args));
            });

            _subscribedToMessages = true;
            // The remembered bottom position is used once and then reset until the next
            // disappearance sets it again.
            _onAppearingShowLast = false;
            IsOnAppearingBusy = false;
        }

        /// <summary>
        /// Skipped while a picker covers the page. Otherwise it asks the chat list to reload, drops
        /// the page's subscriptions, and records whether the user was at the bottom.
        /// </summary>
        public override void OnDisappearing()
        {
            MethodEnteringLog("ChatRoomViewModel", "OnDisappearing");

            if (_isOnDissapearingDisabled)
            {
                return;
            }

            base.OnDisappearing();

            MessagingCenter.Send(this as BaseViewModel, "ReloadChats");

            MessagingCenter.Unsubscribe<FcmService, NotificationMessageArgs>(this, "NotificationMessage");
            MessagingCenter.Unsubscribe<LocationPickViewModel, Location>(this, "ReceiveLocation");
            MessagingCenter.Unsubscribe<SignalRService, NotificationMessageArgs>(this, "NotificationMessage");

            _subscribedToMessages = false;

            if (ChatMessages?.LastOrDefault()?.IsVisible == true)
            {
                _onAppearingShowLast = true;
            }
        }

        /// <summary>
        /// Called on the main thread for each hub message. It keeps only messages for this room
        /// that are not already listed by Id. The hub subscription is not removed in
        /// OnDisappearing, so this also runs while the page is hidden.
        /// </summary>
        private void OnUserMessageRecived(MessageChat message)
        {
            if (InitialLoadingIOS || IsRefreshing)
            {
                return;
            }

            if (message.GroupChatId == GroupId && ChatMessages != null && !ChatMessages.Any(x => x.Id == message.Id))
            {
                var chatMessage = CreateChatMessage(message);

                // Whether to scroll is decided before the add. If the newest bubble was already
                // off screen, the user has scrolled up and is not moved.
                bool scrollToBottom = true;
                if (ChatMessages?.LastOrDefault()?.IsVisible == false)
                {
                    scrollToBottom = false;
                }

                ChatMessages.Add(chatMessage);

                if (scrollToBottom)
                {
                    MessagingCenter.Send(this as BaseViewModel, "ForceScrollToBottom");
                }
            }
        }

        /// <summary>
        /// Shows a placeholder image bubble whose text is "loading", uploads the photo to the room,
        /// then puts the returned URL in the bubble. If the upload fails the bubble is removed and
        /// an error is shown. Only after a successful upload is the message sent and saved.
        /// </summary>
        private async Task SavePhotoMesage(MediaFile photo)
        {
            try
            {
                bool userExists = await CheckLogedInUser();
                if (!userExists)
                {
                    await ShowErrorMessageDialog("Couldn't send chat message right now. Please try again.");
                    return;
                }



                ChatMessage message = new ChatMessage();
                message.DateTime = System.DateTime.Now;
                message.User = _logedInUser;
                message.Message = "loading";
                message.Type = ChatMessageType.Image;
                message.ReceiverGuid = ReceiverGuid;
                ChatMessages.Add(message);

                MessagingCenter.Send(this as BaseViewModel, "ScrollToBottom");

                string groupId = await GetGroupId();
                // A separate instance reference is fetched for the upload, while the save below
                // still uses _chatService from OnAppearing.
                var chatServise = await ChatService.GetInstance();
                var response = await chatServise.UploadImage(photo, groupId);

                if (!response.IsSuccess)
                {
                    await ShowErrorMessageDialog("Error uploading image");
                    ChatMessages.Remove(message);
                    return;
                }

                // The local bubble keeps the same object and only its text changes, from the
                // placeholder to the image URL.
                message.Message = response.ImageUrl;

                var chatMessage = new MessageChat();
                chatMessage.GroupChatId = groupId;
                chatMessage.Content = response.ImageUrl;
                chatMessage.Type = (int)ChatMessageType.Image;
                chatMessage.SenderGuid = _logedInUserGuid.ToString();
                chatMessage.RecieverGuid = ReceiverGuid.ToString();
                chatMessage.SentTime = DateTime.UtcNow;
                chatMessage.Id = Guid.NewGuid().ToString();

                try
                {
                    _signalRService.SendMessageToUser(chatMessage);
                }
                catch (Exception e)
                {
                    App.NLogLogger.Warn($"{nameof(ChatRoomViewModel)} => {nameof(ExecSend)} => SignalR end exception: {e}");
                }

                _chatService.MessageSaveAsync(chatMessage);

                NewMessageText = string.Empty;
            }
            catch (Exception ex)
            {
                App.NLogLogger.Warn($"{nameof(ChatRoomViewModel)} => {nameof(SavePhotoMesage)} exception: {ex}");
            }
        }

        /// <summary>
        /// InitialLoadingIOS is dropped at the start, but IsRefreshing stays true until the load
        /// ends. Hub messages are therefore still ignored during the load.
        /// </summary>
        private async Task InitializeChat()
        {
            IsRefreshing = true;
            InitialLoadingIOS = false;

            await InitializeChatMessages();

            IsRefreshing = false;
        }

        /// <summary>
        /// The store is synced before anything is read. If no room exists yet, only the users are
        /// loaded and the list stays empty; the room is created on the first send by GetGroupId.
        /// </summary>
        private async Task InitializeChatMessages()
        {
            try
            {
                await _chatService.PullAll();

                // The list is cleared here, after the pull, so a reload does not add a second copy
                // of what is already shown.
                if (ChatMessages != null && ChatMessages.Count > 0)
                {
                    ChatMessages.Clear();
                }

                await GetUsers();

                if (string.IsNullOrEmpty(GroupId))
                {
                    GroupId = await _chatService.GetRoomId(_logedInUserGuid, ReceiverGuid);
                }

                if (string.IsNullOrEmpty(GroupId))
                {
                    return;
                }

                await GetChatMessages(0, _messageTakeCount);
            }
            catch (Exception ex)
            {
                App.NLogLogger.Warn($"{nameof(ChatRoomViewModel)} -> {nameof(InitializeChatMessages)} -> exception - {ex}");
            }
        }

        /// <summary>
        /// Each user comes from the stored room record first, falling back to the API when the
        /// record yields none. The page title then asks the API again for the receiver's online
        /// state.
        /// </summary>
        private async Task GetUsers()
        {
            _logedInUser = await GetLogedInUserFromDb();

            _receiverUser = await GetReceiverUserFromDb();

            if (_logedInUser == null)
            {
                await GetLogedInUserFromApi();
            }

            if (_receiverUser == null)
            {
                await GetReceiverUserFromApi();
            }

            if (_receiverUser != null)
            {
                UserService userService = new UserService();

                SimpleUserResponse user = await userService.GetUser(_receiverUser.UserId);

                ChatPageTitleArgs args = new ChatPageTitleArgs();
                args.Title = _receiverUser.UserName;
                // The && evaluates user.User only when the lookup succeeded. A failed lookup shows
                // "Offline".
                if (user.IsSuccess && user.User.Online)
                {
                    args.Subtitle = "Online";
                }
                else
                {
                    args.Subtitle = "Offline";
                }

                MessagingCenter.Send<BaseViewModel, ChatPageTitleArgs>(this, "ChatPageUpdateTitle", args);
            }
        }

        /// <summary>
        /// Gives the send paths one more API attempt when the user is still missing. It returns
        /// false when that attempt also fails.
        /// </summary>
        private async Task<bool> CheckLogedInUser()
        {
            if (_logedInUser == null)
            {
                await GetLogedInUserFromApi();
            }

            return _logedInUser != null;
        }

        /// <summary>
        /// Takes whichever side of the room record is not the logged-in user, and writes that id
        /// back to ReceiverGuid. For example, with side 1 A and side 2 B and B logged in, the
        /// receiver is A and ReceiverGuid becomes A.
        /// </summary>
        private async Task<SimpleUserModel> GetReceiverUserFromDb()
        {
            if (string.IsNullOrEmpty(GroupId))
            {
                GroupId = await _chatService.GetRoomId(_logedInUserGuid, ReceiverGuid);
                if (string.IsNullOrEmpty(GroupId))
                {
                    return null;
                }
            }

            SimpleUserModel receiver = null;

            var chatRoom = await _chatService.GetRoom(GroupId);

            if (chatRoom != null)
            {
                receiver = new SimpleUserModel();
                if (chatRoom.ApplicationUserId1 != _logedInUserGuid)
                {
                    receiver.UserId = chatRoom.ApplicationUserId1;
                    ReceiverGuid = chatRoom.ApplicationUserId1;
                    receiver.ImageUrl = chatRoom.ApplicationUserImageUrl1;
                    receiver.UserName = chatRoom.ApplicationUsername1;
                }
                else
                {
                    receiver.UserId = chatRoom.ApplicationUserId2;
                    ReceiverGuid = chatRoom.ApplicationUserId2;
                    receiver.ImageUrl = chatRoom.ApplicationUserImageUrl2;
                    receiver.UserName = chatRoom.ApplicationUsername2;
                }
            }

            return receiver;
        }

        /// <summary>
        /// Mirror of GetReceiverUserFromDb: side 1 when its id equals the logged-in guid, otherwise
        /// side 2.
        /// </summary>
        private async Task<SimpleUserModel> GetLogedInUserFromDb()
        {
            if (string.IsNullOrEmpty(GroupId))
            {
                GroupId = await _chatService.GetRoomId(_logedInUserGuid, ReceiverGuid);
                if (string.IsNullOrEmpty(GroupId))
                {
                    return null;
                }
            }

            SimpleUserModel user = null;

            var chatRoom = await _chatService.GetRoom(GroupId);

            if (chatRoom != null)
            {
                user = new SimpleUserModel();
                if (chatRoom.ApplicationUserId1 == _logedInUserGuid)
                {
                    user.UserId = chatRoom.ApplicationUserId1;
                    user.ImageUrl = chatRoom.ApplicationUserImageUrl1;
                    user.UserName = chatRoom.ApplicationUsername1;
                }
                else
                {
                    user.UserId = chatRoom.ApplicationUserId2;
                    user.ImageUrl = chatRoom.ApplicationUserImageUrl2;
                    user.UserName = chatRoom.ApplicationUsername2;
                }
            }

            return user;
        }

        /// <summary>
        /// When no room exists, one is saved with the two users ordered by Guid.CompareTo, the
        /// smaller guid as user 1. For example, if the logged-in guid compares below the
        /// receiver's, the logged-in user is side 1. The id is then read back from the store. Both
        /// user models must be loaded when the room is created.
        /// </summary>
        private async Task<string> GetGroupId()
        {
            if (string.IsNullOrEmpty(GroupId))
            {
                var roomId = await _chatService.GetRoomId(_logedInUserGuid, ReceiverGuid);

                // Only null triggers room creation here. An empty string from GetRoomId is
                // returned as it is.
                if (roomId == null)
                {
                    var groupChatData = new GroupChat();

                    bool loggedInUserIdIsFirst = (_logedInUserGuid.CompareTo(ReceiverGuid) < 0);

                    groupChatData.ApplicationUserId1 = loggedInUserIdIsFirst ? _logedInUserGuid : ReceiverGuid;
                    groupChatData.ApplicationUsername1 = loggedInUserIdIsFirst ? _logedInUser.UserName : _receiverUser.UserName;
                    groupChatData.ApplicationUserImageUrl1 = loggedInUserIdIsFirst ? _logedInUser.ImageUrl : _receiverUser.ImageUrl;
                    groupChatData.ApplicationUserId2 = loggedInUserIdIsFirst ? ReceiverGuid : _logedInUserGuid;
                    groupChatData.ApplicationUsername2 = loggedInUserIdIsFirst ? _receiverUser.UserName : _logedInUser.UserName;
                    groupChatData.ApplicationUserImageUrl2 = loggedInUserIdIsFirst ? _receiverUser.ImageUrl : _logedInUser.ImageUrl;
                    await _chatService.RoomSaveAsync(groupChatData);

                    roomId = await _chatService.GetRoomId(_logedInUserGuid, ReceiverGuid);
                }

                GroupId = roomId;
            }

            return GroupId;
        }

        /// <summary>
        /// On failure the field keeps its earlier value, which stays null when the database lookup
        /// also missed.
        /// </summary>
        private async Task GetLogedInUserFromApi()
        {
            UserService userService = new UserService();

            SimpleUserResponse user = await userService.GetUser(_logedInUserGuid);

            if (user.IsSuccess)
            {
                // user data
                _logedInUser = user.User;
            }
        }

        private async Task GetReceiverUserFromApi()
        {
            UserService userService = new UserService();

            SimpleUserResponse user = await userService.GetUser(ReceiverGuid);

            if (user.IsSuccess)
            {
                // user data
                _receiverUser = user.User;
            }
        }

        /// <summary>
        /// index is how many messages to skip and take is the page size. The top bubble is
        /// remembered before inserting, so after an older page is added the view can return to it
        /// instead of jumping.
        /// </summary>
        private async Task GetChatMessages(int index, int take)
        {
            MethodEnteringLog("ChatRoomViewModel", "GetChatMessages");

            var lastMsg = ChatMessages.FirstOrDefault();

            var messages = await _chatService.GetRoomMessages(GroupId, _logedInUserGuid.ToString(), index, take);
            // Loading a page also marks the whole room as read for this user.
            await _chatService.MarkRoomAsRead(GroupId, _logedInUserGuid.ToString());

            int countBefor = ChatMessages.Count;

            foreach (var chatMessage in messages)
            {
                ChatMessage message = CreateChatMessage(chatMessage);

                // Items are inserted silently and announced once below, so the list view redraws
                // once per page instead of once per message.
                ChatMessages.InsertWithoutNotification(message);
            }

            ChatMessages.FireNotificationChanged();

            if (lastMsg != null)
            {
                if (ChatMessages.Count != countBefor)
                {
                    // scroll to prev last message
                    MessagingCenter.Send(this as BaseViewModel, "ScrollToItem", lastMsg);
                }
            }

            MethodExitingLog("ChatRoomViewModel", "GetChatMessages");
        }

        private bool _notificationReceiveBusy = false;
        private bool _notificationReceiveAgain = false;

        /// <summary>
        /// Only one notification is processed at a time. A notification that arrives while one is
        /// busy may bring a message the running pull misses, so the merge then runs once more.
        /// </summary>
        private async void OnNotificationReceive(NotificationMessageArgs args)
        {
            // lastMsg is captured before the merge. If it was visible, the user was at the bottom,
            // so the view is forced down to show the new arrivals.
            MessageReceivedLog("ChatRoomViewModel", "NotificationMessage", "OnNotificationReceive");

            if (_notificationReceiveBusy)
            {
                _notificationReceiveAgain = true;
                return;
            }

            _notificationReceiveBusy = true;

            try
            {
                var lastMsg = ChatMessages?.LastOrDefault();

                await DoSilentLoadNewMessage();

                if (lastMsg != null)
                {
                    if (lastMsg.IsVisible)
                    {
                        MessagingCenter.Send<BaseViewModel>(this, "ForceScrollToBottom");
                    }
                }
            }
            finally
            {
                _notificationReceiveBusy = false;
            }

            // Any number of notifications that arrive during a run collapse into one extra run,
            // using the latest call's arguments.
            if (_notificationReceiveAgain)
            {
                _notificationReceiveAgain = false;
                OnNotificationReceive(args);
            }
        }

        /// <summary>
        /// Syncs the store, then inserts each unread message not already listed by Id. Each one
        /// goes before the first listed message with a later time, otherwise at the end. Errors are
        /// logged with their message text only.
        /// </summary>
        private async Task DoSilentLoadNewMessage()
        {
            MethodEnteringLog("ChatRoomViewModel", "DoSilentLoadNewMessage");

            try
            {
                await _chatService.PullAll();

                var chatMessages = (await _chatService.GetRoomMessagesUnreadByMe(GroupId, _logedInUserGuid.ToString())).ToList();

                if (chatMessages == null || chatMessages.Count == 0)
                {
                    return;
                }

                foreach (var chatMessage in chatMessages)
                {
                    if (!ChatMessages.Any(x => x.Id == chatMessage.Id))
                    {
                        ChatMessage message = CreateChatMessage(chatMessage);

                        if (ChatMessages.Count == 0)
                        {
                            ChatMessages.Add(message);
                        }
                        else
                        {
                            bool inserted = false;
                            // Keeps the list in time order. For example, with 10:00, 10:05 and
                            // 10:10 listed, a 10:07 message goes in at index 2. A message with the
                            // same time as a listed one is placed after it.
                            for (int i = 0; i < ChatMessages.Count; i++)
                            {
                                if (message.DateTime < ChatMessages[i].DateTime)
                                {
                                    ChatMessages.Insert(i, message);
                                    inserted = true;
                                    break;
                                }
                            }

                            if (!inserted)
                            {
                                ChatMessages.Add(message);
                            }
                        }
                    }
                }

                // fire and forget
                Task.Run(async () =>
                {
                    await _chatService.MarkRoomAsRead(GroupId, _logedInUserGuid.ToString());

                    await _chatService.PushAll();
                });
            }
            catch (Exception ex)
            {
                App.NLogLogger.Info("EXCEPTION!! => ChatRoomViewModel => DoSilentLoadNewMessage => Exception: " + ex.Message);
            }

            MethodExitingLog("ChatRoomViewModel", "DoSilentLoadNewMessage");
        }

        /// <summary>
        /// Turns a stored message into a display bubble. The sender is matched by comparing guid
        /// strings, so the receiver user must be loaded for this user's own messages. Times are
        /// stored in UTC and shown in local time.
        /// </summary>
        private ChatMessage CreateChatMessage(MessageChat chatMessage)
        {
            MethodEnteringLog("ChatRoomViewModel", "CreateChatMessage");

            ChatMessage message = new ChatMessage();
            message.DateTime = chatMessage.SentTime.ToLocalTime();
            if (chatMessage.SenderGuid == _logedInUserGuid.ToString())
            {
                message.User = _logedInUser;
                message.ReceiverGuid = _receiverUser.UserId;
            }
            else
            {
                message.User = _receiverUser;
                message.ReceiverGuid = _logedInUserGuid;
            }
            message.Id = chatMessage.Id;
            message.Message = chatMessage.Content;
            message.Type = (ChatMessageType)chatMessage.Type;
            // A message counts as a shout whenever a shout guid is present, whatever its value.
            message.IsShout = chatMessage.ShoutGuid != null;

            MethodExitingLog("ChatRoomViewModel", "CreateChatMessage");

            return message;
        }
    }
}
