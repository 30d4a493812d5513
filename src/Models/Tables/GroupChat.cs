/*
 * Row of a chat table between two users, storing the id, name and image URL of each participant.
 */
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;
using System;

namespace MivoVan.Models.Tables
{
    public class GroupChat : IEntity
    {
        [JsonProperty("Id")]
        public string Id { get; set; }

        /// <summary>
        /// The mobile services Version attribute makes the service's row version tracked for
        /// concurrency.
        /// </summary>
        [Version]
        public string AzureVersion { get; set; }

        public Guid ApplicationUserId1 { get; set; }

        public string ApplicationUsername1 { get; set; }

        public string ApplicationUserImageUrl1 { get; set; }

        public Guid ApplicationUserId2 { get; set; }

        public string ApplicationUsername2 { get; set; }

        public string ApplicationUserImageUrl2 { get; set; }
    }
}
