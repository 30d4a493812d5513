// Stand-in of the app's backend server (which cannot be had here), in-memory.
// Gold subscriptions: read the current one, record a purchase, deactivate all.
namespace MivoVan.Server;

public sealed record NewSubscriptionModel(bool IsPayed, string? ProductId, string? PurchaseToken, DateTime SubscriptionStartUtc, DateTime SubscriptionEndUtc);

public sealed record SubscriptionDto(string UserId, DateTime SubscriptionStart, DateTime SubscriptionEnd);

internal static class SubscriptionRoutes
{
    public static void MapSubscriptions(this WebApplication app)
    {
        var api = app.MapGroup("api/subscription").RequireBearer();
        api.MapGet("", Get);
        api.MapPost("", Add);
        api.MapPost("DeactivateAll", (HttpContext ctx, Store store) => { store.DeactivateSubscriptions(ctx.Caller()); return Results.Ok(); });
    }

    /// <summary>200 with the body null when the user has no active subscription.</summary>
    private static IResult Get(HttpContext ctx, Store store)
    {
        var s = store.CurrentSubscription(ctx.Caller());
        return s is null ? Results.Text("null", "application/json; charset=utf-8")
            : Results.Json(new SubscriptionDto(s.UserId.ToString(), s.StartUtc, s.EndUtc), BackendServer.Json);
    }

    private static IResult Add(NewSubscriptionModel model, HttpContext ctx, Store store)
    {
        var errors = new List<(string, string)>();
        if (!model.IsPayed) errors.Add(("IsPayed", "The subscription is not paid."));
        if (string.IsNullOrWhiteSpace(model.ProductId)) errors.Add(("ProductId", Api.Required("ProductId")));
        var (start, end) = (Utc(model.SubscriptionStartUtc), Utc(model.SubscriptionEndUtc));
        if (end <= start) errors.Add(("SubscriptionEndUtc", "The subscription must end after it starts."));
        if (errors.Count > 0) return Api.Invalid(errors);
        store.AddSubscription(ctx.Caller(), model.ProductId!, model.PurchaseToken, start, end);
        return Results.Ok();
    }

    private static DateTime Utc(DateTime d) => d.Kind switch
    {
        DateTimeKind.Local => d.ToUniversalTime(),
        DateTimeKind.Unspecified => DateTime.SpecifyKind(d, DateTimeKind.Utc),
        _ => d,
    };
}
