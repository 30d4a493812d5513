using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MivoVan.Models.Tables;

namespace MivoVan.Services
{
    /// <summary>
    /// The chat rooms in the offline store. A room joins two users (ApplicationUserId1 and 2).
    /// </summary>
    public class RoomManager : EntityManager<GroupChat>
    {
        public RoomManager(MivoVanMobileServiceClient client) : base(client)
        {
        }

        /// <summary>
        /// The rooms the user is in. A non-empty filter keeps the rooms whose other user's name
        /// contains it, ignoring case.
        /// </summary>
        public async Task<IEnumerable<GroupChat>> GetMyRoomAsync(Guid me, string filter)
        {
            var rooms = await Table.Where(r => r.ApplicationUserId1 == me || r.ApplicationUserId2 == me).ToEnumerableAsync();

            if (string.IsNullOrWhiteSpace(filter))
                return rooms;

            return rooms.Where(r => (r.ApplicationUserId1 == me ? r.ApplicationUsername2 : r.ApplicationUsername1)?
                .IndexOf(filter.Trim(), StringComparison.OrdinalIgnoreCase) >= 0).ToList();
        }

        /// <summary>
        /// Null when there is no such room or the user is not in it.
        /// </summary>
        public async Task<GroupChat> GetChatRoom(Guid me, string groupId)
        {
            var room = await GetItemByIdAsync(groupId);

            return room != null && (room.ApplicationUserId1 == me || room.ApplicationUserId2 == me) ? room : null;
        }

        /// <summary>
        /// The id of the room of these two users, whichever of them opened it; null when they have
        /// none.
        /// </summary>
        public async Task<string> GetRoomId(Guid me, Guid receiver)
        {
            var rooms = await Table.Where(r => (r.ApplicationUserId1 == me && r.ApplicationUserId2 == receiver)
                                            || (r.ApplicationUserId1 == receiver && r.ApplicationUserId2 == me)).ToEnumerableAsync();

            return rooms.FirstOrDefault()?.Id;
        }
    }
}
