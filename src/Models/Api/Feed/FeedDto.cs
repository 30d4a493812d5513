/*
 * A feed entry with sender details, content, an optional photo URL and its like state.
 * FeedGetResponse wraps a sequence of these, and FeedItemTemplateSelector picks each entry's
 * template from FeedItemType.
 */
using System;
using System.Collections.Generic;

namespace MivoVan.Models.Api.Feed
{
    public class FeedDto
    {
        public long FeedId { get; set; }
        public DateTime CreatedUtc { get; set; }
        public string SenderProfileImageUrl { get; set; }
        public string SenderUserName { get; set; }
        public FeedItemType FeedItemType { get; set; }
        public string Content { get; set; }
        public string PhotoUrl { get; set; }

        public Guid SenderGuid { get; set; }
        public int LikesCount { get; set; }
        public bool IsLiked { get; set; }
    }

    public class FeedGetResponse : BaseResponse
    {
        public IEnumerable<FeedDto> FeedItems { get; set; }
    }
}
