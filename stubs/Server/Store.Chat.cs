// Stand-in of the app's backend server (which cannot be had here), in-memory.
// The chat's offline-sync tables GroupChat and MessageChat: rows with the system columns the sync client reads (id,
// version, createdAt, updatedAt, deleted). A user sees and writes only the rows they take part in; updatedAt is
// strictly increasing over both tables, so a pull "since the last updatedAt" never misses a row.
using System.Text.Json.Serialization;

namespace MivoVan.Server;

public abstract record ChatRow
{
    [JsonPropertyName("id")] public string Id { get; init; } = "";
    [JsonPropertyName("version")] public string Version { get; init; } = "";
    [JsonPropertyName("createdAt")] public DateTime CreatedAt { get; init; }
    [JsonPropertyName("updatedAt")] public DateTime UpdatedAt { get; init; }
    [JsonPropertyName("deleted")] public bool Deleted { get; init; }

    public abstract bool HasPart(Guid user);

    protected static bool Same(string? userGuid, Guid user) => Guid.TryParse(userGuid, out var g) && g == user;
}

/// <summary>A room of two users (the client puts the smaller Guid in slot 1).</summary>
public sealed record GroupChatRow : ChatRow
{
    public Guid ApplicationUserId1 { get; init; }
    public string? ApplicationUsername1 { get; init; }
    public string? ApplicationUserImageUrl1 { get; init; }
    public Guid ApplicationUserId2 { get; init; }
    public string? ApplicationUsername2 { get; init; }
    public string? ApplicationUserImageUrl2 { get; init; }

    public override bool HasPart(Guid user) => ApplicationUserId1 == user || ApplicationUserId2 == user;

    public bool SamePair(GroupChatRow other) => other.HasPart(ApplicationUserId1) && other.HasPart(ApplicationUserId2);
}

/// <summary>A message; Type 0 text, 1 image (Content = URL), 2 location (Content = "lat lng"). User ids are Guid strings.</summary>
public sealed record MessageChatRow : ChatRow
{
    public string? Content { get; init; }
    public int Type { get; init; }
    public string? SenderGuid { get; init; }
    public string? RecieverGuid { get; init; }
    public string? GroupChatId { get; init; }
    public DateTime SentTime { get; init; }
    public bool ReadByReceiver { get; init; }
    public string? ShoutGuid { get; init; }
    public bool DeletedForSender { get; init; }
    public bool DeletedForReceiver { get; init; }

    public override bool HasPart(Guid user) => Same(SenderGuid, user) || Same(RecieverGuid, user);
}

public enum ChatWrite { Done, NotFound, Forbidden, Conflict, VersionMismatch }

public sealed partial class Store
{
    private readonly Dictionary<string, GroupChatRow> groupChats = new(StringComparer.Ordinal);
    private readonly Dictionary<string, MessageChatRow> messageChats = new(StringComparer.Ordinal);
    private DateTime lastChatWrite;

    /// <summary>Raised (outside the gate) after a message row is inserted, e.g. to tell its receiver there is something to pull.</summary>
    public event Action<MessageChatRow>? ChatMessageInserted;

    public IReadOnlyList<GroupChatRow> GroupChats { get { lock (gate) return [.. groupChats.Values]; } }
    public IReadOnlyList<MessageChatRow> MessageChats { get { lock (gate) return [.. messageChats.Values.OrderBy(m => m.UpdatedAt)]; } }

