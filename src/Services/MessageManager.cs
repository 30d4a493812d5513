using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MivoVan.Models.Tables;

namespace MivoVan.Services
{
    /// <summary>
    /// The chat messages in the offline store. Users are compared as Guid strings. A message the
    /// user deleted on their side (DeletedForSender / DeletedForReceiver) is no longer theirs to
    /// see; lists are newest first.
    /// </summary>
    public class MessageManager : EntityManager<MessageChat>
    {
        public MessageManager(MivoVanMobileServiceClient client) : base(client)
        {
        }

        public async Task<MessageChat> GetLastMessageByRoomAsync(string groupId, string meGuid) =>
            (await GetItemsByRoomAsync(groupId, meGuid, 0, 1, null)).FirstOrDefault();

        public async Task<int> GetUnreadCountByRoomAsync(string groupId, string meGuid) =>
            (await GetRoomMessagesUnreadByMe(groupId, meGuid)).Count();

        /// <summary>
        /// A page of the room's messages, optionally of one ChatMessageType only.
        /// </summary>
        public async Task<IEnumerable<MessageChat>> GetItemsByRoomAsync(string groupId, string meGuid, int? startIndex, int? take, int? type)
        {
            var query = Table.Where(m => m.GroupChatId == groupId
                                      && ((m.SenderGuid == meGuid && !m.DeletedForSender) || (m.RecieverGuid == meGuid && !m.DeletedForReceiver)));

            if (type.HasValue)
                query = query.Where(m => m.Type == type.Value);

            query = query.OrderByDescending(m => m.SentTime);

            if (startIndex.HasValue)
                query = query.Skip(startIndex.Value);

            if (take.HasValue)
                query = query.Take(take.Value);

            return await query.ToEnumerableAsync();
        }

        public async Task<int> GetRoomMessagesUnreadByMeCount(string meGuid) =>
            (await Table.Where(m => m.RecieverGuid == meGuid && !m.ReadByReceiver && !m.DeletedForReceiver).ToEnumerableAsync()).Count();

        public async Task<IEnumerable<MessageChat>> GetRoomMessagesUnreadByMe(string groupId, string meGuid) =>
            await Table.Where(m => m.GroupChatId == groupId && m.RecieverGuid == meGuid && !m.ReadByReceiver && !m.DeletedForReceiver)
                       .OrderByDescending(m => m.SentTime)
                       .ToEnumerableAsync();

        public async Task MarkReadAsync(string groupId, string meGuid)
        {
            foreach (var message in await GetRoomMessagesUnreadByMe(groupId, meGuid))
            {
                message.ReadByReceiver = true;
                await Table.UpdateAsync(message);
            }
        }

        /// <summary>
        /// Deletes the conversation on the user's side only; the other user keeps it.
        /// </summary>
        public async Task DeleteChatRoomAsync(string groupId, string meGuid)
        {
            foreach (var message in await GetItemsByRoomAsync(groupId, meGuid, null, null, null))
            {
                if (message.SenderGuid == meGuid)
                    message.DeletedForSender = true;

                if (message.RecieverGuid == meGuid)
                    message.DeletedForReceiver = true;

                await Table.UpdateAsync(message);
            }
        }
    }
}
