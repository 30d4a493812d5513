/*
 * Gives the chat screens one shared entry point to rooms and messages kept in an offline sync
 * store, through a room manager and a message manager that share one mobile service client.
 * GetInstance builds the client and the singleton under their own lock, then attaches any missing
 * managers. DisposeInstance cancels the shared token, clears the client's data and drops the
 * instance. Most public methods take the static `_semaphoreSlim` around their manager calls, so
 * reads, saves, pushes and pulls run one at a time. UploadImage, ShoutOut and GetChatRoomAsync
 * skip that lock and go straight to a proxy or the room manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MivoVan.Models.Api;
using MivoVan.Models.Api.Chat;
using MivoVan.Models.Api.Profile;
using MivoVan.Models.Tables;
using MivoVan.Models;
using Plugin.Media.Abstractions;
using Plugin.Connectivity;

namespace MivoVan.Services
{
    public class ChatService
    {
        #region Private Properties

        /// <summary>
        /// Set by GetInstance, never in a constructor, so every method that uses it depends on
        /// GetInstance having run first.
        /// </summary>
        private RoomManager _roomManager;

        private MessageManager _messageManager;

        /// <summary>
        /// The singleton; DisposeInstance sets it back to null so the next GetInstance builds a
        /// fresh one.
        /// </summary>
        private static ChatService _instance;

        /// <summary>
        /// Static and shared by both managers; GetInstance treats a null client like a null
        /// instance and rebuilds both.
        /// </summary>
        private static MivoVanMobileServiceClient _mobileSeviceClient;

        /// <summary>
        /// True only while PushAll holds the semaphore for its own push; a second PushAll that
        /// finds it set waits for that push to finish instead of starting another.
        /// </summary>
        private bool _pushAllActive;

        /// <summary>
        /// Same role as `_pushAllActive`, but for PullAll.
        /// </summary>
        private bool _pullAllActive;

        #endregion Private Properties

        #region Static Properties

        /// <summary>
        /// One-slot lock that serialises manager work across the whole app, since it is static;
        /// DisposeInstance takes it too, so teardown waits for a running operation.
        /// </summary>
        static readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Separate from `_semaphoreSlim` so that creating the instance never has to wait behind a
        /// long sync.
        /// </summary>
        static readonly SemaphoreSlim _getInstanceSemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Every sync, push and pull gets its token from this source; DisposeInstance cancels it
        /// and then puts a new one in its place.
        /// </summary>
        static CancellationTokenSource _chatCancelSource = new CancellationTokenSource();

        #endregion Static Properties

        #region Creation

        private ChatService()
        {
        }

        /// <summary>
        /// Double-checked creation: a cheap null test, then the lock, then the same test again. Any
        /// exception is logged and the method returns null, so callers must handle a null result.
        /// </summary>
        public static async Task<ChatService> GetInstance()
        {
            try
            {
                App.NLogLogger.Info("Entering: ChatService => GetInstance");

                if (_instance == null || _mobileSeviceClient == null)
                {
                    await _getInstanceSemaphore.WaitAsync();
                    try
                    {
                        // Checked a second time because another caller may have built the instance
                        // while this one waited on the lock.
                        if (_instance == null || _mobileSeviceClient == null)
                        {
                            // The client takes the base URL and App.AccessToken as they are at
                            // this moment; a later token change only reaches it after
                            // DisposeInstance and a new GetInstance.
                            _mobileSeviceClient = await MivoVanMobileServiceClient.CreateAsync(AppConfig.ApiBaseUrl,
                                                                                               App.AccessToken).ConfigureAwait(false);
                            // Replaces the instance even when only the client was missing, so the
                            // new instance starts with null managers and gets them below, bound to
                            // the new client.
                            _instance = new ChatService();
                        }
                    }
                    finally
                    {
                        _getInstanceSemaphore.Release();
                    }
                }

                App.NLogLogger.Info("Entering: ChatService => GetInstance - setting managers");

                // Runs outside the creation lock, on every call, so an instance whose managers are
                // missing gets them here.
                if (_instance._roomManager == null)
                {
                    _instance._roomManager = new RoomManager(_mobileSeviceClient);
                }

                if (_instance._messageManager == null)
                {
                    _instance._messageManager = new MessageManager(_mobileSeviceClient);
                }

                App.NLogLogger.Info("Exiting: ChatService => GetInstance");

                return _instance;
            }
            catch (Exception ex)
            {
                App.NLogLogger.Error($"{nameof(ChatService)} -> {nameof(GetInstance)} -> e: {ex}");
            }

            return null;
        }

        /// <summary>
        /// Cancels first so that work holding `_semaphoreSlim` can stop early. It then waits for
        /// the lock, so the client isn't cleared during a running operation.
        /// </summary>
        public static async Task DisposeInstance()
        {
            App.NLogLogger.Debug("Entering: ChatService => DisposeInstance");

            if (_chatCancelSource != null)
            {
                _chatCancelSource.Cancel();
            }

            await _semaphoreSlim.WaitAsync();
            try
            {
                if (_mobileSeviceClient != null)
                {
                    // Clears the bearer token and purges the client's data before the reference is
                    // dropped.
                    _mobileSeviceClient.BearerAuthToken = string.Empty;
                    _mobileSeviceClient.PurgeData();
                    _mobileSeviceClient = null;
                }

                _instance = null;
                // A fresh source, so operations on the next instance don't start with a token that
                // is already cancelled.
                _chatCancelSource = new CancellationTokenSource();
            }
            finally
            {
                _semaphoreSlim.Release();
            }

            App.NLogLogger.Debug("Exiting: ChatService => DisposeInstance");
        }

        #endregion Creation

        /// <summary>
        /// Resolved through DependencyService on every access; nothing is cached.
        /// </summary>
        private ICredentialsService CredentialsService
        {
            get
            {
                return Xamarin.Forms.DependencyService.Get<ICredentialsService>();
            }
        }

        private MivoVanApiProxyChat _proxy
        {
            get
            {
                return Xamarin.Forms.DependencyService.Get<MivoVanApiProxyChat>();
            }
        }

        /// <summary>
        /// With returnIfBusy, returns at once if another operation holds the lock. The check and
        /// the wait are separate steps, so the caller may still end up waiting. Rooms sync before
        /// messages. Any exception is logged as a warning and not rethrown.
        /// </summary>
        public async Task SyncAsync(bool returnIfBusy = false)
        {
            if (returnIfBusy && _semaphoreSlim.CurrentCount == 0)
            {
                return;
            }

            await _semaphoreSlim.WaitAsync();
            try
            {
                await _roomManager.SyncAsync(_chatCancelSource.Token);
                await _messageManager.SyncAsync(_chatCancelSource.Token);
            }
            catch (Exception ex)
            {
                App.NLogLogger.Warn($"{nameof(ChatService)} -> {nameof(SyncAsync)} -> e: {ex}");
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        /// <summary>
        /// Takes no lock and uses the token from the credentials store, not App.AccessToken.
        /// </summary>
        public async Task<ChatImageResponse> UploadImage(MediaFile mediaFile, string groupId)
        {
            return await _proxy.ChatUploadPhotoAsync(CredentialsService.AccessToken, mediaFile, groupId);
        }

        public async Task<BaseResponse> ShoutOut(MediaFile photo, Models.ShoutModel model)
        {
            return await _proxy.ShoutOutAsync(CredentialsService.AccessToken, photo, model);
        }

        /// <summary>
        /// Builds the room list for the logged-in user and holds the lock the whole time. Rooms
        /// without a last message are left out. For example, if user B is logged in and the room's
        /// first user is A, the room shows A's name and image; if the first user is B, it shows the
        /// second user's. The result is sorted by last message time, newest first.
        /// </summary>
        public async Task<IEnumerable<ChatRoom>> GetRooms(Guid logedInUserGuid, string filter)
        {
            await _semaphoreSlim.WaitAsync();
            try
            {
                List<ChatRoom> chatRooms = new List<ChatRoom>();

                IEnumerable<GroupChat> rooms = await _roomManager.GetMyRoomAsync(logedInUserGuid, filter);
                foreach (var item in rooms)
                {
                    MessageChat lastChatMessage = await _messageManager.GetLastMessageByRoomAsync(item.Id, logedInUserGuid.ToString());

                    if (lastChatMessage != null)
                    {
                        var chatRoom = new ChatRoom
                        {
                            ChatRoomGuid = item.Id,
                            ChatRoomImage = item.ApplicationUserId1 != logedInUserGuid
                                            ? item.ApplicationUserImageUrl1
                                            : item.ApplicationUserImageUrl2,
                            ChatRoomName = item.ApplicationUserId1 != logedInUserGuid
                                            ? item.ApplicationUsername1
                                            : item.ApplicationUsername2,
                            UnreadMessagesCount = await _messageManager.GetUnreadCountByRoomAsync(item.Id, logedInUserGuid.ToString()),
                            LastMessage = new ChatMessage()
                            {
                            },
                        };

                        // Rooms whose other user has no image get the "loading.png" placeholder.
                        if (string.IsNullOrEmpty(chatRoom.ChatRoomImage))
                        {
                            chatRoom.ChatRoomImage = "loading.png";
                        }

                        if (lastChatMessage != null)
                        {
                            // Stored as local time, so the sort at the end compares local times.
                            chatRoom.LastMessage.DateTime = lastChatMessage.SentTime.ToLocalTime();

                            // Text messages show their content. Location messages show "Location",
                            // and every other type shows "Image".
                            if (lastChatMessage.Type == (int)ChatMessageType.Text)
                            {
                                chatRoom.LastMessage.Message = lastChatMessage.Content;
                            }
                            else if (lastChatMessage.Type == (int)ChatMessageType.Location)
                            {
                                chatRoom.LastMessage.Message = "Location";
                            }
                            else
                            {
                                chatRoom.LastMessage.Message = "Image";
                            }

                            chatRoom.LastMessage.Type = (ChatMessageType)lastChatMessage.Type;
                        }

                        chatRoom.ApplicationUserId1 = item.ApplicationUserId1;
                        chatRoom.ApplicationUserId2 = item.ApplicationUserId2;

                        chatRooms.Add(chatRoom);
                    }
                }

                return chatRooms.OrderByDescending(x => x.LastMessage.DateTime).ToList();
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        /// <summary>
        /// Takes no lock. Picks the name with the same other-user rule as GetRooms, but sets no
        /// image, unread count or last message.
        /// </summary>
        public async Task<ChatRoom> GetChatRoomAsync(Guid logedInUserGuid, string groupId)
        {
            var room = await _roomManager.GetChatRoom(logedInUserGuid, groupId);

            return new ChatRoom
            {
                ApplicationUserId1 = room.ApplicationUserId1,
                ApplicationUserId2 = room.ApplicationUserId2,
                ChatRoomGuid = room.Id,
                ChatRoomName = room.ApplicationUserId1 != logedInUserGuid
                                ? room.ApplicationUsername1
                                : room.ApplicationUsername2,
            };
        }

        /// <summary>
        /// Inserts the message into the local table, then pushes all pending operations while still
        /// holding the lock.
        /// </summary>
        public async Task MessageSaveAsync(MessageChat newMessage)
        {
            await _semaphoreSlim.WaitAsync();
            try
            {
                await _messageManager.InsertAsync(newMessage);

                await _messageManager.PushAllAsync(_chatCancelSource.Token);
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        /// <summary>
        /// Saves the room, then syncs rooms, all under one hold of the lock.
        /// </summary>
        public async Task RoomSaveAsync(GroupChat newGroupChat)
        {
            await _semaphoreSlim.WaitAsync();
            try
            {
                await _roomManager.SaveAsync(newGroupChat);
                await _roomManager.SyncAsync(_chatCancelSource.Token);
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        /// <summary>
        /// If the lock is taken by a running PushAll, this caller just waits for the lock and
        /// releases it at once, so it returns after that push ends without pushing again. If the
        /// lock is held by some other operation, or by nothing, it takes the normal path and
        /// pushes.
        /// </summary>
        public async Task PushAll()
        {
            if (_semaphoreSlim.CurrentCount == 0 && _pushAllActive)
            {
                try
                {
                    await _semaphoreSlim.WaitAsync();
                }
                finally
                {
                    _semaphoreSlim.Release();
                }
            }
            else
            {
                await _semaphoreSlim.WaitAsync();
                _pushAllActive = true;
                try
                {
                    await _messageManager.PushAllAsync(_chatCancelSource.Token);
                }
                finally
                {
                    _pushAllActive = false;
                    _semaphoreSlim.Release();
                }
            }
        }

        /// <summary>
        /// Works the same way as PushAll, but pulls messages first and then rooms.
        /// </summary>
        public async Task PullAll()
        {
            if (_semaphoreSlim.CurrentCount == 0 && _pullAllActive)
            {
                try
                {
                    await _semaphoreSlim.WaitAsync();
                }
                finally
                {
                    _semaphoreSlim.Release();
                }
            }
            else
            {
                await _semaphoreSlim.WaitAsync();
                _pullAllActive = true;
                try
                {
                    await _messageManager.PullLatestAsync(_chatCancelSource.Token);
                    await _roomManager.PullLatestAsync(_chatCancelSource.Token);
                }
                finally
                {
                    _pullAllActive = false;
                    _semaphoreSlim.Release();
                }
            }
        }

        /// <summary>
        /// Hands the two user ids to the room manager to look up the room between them.
        /// </summary>
        public async Task<string> GetRoomId(Guid logedInUserGuid, Guid receiverGuid)
        {
            await _semaphoreSlim.WaitAsync();
            try
            {
                return await _roomManager.GetRoomId(logedInUserGuid, receiverGuid);
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        public async Task<GroupChat> GetRoom(string groupId)
        {
            await _semaphoreSlim.WaitAsync();
            try
            {
                return await _roomManager.GetItemByIdAsync(groupId);
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        /// <summary>
        /// Passes the paging values through unchanged, with a null type filter.
        /// </summary>
        public async Task<IEnumerable<MessageChat>> GetRoomMessages(string groupId,
                                        string logedInUserGuid,
                                        int? startIndex = null,
                                        int? take = null)
        {
            await _semaphoreSlim.WaitAsync();
            try
            {
                return await _messageManager.GetItemsByRoomAsync(groupId, logedInUserGuid, startIndex, take, null);
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        /// <summary>
        /// The counterpart of GetRoomMessages: filters by message type and passes no paging values.
        /// </summary>
        public async Task<IEnumerable<MessageChat>> GetRoomMessagesByType(string groupId,
                                        string logedInUserGuid,
                                        ChatMessageType type)
        {
            await _semaphoreSlim.WaitAsync();
            try
            {
                return await _messageManager.GetItemsByRoomAsync(groupId, logedInUserGuid, null, null, (int?)type);
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        public async Task<int> GetRoomMessagesUnreadByMeCount(string logedInUser)
        {
            await _semaphoreSlim.WaitAsync();
            try
            {
                return await _messageManager.GetRoomMessagesUnreadByMeCount(logedInUser);
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        public async Task<IEnumerable<MessageChat>> GetRoomMessagesUnreadByMe(string groupId, string logedInUser)
        {
            await _semaphoreSlim.WaitAsync();
            try
            {
                return await _messageManager.GetRoomMessagesUnreadByMe(groupId, logedInUser);
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        public async Task MarkRoomAsRead(string groupId, string logedInUserGuid)
        {
            await _semaphoreSlim.WaitAsync();
            try
            {
                await _messageManager.MarkReadAsync(groupId, logedInUserGuid);
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        /// <summary>
        /// The parameters come in as (user, room), but the manager is called with (room, user).
        /// After the delete, only messages are synced.
        /// </summary>
        public async Task DeleteChatRoomAsync(string logedInUserGuid, string groupId)
        {
            await _semaphoreSlim.WaitAsync();
            try
            {
                await _messageManager.DeleteChatRoomAsync(groupId, logedInUserGuid);
                await _messageManager.SyncAsync(_chatCancelSource.Token);
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }
    }
}
