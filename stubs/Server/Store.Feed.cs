// Stand-in of the app's backend server (which cannot be had here), in-memory.
// The feed's data: posts (text, or a photo with text) and who liked which post.
namespace MivoVan.Server;

/// <summary>A post. Type is the client's FeedItemType: 10 ProfilePhoto, 20 NewUserRegistration, 30 Text, 40 PhotoWithText.</summary>
public sealed record FeedItem(long Id, Guid Sender, int Type, string? Content, string? PhotoUrl, DateTime CreatedUtc);

public sealed partial class Store
{
    /// <summary>How many posts one page of the feed holds.</summary>
    public const int FeedPageSize = 10;

    private readonly List<FeedItem> feed = [];
    private readonly HashSet<(long FeedId, Guid UserId)> feedLikes = [];
    private long lastFeedId;

    public FeedItem AddFeedItem(Guid sender, int type, string? content, string? photoUrl)
    {
        lock (gate)
        {
            var item = new FeedItem(++lastFeedId, sender, type, content, photoUrl, DateTime.UtcNow);
            feed.Add(item);
            return item;
        }
    }

    public FeedItem? GetFeedItem(long id) { lock (gate) return feed.FirstOrDefault(f => f.Id == id); }

    /// <summary>One page, newest first: the posts older than <paramref name="lastId"/>, or the newest when it is null.</summary>
    public IReadOnlyList<FeedItem> FeedPage(long? lastId)
    {
        lock (gate)
            return [.. LiveFeed().Where(f => lastId is null || f.Id < lastId).OrderByDescending(f => f.Id).Take(FeedPageSize)];
    }

    /// <summary>The posts newer than <paramref name="firstId"/> (all when it is null), oldest first.</summary>
    public IReadOnlyList<FeedItem> FeedNewerThan(long? firstId)
    {
        lock (gate)
            return [.. LiveFeed().Where(f => firstId is null || f.Id > firstId).OrderBy(f => f.Id)];
    }

    /// <summary>Likes the post for the user, or takes the like back; false when there is no such post.</summary>
    public bool ToggleFeedLike(long id, Guid userId)
    {
        lock (gate)
        {
            if (!feed.Any(f => f.Id == id)) return false;
            if (!feedLikes.Remove((id, userId))) feedLikes.Add((id, userId));
            return true;
        }
    }

    public int FeedLikesCount(long id) { lock (gate) return feedLikes.Count(l => l.FeedId == id); }

    public bool FeedLiked(long id, Guid userId) { lock (gate) return feedLikes.Contains((id, userId)); }

    /// <summary>Posts of deleted accounts are not shown.</summary>
    private IEnumerable<FeedItem> LiveFeed() => feed.Where(f => accounts.ContainsKey(f.Sender));
}
