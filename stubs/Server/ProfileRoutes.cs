// Stand-in of the app's backend server (which cannot be had here), in-memory.
// Profiles: one's own and others' (a look at another's records a view), saving one's own, photos and the profile
// photo, blocking, favourites and reports.
namespace MivoVan.Server;

public sealed record ProfileSubAttributeDto(int Id, int AttributeId, string? Name);

public sealed record ProfileUpdateDto(
    string? Username, string? Headline, string? AboutMe, decimal? Height, decimal? Weight, DateTime? DateOfBirth, bool ShowAge,
    string? TwitterLink, string? FacebookLink, string? InstagramLink, List<ProfileSubAttributeDto>? SubAttributes);

public sealed record ProfileSetProfileImageDto(string? ImageUrl);

public sealed record ReportUserDto(int UserReportReason, string? UserReportReasonText);

/// <summary>A profile as the client's ProfileGetResponse reads it. Distance is in km from the caller.</summary>
public sealed record ProfileGetResponse(
    string UserId, string? Image, string Username, string? Email, string? Headline, string? AboutMe, double Distance,
    decimal? Height, decimal? Weight, DateTime? DateOfBirth, bool ShowAge, bool Online,
    string? TwitterLink, string? FacebookLink, string? InstagramLink, string? ProfileImageUrl,
    IReadOnlyList<ProfileSubAttribute> SubAttributes, IReadOnlyList<ProfileImage> UserImages,
    bool IsFavorite, bool Blocked, bool CanNotCalculateDistance);

internal static class ProfileRoutes
{
    public static void MapProfile(this WebApplication app)
    {
        var api = app.MapGroup("api/profile").RequireBearer();
        api.MapGet("{userId:guid}", Get);
        api.MapPut("", Update);
        api.MapPost("", Update);
        api.MapPost("Image", UploadImage);
        api.MapDelete("Image/{imageId:guid}", DeleteImage);
        api.MapPost("profileImage", SetProfileImage);
        api.MapPost("blockeduser/{userId:guid}", (Guid userId, HttpContext ctx, Store store) => OnUser(ctx, userId, () => store.SetBlocked(ctx.Caller(), userId, true)));
        api.MapDelete("blockeduser/{userId:guid}", (Guid userId, HttpContext ctx, Store store) => OnUser(ctx, userId, () => store.SetBlocked(ctx.Caller(), userId, false)));
        api.MapPost("FavoriteUser/{userId:guid}", (Guid userId, HttpContext ctx, Store store) => OnUser(ctx, userId, () => store.SetFavorite(ctx.Caller(), userId, true)));
        api.MapDelete("FavoriteUser/{userId:guid}", (Guid userId, HttpContext ctx, Store store) => OnUser(ctx, userId, () => store.SetFavorite(ctx.Caller(), userId, false)));
        api.MapPost("ReportUser/{userId:guid}", (Guid userId, ReportUserDto report, HttpContext ctx, Store store)
            => OnUser(ctx, userId, () => store.AddReport(ctx.Caller(), userId, null, report.UserReportReason, report.UserReportReasonText)));
    }

    /// <summary>Guid.Empty is the caller's own profile; looking at another's records a view for "Who viewed me".</summary>
    private static IResult Get(Guid userId, HttpContext ctx, Store store)
    {
        var me = ctx.Caller();
        var own = userId == Guid.Empty || userId == me;
        if (own) userId = me;
        var account = store.GetAccount(userId);
        if (account is null) return Api.Error("The user does not exist.", StatusCodes.Status404NotFound);
        if (!own) store.RecordView(me, userId);

        var profile = store.ProfileOf(userId);
        var distance = own ? 0 : Users.DistanceKm(store.ProfileOf(me), profile);
        return Results.Json(new ProfileGetResponse(userId.ToString(), profile.ProfileImageUrl, account.UserName, own ? account.Email : null,
            profile.Headline, profile.AboutMe, distance ?? 0, profile.Height, profile.Weight, profile.DateOfBirth, profile.ShowAge,
            ctx.RequestServices.GetRequiredService<ChatHub>().IsConnected(userId), profile.TwitterLink, profile.FacebookLink,
            profile.InstagramLink, profile.ProfileImageUrl, [.. profile.SubAttributes.Select(ProfileOptions.SubAttribute).OfType<ProfileSubAttribute>()],
            profile.Images, store.IsFavorite(me, userId), !own && store.IsBlockedEitherWay(me, userId), distance is null), BackendServer.Json);
    }

