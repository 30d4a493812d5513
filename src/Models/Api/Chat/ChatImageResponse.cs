/*
 * A response carrying a chat group's Guid as a string and an image URL, on top of BaseResponse's
 * members.
 */
namespace MivoVan.Models.Api.Chat
{
    public class ChatImageResponse : BaseResponse
    {
        public string GroupGuid { get; set; }
        public string ImageUrl { get; set; }
    }
}
