// Stand-in of the app's backend server (which cannot be had here), in-memory.
// What every area keeps and shows of a user: the profile, its position and photos, the relations between users
// (favourites, blocks, views, reports), uploaded images served back by URL, the fixed profile options, and the
// SimpleUserModel that user lists, chat rooms and the feed show.
using System.Text.Json;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;

namespace MivoVan.Server;

public sealed record ProfileImage(Guid UserImageId, string ImagePath);

/// <summary>The user's profile. Height is in inches and Weight in lbs, as the client sends them.</summary>
public sealed record Profile
{
    public required Guid UserId { get; init; }
    public string? Headline { get; init; }
    public string? AboutMe { get; init; }
    public DateTime? DateOfBirth { get; init; }
    public bool ShowAge { get; init; }
    public decimal? Height { get; init; }
    public decimal? Weight { get; init; }
    public string? TwitterLink { get; init; }
    public string? FacebookLink { get; init; }
    public string? InstagramLink { get; init; }
    /// <summary>The chosen sub-attribute ids (<see cref="ProfileOptions"/>), at most one per attribute.</summary>
    public IReadOnlyList<int> SubAttributes { get; init; } = [];
    public IReadOnlyList<ProfileImage> Images { get; init; } = [];
    public string? ProfileImageUrl { get; init; }
    public double? Latitude { get; init; }
    public double? Longitude { get; init; }
    public bool ShoutOutEnabled { get; init; } = true;

    public int? Age(DateTime todayUtc)
    {
        if (DateOfBirth is not { } dob) return null;
        var age = todayUtc.Year - dob.Year;
        return dob.Date > todayUtc.Date.AddYears(-age) ? age - 1 : age;
    }

    public int? SubAttributeOf(int attributeId)
        => SubAttributes.Select(id => ProfileOptions.SubAttribute(id)).FirstOrDefault(s => s?.AttributeId == attributeId)?.Id;
}

public sealed record UserView(Guid Viewer, Guid Viewed, DateTime AtUtc);

public sealed record UserReport(Guid Reporter, Guid ReportedUser, long? FeedId, int Reason, string? ReasonText, DateTime AtUtc);

public sealed record StoredImage(Guid Id, byte[] Bytes, string ContentType);

public sealed partial class Store
{
    private readonly Dictionary<Guid, Profile> profiles = [];
    private readonly HashSet<(Guid From, Guid To)> favorites = [];
    private readonly HashSet<(Guid From, Guid To)> blocks = [];
    private readonly List<UserView> views = [];
    private readonly List<UserReport> reports = [];
    private readonly Dictionary<Guid, StoredImage> images = [];

    public IReadOnlyList<UserReport> Reports { get { lock (gate) return [.. reports]; } }

    /// <summary>The stored profile, or an empty one for an account that never saved one.</summary>
    public Profile ProfileOf(Guid userId) { lock (gate) return profiles.GetValueOrDefault(userId) ?? new Profile { UserId = userId }; }

    /// <summary>Changes the profile under the gate; returns the stored result.</summary>
    public Profile UpdateProfile(Guid userId, Func<Profile, Profile> change)
    {
        lock (gate)
            return profiles[userId] = change(profiles.GetValueOrDefault(userId) ?? new Profile { UserId = userId }) with { UserId = userId };
    }

    public bool SetFavorite(Guid from, Guid to, bool on) { lock (gate) return on ? favorites.Add((from, to)) : favorites.Remove((from, to)); }

    public bool IsFavorite(Guid from, Guid to) { lock (gate) return favorites.Contains((from, to)); }

    /// <summary>Whom the user marked as favourite.</summary>
    public IReadOnlyList<Guid> FavoritesOf(Guid from) { lock (gate) return [.. favorites.Where(f => f.From == from).Select(f => f.To)]; }

    /// <summary>Who marked the user as favourite.</summary>
    public IReadOnlyList<Guid> AdmirersOf(Guid to) { lock (gate) return [.. favorites.Where(f => f.To == to).Select(f => f.From)]; }

    public bool SetBlocked(Guid from, Guid to, bool on) { lock (gate) return on ? blocks.Add((from, to)) : blocks.Remove((from, to)); }

    /// <summary>Whom the user blocked.</summary>
    public IReadOnlyList<Guid> BlockedBy(Guid from) { lock (gate) return [.. blocks.Where(b => b.From == from).Select(b => b.To)]; }

    /// <summary>True when either of the two blocked the other: neither then sees the other in a list.</summary>
    public bool IsBlockedEitherWay(Guid a, Guid b) { lock (gate) return blocks.Contains((a, b)) || blocks.Contains((b, a)); }

