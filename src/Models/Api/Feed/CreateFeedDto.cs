/*
 * Data for a new feed post: its FeedItemType and its content string.
 */
namespace MivoVan.Models.Api.Feed
{
    public class CreateFeedDto
    {
        public FeedItemType FeedItemType { get; set; }
        public string Content { get; set; }
    }
}
