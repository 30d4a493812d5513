/*
 * Row of a chat message table: text and numeric type, sender and receiver as GUID strings, the
 * owning chat, send time, read state and per-side deletion flags.
 */
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;
using System;

namespace MivoVan.Models.Tables
{
    public class MessageChat : IEntity
    {
        [JsonProperty("Id")]
        public string Id { get; set; }

        [Version]
        public string AzureVersion { get; set; }

        public string Content { get; set; }

        public int Type { get; set; }

        /// <summary>
        /// Saving string of guid 
        /// </summary>
        public string SenderGuid { get; set; }

        /// <summary>
        /// Saving string of guid 
        /// </summary>
        public string RecieverGuid { get; set; }

        public string GroupChatId { get; set; }

        public DateTime SentTime { get; set; }

        public bool ReadByReceiver { get; set; }

        /// <summary>
        /// Saving string of guid 
        /// </summary>
        public string ShoutGuid { get; set; }

        /// <summary>
        /// Separate flags let a message be deleted for the sender but not the receiver, or the
        /// reverse.
        /// </summary>
        public bool DeletedForSender { get; set; }

        public bool DeletedForReceiver { get; set; }

    }
}