    /// <summary>
    /// Stores a new row for a caller who takes part in it; a missing id gets a new Guid. Conflict (with the server's row)
    /// when the id exists, or when the two users already have a room.
    /// </summary>
    public (ChatWrite Result, T? Row) InsertChatRow<T>(Guid caller, T row) where T : ChatRow
    {
        (ChatWrite, T?) result;
        lock (gate)
        {
            var table = Rows<T>();
            if (!row.HasPart(caller)) return (ChatWrite.Forbidden, null);
            var id = string.IsNullOrWhiteSpace(row.Id) ? Guid.NewGuid().ToString() : row.Id;
            if (table.TryGetValue(id, out var existing)) return (ChatWrite.Conflict, existing);
            if (row is GroupChatRow room && groupChats.Values.FirstOrDefault(r => !r.Deleted && r.SamePair(room)) is { } pairRoom)
                return (ChatWrite.Conflict, (T)(ChatRow)pairRoom);
            var now = NextChatWrite();
            result = (ChatWrite.Done, table[id] = (T)((ChatRow)row with { Id = id, Version = NewVersion(), CreatedAt = now, UpdatedAt = now, Deleted = false }));
        }
        if (result.Item2 is MessageChatRow message) ChatMessageInserted?.Invoke(message);
        return result;
    }

    /// <summary>
    /// Changes a row the caller takes part in (and still does after the change). A given version (If-Match, "*" = any)
    /// must be the row's: VersionMismatch comes with the server's row.
    /// </summary>
    public (ChatWrite Result, T? Row) UpdateChatRow<T>(Guid caller, string id, string? version, Func<T, T> change) where T : ChatRow
    {
        lock (gate)
        {
            if (!Rows<T>().TryGetValue(id, out var row) || row.Deleted || !row.HasPart(caller)) return (ChatWrite.NotFound, null);
            if (version is not null and not "*" && version != row.Version) return (ChatWrite.VersionMismatch, row);
            var changed = change(row);
            if (!changed.HasPart(caller)) return (ChatWrite.Forbidden, null);
            return (ChatWrite.Done, Rows<T>()[id] = (T)((ChatRow)changed with
            {
                Id = id, Version = NewVersion(), CreatedAt = row.CreatedAt, UpdatedAt = NextChatWrite(), Deleted = false,
            }));
        }
    }

    /// <summary>Soft delete: the row stays, marked deleted, so the next pull removes it from the phones.</summary>
    public (ChatWrite Result, T? Row) DeleteChatRow<T>(Guid caller, string id, string? version) where T : ChatRow
    {
        lock (gate)
        {
            if (!Rows<T>().TryGetValue(id, out var row) || row.Deleted || !row.HasPart(caller)) return (ChatWrite.NotFound, null);
            if (version is not null and not "*" && version != row.Version) return (ChatWrite.VersionMismatch, row);
            return (ChatWrite.Done, Rows<T>()[id] = (T)((ChatRow)row with { Version = NewVersion(), UpdatedAt = NextChatWrite(), Deleted = true }));
        }
    }

    /// <summary>The caller's rows changed at or after the time, oldest change first.</summary>
    public IReadOnlyList<T> ChatRowsSince<T>(Guid caller, DateTime sinceUtc, bool includeDeleted) where T : ChatRow
    {
        lock (gate)
            return [.. Rows<T>().Values.Where(r => r.HasPart(caller) && r.UpdatedAt >= sinceUtc && (includeDeleted || !r.Deleted)).OrderBy(r => r.UpdatedAt)];
    }

    public GroupChatRow? GroupChatOf(Guid caller, string id)
    {
        lock (gate)
            return groupChats.TryGetValue(id, out var room) && !room.Deleted && room.HasPart(caller) ? room : null;
    }

    private Dictionary<string, T> Rows<T>() where T : ChatRow
        => (Dictionary<string, T>)(object)(typeof(T) == typeof(GroupChatRow) ? groupChats : messageChats);

    /// <summary>Millisecond precision (what the client's pull token holds), always later than the last write.</summary>
    private DateTime NextChatWrite()
    {
        var now = DateTime.UtcNow;
        now = new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerMillisecond, DateTimeKind.Utc);
        return lastChatWrite = now > lastChatWrite ? now : lastChatWrite.AddMilliseconds(1);
    }

    private static string NewVersion() => Guid.NewGuid().ToString("N");
}
