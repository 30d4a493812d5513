/*
 * A response listing chat messages as MessageChat records, along with BaseResponse's members.
 */
using System.Collections.Generic;
using MivoVan.Models.Tables;

namespace MivoVan.Models.Api.Profile
{
    public class ChatMessagesResponse : BaseResponse
    {
        public IEnumerable<MessageChat> ChatMessages { get; set; }
    }
}