    /// <summary>Saves the caller's profile; the user name must be given and not taken. The e-mail is changed by api/user/UpdateEmail.</summary>
    private static IResult Update(ProfileUpdateDto model, HttpContext ctx, Store store)
    {
        var me = ctx.Caller();
        if (string.IsNullOrWhiteSpace(model.Username)) return Api.Invalid("Username", Api.Required("Username"));
        if (store.RenameAccount(me, model.Username) is { } taken) return Api.Invalid("Username", taken);

        // Known sub-attributes only, at most one per attribute.
        var subAttributes = (model.SubAttributes ?? []).Select(s => ProfileOptions.SubAttribute(s.Id)).OfType<ProfileSubAttribute>()
            .DistinctBy(s => s.AttributeId).Select(s => s.Id).ToList();
        store.UpdateProfile(me, p => p with
        {
            Headline = model.Headline, AboutMe = model.AboutMe, Height = model.Height, Weight = model.Weight, DateOfBirth = model.DateOfBirth,
            ShowAge = model.ShowAge, TwitterLink = model.TwitterLink, FacebookLink = model.FacebookLink, InstagramLink = model.InstagramLink,
            SubAttributes = subAttributes,
        });
        return Results.Ok();
    }

    private static async Task<IResult> UploadImage(HttpContext ctx, Store store)
    {
        var upload = await Upload.ReadAsync(ctx.Request);
        if (upload.File is not { Length: > 0 }) return Api.Error("No image was sent.");

        var image = new ProfileImage(Guid.NewGuid(), ctx.ImageUrl(store.SaveImage(upload.File, upload.FileContentType)));
        store.UpdateProfile(ctx.Caller(), p => p with { Images = [.. p.Images, image] });
        return Results.Json(image, BackendServer.Json);
    }

    /// <summary>Deleting the profile photo leaves the profile without one.</summary>
    private static IResult DeleteImage(Guid imageId, HttpContext ctx, Store store)
    {
        var found = false;
        store.UpdateProfile(ctx.Caller(), p =>
        {
            var image = p.Images.FirstOrDefault(i => i.UserImageId == imageId);
            if (image is null) return p;
            found = true;
            return p with { Images = [.. p.Images.Where(i => i != image)], ProfileImageUrl = p.ProfileImageUrl == image.ImagePath ? null : p.ProfileImageUrl };
        });
        return found ? Results.Ok() : Api.Error("The image does not exist.", StatusCodes.Status404NotFound);
    }

    /// <summary>The profile photo must be one of the caller's photos.</summary>
    private static IResult SetProfileImage(ProfileSetProfileImageDto model, HttpContext ctx, Store store)
    {
        var found = false;
        store.UpdateProfile(ctx.Caller(), p =>
        {
            found = p.Images.Any(i => i.ImagePath == model.ImageUrl);
            return found ? p with { ProfileImageUrl = model.ImageUrl } : p;
        });
        return found ? Results.Ok() : Api.Error("The image is not one of your photos.");
    }

    private static IResult OnUser(HttpContext ctx, Guid userId, Action change)
    {
        if (ctx.RequestServices.GetRequiredService<Store>().GetAccount(userId) is null)
            return Api.Error("The user does not exist.", StatusCodes.Status404NotFound);
        change();
        return Results.Ok();
    }
}
