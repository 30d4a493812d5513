/*
 * A chat room as listed to the user, with derived values for an unread-message badge.
 * ChatRoomsResponse returns a sequence of rooms under the property name ChatMessages.
 */
using System;
using System.Collections.Generic;

namespace MivoVan.Models.Api.Profile
{
    public class ChatRoom
    {
        public string ChatRoomGuid { get; set; }
        public string ChatRoomName { get; set; }
        public int UnreadMessagesCount { get; set; }
        public string UnreadMessagesText
        {
            get
            {
                // Counts up to 99 print as they are; 100 and above show "99+".
                if (UnreadMessagesCount < 100)
                    return UnreadMessagesCount.ToString();
                else
                    return "99+";
            }
        }

        public bool UnreadMessagesIsVisible
        {
            get
            {
                // Only a count of exactly zero hides the badge.
                if (UnreadMessagesCount == 0)
                    return false;
                else
                    return true;
            }
        }
        public string ChatRoomImage { get; set; }
        public ChatMessage LastMessage { get; set; }

        public Guid ApplicationUserId1 { get; set; }
        public Guid ApplicationUserId2 { get; set; }
    }

    public class ChatRoomsResponse : BaseResponse
    {
        public IEnumerable<ChatRoom> ChatMessages { get; set; }
    }
}
