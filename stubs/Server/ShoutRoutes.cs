// Stand-in of the app's backend server (which cannot be had here), in-memory.
// Shout-outs: a paid message (text, photo or both) that reaches every user with shout-outs on whose position lies
// within the shout's range of its centre, as chat messages marked with the shout's id (MessageChat.ShoutGuid) in the
// room of sender and receiver, which is made when they have none.
namespace MivoVan.Server;

internal static class ShoutRoutes
{
    public const double KmPerMile = 1.609344;

    /// <summary>The ranges the app sells, in miles: 1 = 5, 2 = 10, 3 = 20.</summary>
    public static readonly IReadOnlyDictionary<int, int> RangeMiles = new Dictionary<int, int> { [1] = 5, [2] = 10, [3] = 20 };

    public sealed record CenterLocation(double Latitude, double Longitude);

    public sealed record ShoutModel(string? Message, int Range, string? PurchaseReference, CenterLocation? CenterLocation);

    public static void MapShouts(this WebApplication app) => app.MapGroup("api").RequireBearer().MapPost("Chat/Shout", Shout);

    private static async Task<IResult> Shout(HttpContext ctx, Store store)
    {
        var upload = await Upload.ReadAsync(ctx.Request);
        var shout = upload.JsonAs<ShoutModel>();
        if (shout is null) return Api.Error("The shout-out is missing.");
        if (!RangeMiles.TryGetValue(shout.Range, out var miles)) return Api.Invalid("Range", "The range must be 1, 2 or 3.");
        if (shout.CenterLocation is not { } center) return Api.Invalid("CenterLocation", Api.Required("CenterLocation"));
        var photo = upload.File is { Length: > 0 } file ? ctx.ImageUrl(store.SaveImage(file, upload.FileContentType)) : null;
        if (photo is null && string.IsNullOrWhiteSpace(shout.Message)) return Api.Invalid("Message", "A shout-out needs a text or a photo.");

        var me = ctx.Caller();
        var shoutGuid = string.IsNullOrWhiteSpace(shout.PurchaseReference) ? Guid.NewGuid().ToString() : shout.PurchaseReference;
        foreach (var receiver in store.Accounts.Select(a => a.Id).Where(id => id != me && !store.IsBlockedEitherWay(me, id)))
        {
            var profile = store.ProfileOf(receiver);
            if (!profile.ShoutOutEnabled || profile.Latitude is not { } lat || profile.Longitude is not { } lon
                || Users.DistanceKm(center.Latitude, center.Longitude, lat, lon) > miles * KmPerMile)
                continue;

            var room = Room(ctx, store, me, receiver);
            if (photo is not null) Send(store, me, receiver, room, 1, photo, shoutGuid);
            if (!string.IsNullOrWhiteSpace(shout.Message)) Send(store, me, receiver, room, 0, shout.Message, shoutGuid);
        }
        return Results.Ok();
    }

    /// <summary>The room of the two users, made as the app makes one (the smaller Guid first) when there is none.</summary>
    private static GroupChatRow Room(HttpContext ctx, Store store, Guid me, Guid other)
    {
        var (first, second) = me.CompareTo(other) < 0 ? (ctx.Simple(me, me)!, ctx.Simple(me, other)!) : (ctx.Simple(me, other)!, ctx.Simple(me, me)!);
        return store.InsertChatRow(me, new GroupChatRow
        {
            ApplicationUserId1 = first.UserId, ApplicationUsername1 = first.UserName, ApplicationUserImageUrl1 = first.ImageUrl,
            ApplicationUserId2 = second.UserId, ApplicationUsername2 = second.UserName, ApplicationUserImageUrl2 = second.ImageUrl,
        }).Row!;
    }

    /// <summary>Stored like a message the sender's app pushes, so the receiver is told to pull.</summary>
    private static void Send(Store store, Guid me, Guid receiver, GroupChatRow room, int type, string content, string shoutGuid)
        => store.InsertChatRow(me, new MessageChatRow
        {
            Content = content, Type = type, SenderGuid = me.ToString(), RecieverGuid = receiver.ToString(), GroupChatId = room.Id,
            SentTime = DateTime.UtcNow, ShoutGuid = shoutGuid,
        });
}
