// Stand-in of the app's backend server (which cannot be had here), in-memory.
// The feed: pages of posts, posts newer than the shown ones, posting text or a photo with text, liking, reporting.
namespace MivoVan.Server;

internal static class FeedRoutes
{
    public const int TextType = 30, PhotoWithTextType = 40;

    /// <summary>A post as the caller sees it.</summary>
    public sealed record FeedDto(long FeedId, DateTime CreatedUtc, string? SenderProfileImageUrl, string? SenderUserName, int FeedItemType,
        string? Content, string? PhotoUrl, Guid SenderGuid, int LikesCount, bool IsLiked);

    public sealed record CreateFeedDto(int FeedItemType, string? Content);

    public sealed record ReportFeedDto(int UserReportReason, string? UserReportReasonText);

    public static void MapFeed(this WebApplication app)
    {
        var api = app.MapGroup("api/feed").RequireBearer();
        api.MapGet("page/{lastId:long?}", (long? lastId, HttpContext ctx, Store store) => ctx.Feed(store.FeedPage(lastId)));
        api.MapGet("newitems/{firstId:long?}", (long? firstId, HttpContext ctx, Store store) => ctx.Feed(store.FeedNewerThan(firstId)));
        api.MapPost("create", Create);
        api.MapPost("likeFeedItem/{id:long}", (long id, HttpContext ctx, Store store) =>
            store.ToggleFeedLike(id, ctx.Caller()) ? Results.Ok() : NoSuchPost());
        api.MapPost("report/{id:long}", Report);
    }

    /// <summary>Multipart: the unnamed JSON part CreateFeedDto and, for a photo post, the image part "data".</summary>
    private static async Task<IResult> Create(HttpContext ctx, Store store)
    {
        var upload = await Upload.ReadAsync(ctx.Request);
        var model = upload.JsonAs<CreateFeedDto>();
        if (model is null) return Api.Error("The post is missing.");
        if (model.FeedItemType == TextType && string.IsNullOrWhiteSpace(model.Content)) return Api.Invalid("Content", Api.Required("Content"));
        if (model.FeedItemType == PhotoWithTextType && upload.File is not { Length: > 0 }) return Api.Invalid("data", "The photo is missing.");
        if (model.FeedItemType is not (TextType or PhotoWithTextType)) return Api.Invalid("FeedItemType", "Only text and photo posts can be sent.");

        var photoUrl = model.FeedItemType == PhotoWithTextType ? ctx.ImageUrl(store.SaveImage(upload.File!, upload.FileContentType)) : null;
        store.AddFeedItem(ctx.Caller(), model.FeedItemType, model.Content, photoUrl);
        return Results.Ok();
    }

    private static IResult Report(long id, ReportFeedDto model, HttpContext ctx, Store store)
    {
        if (store.GetFeedItem(id) is not { } item) return NoSuchPost();
        if (model.UserReportReason is < 10 or > 110 || model.UserReportReason % 10 != 0)
            return Api.Invalid("UserReportReason", "The report reason is not valid.");
        store.AddReport(ctx.Caller(), item.Sender, id, model.UserReportReason, model.UserReportReasonText);
        return Results.Ok();
    }

    private static IResult Feed(this HttpContext ctx, IEnumerable<FeedItem> items)
    {
        var me = ctx.Caller();
        var store = ctx.RequestServices.GetRequiredService<Store>();
        return Results.Json(items.Select(f => new FeedDto(f.Id, f.CreatedUtc, store.ProfileOf(f.Sender).ProfileImageUrl,
            store.GetAccount(f.Sender)?.UserName, f.Type, f.Content, f.PhotoUrl, f.Sender, store.FeedLikesCount(f.Id), store.FeedLiked(f.Id, me))).ToList(),
            BackendServer.Json);
    }

    private static IResult NoSuchPost() => Api.Error("The post does not exist.", StatusCodes.Status404NotFound);
}