    public void RecordView(Guid viewer, Guid viewed) { lock (gate) views.Add(new UserView(viewer, viewed, DateTime.UtcNow)); }

    /// <summary>Who viewed the user, the latest viewer first, each once.</summary>
    public IReadOnlyList<Guid> ViewersOf(Guid viewed)
    {
        lock (gate)
            return [.. views.Where(v => v.Viewed == viewed && v.Viewer != viewed).OrderByDescending(v => v.AtUtc).Select(v => v.Viewer).Distinct()];
    }

    public UserReport AddReport(Guid reporter, Guid reportedUser, long? feedId, int reason, string? reasonText)
    {
        var report = new UserReport(reporter, reportedUser, feedId, reason, reasonText, DateTime.UtcNow);
        lock (gate) reports.Add(report);
        return report;
    }

    public StoredImage SaveImage(byte[] bytes, string? contentType)
    {
        var image = new StoredImage(Guid.NewGuid(), bytes, string.IsNullOrEmpty(contentType) ? "application/octet-stream" : contentType);
        lock (gate) images[image.Id] = image;
        return image;
    }

    public StoredImage? GetImage(Guid id) { lock (gate) return images.GetValueOrDefault(id); }

    /// <summary>Drops what the profile area keeps for a deleted account (called by <see cref="DeleteAccount"/>).</summary>
    private void DeleteProfileData(Guid userId)
    {
        profiles.Remove(userId);
        favorites.RemoveWhere(f => f.From == userId || f.To == userId);
        blocks.RemoveWhere(b => b.From == userId || b.To == userId);
        views.RemoveAll(v => v.Viewer == userId || v.Viewed == userId);
    }
}

/// <summary>A user as lists show one. Distance is in km from the caller; 0 when either position is unknown.</summary>
public sealed record SimpleUserModel(Guid UserId, string UserName, bool Online, string? ImageUrl, double Distance);

public static class Users
{
    /// <summary>The user as <paramref name="caller"/> sees them; null when the account does not exist.</summary>
    public static SimpleUserModel? Simple(this HttpContext ctx, Guid caller, Guid userId)
    {
        var store = ctx.RequestServices.GetRequiredService<Store>();
        var account = store.GetAccount(userId);
        if (account is null) return null;
        var profile = store.ProfileOf(userId);
        return new SimpleUserModel(userId, account.UserName, ctx.RequestServices.GetRequiredService<ChatHub>().IsConnected(userId),
            profile.ProfileImageUrl, DistanceKm(store.ProfileOf(caller), profile) ?? 0);
    }

    /// <summary>The great-circle distance between the two positions in km; null when either is unknown.</summary>
    public static double? DistanceKm(Profile a, Profile b)
    {
        if (a.Latitude is not { } lat1 || a.Longitude is not { } lon1 || b.Latitude is not { } lat2 || b.Longitude is not { } lon2) return null;
        return DistanceKm(lat1, lon1, lat2, lon2);
    }

    public static double DistanceKm(double lat1, double lon1, double lat2, double lon2)
    {
        const double EarthRadiusKm = 6371.0088;
        static double Rad(double d) => d * Math.PI / 180;
        var h = Math.Pow(Math.Sin(Rad(lat2 - lat1) / 2), 2) + Math.Cos(Rad(lat1)) * Math.Cos(Rad(lat2)) * Math.Pow(Math.Sin(Rad(lon2 - lon1) / 2), 2);
        return 2 * EarthRadiusKm * Math.Asin(Math.Min(1, Math.Sqrt(h)));
    }

    /// <summary>The absolute URL under which the server serves a stored image, on the address the request came to.</summary>
    public static string ImageUrl(this HttpContext ctx, StoredImage image) => $"{ctx.Request.Scheme}://{ctx.Request.Host}/images/{image.Id}";

    /// <summary>
    /// The stored images (no token: image controls fetch them by URL), the profile options, one user, and the lists
    /// of favourites, admirers and blocked users.
    /// </summary>
    public static void MapUsersShared(this WebApplication app)
    {
        app.MapGet("images/{id:guid}", (Guid id, Store store) => store.GetImage(id) is { } image ? Results.Bytes(image.Bytes, image.ContentType) : Results.NotFound());
        var api = app.MapGroup("api").RequireBearer();
        api.MapGet("profile/options", () => Results.Json(new { ProfileOptions.Attributes }, BackendServer.Json));
        api.MapGet("user/{userId:guid}", (Guid userId, HttpContext ctx) => ctx.Simple(ctx.Caller(), userId) is { } user
            ? Results.Json(user, BackendServer.Json) : Api.Error("The user does not exist.", StatusCodes.Status404NotFound));
        api.MapGet("profile/FavoriteUser", (HttpContext ctx, Store store) => ctx.List(store.FavoritesOf(ctx.Caller())));
        api.MapGet("profile/Admirers", (HttpContext ctx, Store store) => ctx.List(store.AdmirersOf(ctx.Caller())));
        api.MapGet("profile/blockeduser", (HttpContext ctx, Store store) => ctx.List(store.BlockedBy(ctx.Caller()), withBlocked: true));
    }

