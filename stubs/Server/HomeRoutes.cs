// Stand-in of the app's backend server (which cannot be had here), in-memory.
// The main screen: the caller's position, the users nearby (filtered, paged, capped for a caller without Gold),
// the new users and who viewed the caller; and the geocoding web service the location picker calls (geocode/json),
// answered from a small fixed list of places.
using System.Globalization;

namespace MivoVan.Server;

public static class HomeRoutes
{
    public sealed record LocationModel(double? Latitude, double? Longitude);

    public sealed record FilterValue<T>(T Value);

    public sealed record FilterRange<T>(T Value1, T Value2);

    /// <summary>The home screen's filter; a null filter sets no condition. Int values are sub-attribute ids.</summary>
    public sealed record UsersFilterModel(
        FilterValue<bool>? Online, FilterValue<bool>? NewUser, FilterValue<int>? LookingFor, FilterValue<int>? Gender,
        FilterRange<int>? AgeRange, FilterValue<int>? Sexuality, FilterValue<int>? Ethnicity, FilterValue<int>? BodyType,
        FilterRange<decimal>? WeightRange, FilterValue<decimal>? MinHeight, FilterValue<decimal>? MaxHeight,
        FilterValue<bool>? Favorites, FilterValue<int>? RelationshipStatus);

    public sealed record Place(string Name, double Latitude, double Longitude);

    /// <summary>How many users nearby a caller without an active subscription may page through.</summary>
    public const int FreeUserLimit = 60;

    /// <summary>An account this young is a new user.</summary>
    public static readonly TimeSpan NewUserAge = TimeSpan.FromDays(30);

    /// <summary>A reverse lookup names the nearest place within this distance.</summary>
    public const double PlaceRadiusKm = 50;

    public static readonly IReadOnlyList<Place> Places =
    [
        new("Vienna, Austria", 48.2082, 16.3738),
        new("Salzburg, Austria", 47.8095, 13.0550),
        new("Linz, Austria", 48.3069, 14.2858),
        new("Graz, Austria", 47.0707, 15.4395),
        new("Innsbruck, Austria", 47.2692, 11.4041),
        new("Munich, Germany", 48.1351, 11.5820),
        new("Zurich, Switzerland", 47.3769, 8.5417),
        new("London, UK", 51.5072, -0.1276),
        new("New York, NY, USA", 40.7128, -74.0060),
    ];

    public static void MapHome(this WebApplication app)
    {
        var api = app.MapGroup("api").RequireBearer();
        api.MapPost("profile/location", SetLocation);
        api.MapPost("user/nearby", Nearby);
        api.MapGet("user/newUsers", (int take, int skip, HttpContext ctx, Store store) =>
        {
            var (me, since) = (ctx.Caller(), DateTime.UtcNow - NewUserAge);
            return ctx.List(store.Accounts.Where(a => a.Id != me && a.CreatedUtc >= since && !store.IsBlockedEitherWay(me, a.Id))
                .OrderByDescending(a => a.CreatedUtc).Skip(skip).Take(take).Select(a => a.Id));
        });
        api.MapGet("user/recentlyViewedMe", (int take, int skip, HttpContext ctx, Store store) =>
        {
            var me = ctx.Caller();
            return ctx.List(store.ViewersOf(me).Where(id => !store.IsBlockedEitherWay(me, id)).Skip(skip).Take(take));
        });
        app.MapGet("geocode/json", Geocode);
    }

    private static IResult SetLocation(LocationModel? location, HttpContext ctx, Store store)
    {
        if (location?.Latitude is not { } latitude || location.Longitude is not { } longitude)
            return Api.Invalid([("Latitude", Api.Required("Latitude")), ("Longitude", Api.Required("Longitude"))]);
        if (Math.Abs(latitude) > 90 || Math.Abs(longitude) > 180)
            return Api.Invalid("Latitude", "The position is not on the earth.");
        store.UpdateProfile(ctx.Caller(), p => p with { Latitude = latitude, Longitude = longitude });
        return Results.Ok();
    }

