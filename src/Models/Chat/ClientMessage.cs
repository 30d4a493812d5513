/*
 * Carries one client chat message: sender name, content, numeric message type and room name.
 */
using System;

namespace MivoVan.Models.Chat
{
    public class ClientMessage
    {
        public string SenderName { get; set; }
        public string Content { get; set; }
        public int Type { get; set; }
        public string Room { get; set; }
    }
}