    /// <summary>The users as the caller sees them, as a JSON array; users blocked either way are left out unless asked for.</summary>
    public static IResult List(this HttpContext ctx, IEnumerable<Guid> userIds, bool withBlocked = false)
    {
        var me = ctx.Caller();
        var store = ctx.RequestServices.GetRequiredService<Store>();
        return Results.Json(userIds.Where(id => withBlocked || !store.IsBlockedEitherWay(me, id))
            .Select(id => ctx.Simple(me, id)).OfType<SimpleUserModel>().ToList(), BackendServer.Json);
    }
}

/// <summary>
/// A multipart/form-data upload as the client sends it: the file part "data" and, for posts and shouts, an unnamed
/// JSON part. Read with MultipartReader, because ReadFormAsync drops a part that has no name.
/// </summary>
public sealed record Upload(byte[]? File, string? FileContentType, string? Json)
{
    public static async Task<Upload> ReadAsync(HttpRequest request)
    {
        var boundary = MediaTypeHeaderValue.TryParse(request.ContentType, out var type) ? HeaderUtilities.RemoveQuotes(type.Boundary).Value : null;
        if (string.IsNullOrEmpty(boundary)) return new Upload(null, null, null);

        var reader = new MultipartReader(boundary, request.Body);
        byte[]? file = null;
        string? fileType = null, json = null;
        while (await reader.ReadNextSectionAsync(request.HttpContext.RequestAborted) is { } section)
        {
            ContentDispositionHeaderValue.TryParse(section.ContentDisposition, out var disposition);
            using var buffer = new MemoryStream();
            await section.Body.CopyToAsync(buffer, request.HttpContext.RequestAborted);
            if (string.Equals(HeaderUtilities.RemoveQuotes(disposition?.Name ?? "").Value, "data", StringComparison.OrdinalIgnoreCase))
                (file, fileType) = (buffer.ToArray(), section.ContentType);
            else if (section.ContentType?.Contains("json", StringComparison.OrdinalIgnoreCase) == true)
                json = System.Text.Encoding.UTF8.GetString(buffer.ToArray());
        }
        return new Upload(file, fileType, json);
    }

    public T? JsonAs<T>() where T : class => Json is null ? null : JsonSerializer.Deserialize<T>(Json, BackendServer.Json);
}

public sealed record ProfileSubAttribute(int Id, int AttributeId, string Name);

public sealed record ProfileAttribute(int Id, string Key, string Name, IReadOnlyList<ProfileSubAttribute> SubAttributes);

/// <summary>
/// The attributes a profile and the filter offer, with their sub-attributes. Attribute ids are the client's
/// Attribute enum: LookingFor 1, Ethnicity 2, BodyType 3, Gender 9, Sexuality 10, RelationshipStatus 11.
/// </summary>
public static class ProfileOptions
{
    public static readonly IReadOnlyList<ProfileAttribute> Attributes =
    [
        Attribute(1, "LookingFor", "Looking for", "Friendship", "Dating", "Relationship", "Chat"),
        Attribute(2, "Ethnicity", "Ethnicity", "Asian", "Black", "Latino", "Middle Eastern", "Mixed", "White", "Other"),
        Attribute(3, "BodyType", "Body type", "Slim", "Average", "Athletic", "Muscular", "Large"),
        Attribute(9, "Gender", "Gender", "Man", "Woman", "Non-binary"),
        Attribute(10, "Sexuality", "Sexuality", "Straight", "Gay", "Lesbian", "Bisexual", "Other"),
        Attribute(11, "RelationshipStatus", "Relationship status", "Single", "In a relationship", "Married", "Open relationship"),
    ];

    public static ProfileSubAttribute? SubAttribute(int id)
        => Attributes.SelectMany(a => a.SubAttributes).FirstOrDefault(s => s.Id == id);

    /// <summary>Sub-attribute ids are the attribute id times 100 plus the position, e.g. 901 "Man".</summary>
    private static ProfileAttribute Attribute(int id, string key, string name, params string[] subAttributes)
        => new(id, key, name, [.. subAttributes.Select((s, i) => new ProfileSubAttribute(id * 100 + i + 1, id, s))]);
}