    /// <summary>
    /// The users within distanceInMeters of the caller's stored position that match the filter, nearest first.
    /// Without an active subscription only the first <see cref="FreeUserLimit"/> can be paged through, and the
    /// page that reaches that limit says so when more users were found.
    /// </summary>
    private static IResult Nearby(int distanceInMeters, int take, int skip, UsersFilterModel? filter, HttpContext ctx, Store store, ChatHub hub)
    {
        if (take <= 0 || skip < 0)
            return Api.Error("take must be positive and skip not negative.");
        var me = ctx.Caller();
        var mine = store.ProfileOf(me);
        if (mine.Latitude is null || mine.Longitude is null)
            return Api.Error("Your location is not known yet.");

        var now = DateTime.UtcNow;
        var found = store.Accounts.Where(a => a.Id != me && !store.IsBlockedEitherWay(me, a.Id))
            .Select(a => (Account: a, Profile: store.ProfileOf(a.Id)))
            .Select(u => (u.Account, u.Profile, Km: Users.DistanceKm(mine, u.Profile)))
            .Where(u => u.Km * 1000 <= distanceInMeters && Matches(filter, u.Account, u.Profile, now, store, hub, me))
            .OrderBy(u => u.Km).ThenBy(u => u.Account.CreatedUtc)
            .Select(u => u.Account.Id).ToList();

        var gold = store.CurrentSubscription(me) is { } subscription && subscription.EndUtc > now;
        var shown = gold ? found : found.Take(FreeUserLimit);
        return Results.Json(new
        {
            FreeUserLimitReached = !gold && found.Count > FreeUserLimit && skip + take >= FreeUserLimit,
            Users = shown.Skip(skip).Take(take).Select(id => ctx.Simple(me, id)).OfType<SimpleUserModel>().ToList(),
        }, BackendServer.Json);
    }

    private static bool Matches(UsersFilterModel? f, Account account, Profile p, DateTime now, Store store, ChatHub hub, Guid me)
    {
        if (f is null) return true;
        bool Is(FilterValue<int>? subAttribute, int attributeId) => subAttribute is null || p.SubAttributeOf(attributeId) == subAttribute.Value;
        return Is(f.LookingFor, 1) && Is(f.Ethnicity, 2) && Is(f.BodyType, 3) && Is(f.Gender, 9) && Is(f.Sexuality, 10) && Is(f.RelationshipStatus, 11)
            && (f.AgeRange is null || p.Age(now) is { } age && age >= f.AgeRange.Value1 && age <= f.AgeRange.Value2)
            && (f.WeightRange is null || p.Weight is { } weight && weight >= f.WeightRange.Value1 && weight <= f.WeightRange.Value2)
            && (f.MinHeight is null || p.Height >= f.MinHeight.Value)
            && (f.MaxHeight is null || p.Height <= f.MaxHeight.Value)
            && (f.NewUser?.Value != true || account.CreatedUtc >= now - NewUserAge)
            && (f.Online?.Value != true || hub.IsConnected(account.Id))
            && (f.Favorites?.Value != true || store.IsFavorite(me, account.Id));
    }

    /// <summary>
    /// As the public geocoding service answers: "address" finds the places whose name holds it, "latlng" ("lat,lng")
    /// names the nearest place within <see cref="PlaceRadiusKm"/>; status OK, ZERO_RESULTS or INVALID_REQUEST.
    /// </summary>
    private static IResult Geocode(string? address, string? latlng)
    {
        IEnumerable<Place>? found = null;
        if (!string.IsNullOrWhiteSpace(address))
            found = Places.Where(p => p.Name.Contains(address.Trim(), StringComparison.OrdinalIgnoreCase)).ToList();
        else if (latlng?.Split(',') is [var lat, var lng]
                 && double.TryParse(lat, NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude)
                 && double.TryParse(lng, NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude))
            found = Places.Select(p => (Place: p, Km: Users.DistanceKm(latitude, longitude, p.Latitude, p.Longitude)))
                .Where(p => p.Km <= PlaceRadiusKm).OrderBy(p => p.Km).Take(1).Select(p => p.Place).ToList();

        var results = (found ?? []).Select(p => new
        {
            formatted_address = p.Name,
            geometry = new { location = new { lat = p.Latitude, lng = p.Longitude } },
        }).ToList();
        var status = found is null ? "INVALID_REQUEST" : results.Count > 0 ? "OK" : "ZERO_RESULTS";
        return Results.Json(new { results, status }, BackendServer.Json);
    }
}
