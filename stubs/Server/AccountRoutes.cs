// Stand-in of the app's backend server (which cannot be had here), in-memory.
// Accounts and tokens: register, password grant, forgotten password, account deletion, push device tokens.
using System.Globalization;
using System.Net.Mail;
using System.Text.Json.Serialization;

namespace MivoVan.Server;

/// <summary>
/// Maps the account routes under "api" onto the in-memory Store. Register, the password grant at
/// "token" and forgotten password need no token; account deletion, which both "profile" and "user"
/// route to, and the device-token routes sit behind RequireBearer and act on the caller's id. Field
/// errors are gathered and sent together as one ModelState body. A good login returns a token
/// response whose subscription end, if any, is written as yyyyMMdd.
/// </summary>
public sealed record UserRegisterRequest(string? Email, string? Username, string? Password, string? ConfirmPassword);

public sealed record ForgotPasswordDto(string? Email);

public sealed record FCMTokenModel(string? DeviceType, string? FcmTokenValue, int ProjectName);

public sealed record TokenLoginResponse(
    [property: JsonPropertyName("access_token")] string AccessToken,
    [property: JsonPropertyName("token_type")] string TokenType,
    [property: JsonPropertyName("expires_in")] int ExpiresIn,
    [property: JsonPropertyName("userName")] string UserName,
    [property: JsonPropertyName("userId")] Guid UserId,
    [property: JsonPropertyName(".issued")] string Issued,
    [property: JsonPropertyName(".expires")] string Expires,
    [property: JsonPropertyName("subscriptionEnds")] string? SubscriptionEnds,
    [property: JsonPropertyName("subscriptionProductId")] string? SubscriptionProductId);

internal static class AccountRoutes
{
    public const int MinPasswordLength = 5;

    public static void MapAccounts(this WebApplication app)
    {
        var api = app.MapGroup("api");
        api.MapPost("Account/Register", Register);
        api.MapPost("token", Token);
        api.MapPost("Account/ForgotPassword", ForgotPassword);

        var authed = app.MapGroup("api").RequireBearer();
        authed.MapDelete("profile", DeleteAccount);
        authed.MapDelete("user", DeleteAccount);
        authed.MapPost("profile/devicetoken", AddDeviceToken);
        authed.MapDelete("profile/devicetoken", RemoveDeviceToken);
    }

    private static IResult Register(UserRegisterRequest model, Store store)
    {
        var errors = new List<(string, string)>();
        if (string.IsNullOrWhiteSpace(model.Email)) errors.Add(("Email", Api.Required("Email")));
        else if (!IsEmail(model.Email)) errors.Add(("Email", "The Email field is not a valid e-mail address."));
        if (string.IsNullOrWhiteSpace(model.Username)) errors.Add(("Username", Api.Required("Username")));
        if (string.IsNullOrEmpty(model.Password)) errors.Add(("Password", Api.Required("Password")));
        else if (model.Password.Length < MinPasswordLength) errors.Add(("Password", $"The Password must be at least {MinPasswordLength} characters long."));
        if (model.Password != model.ConfirmPassword) errors.Add(("ConfirmPassword", "The password and confirmation password do not match."));
        if (errors.Count > 0) return Api.Invalid(errors);

        var (_, taken) = store.Register(model.Email!, model.Username!, model.Password!);
        return taken.Count > 0 ? Api.Invalid(taken) : Results.Ok();
    }

    private static async Task<IResult> Token(HttpContext ctx, Store store)
    {
        if (!ctx.Request.HasFormContentType) return Api.OAuthError("invalid_request", "The request must be form-encoded.");
        var form = await ctx.Request.ReadFormAsync(ctx.RequestAborted);
        if (form["grant_type"] != "password") return Api.OAuthError("unsupported_grant_type", "The grant type is not supported.");
        var account = store.CheckPassword(form["username"].ToString(), form["password"].ToString());
        if (account is null) return Api.OAuthError("invalid_grant", "The user name or password is incorrect.");

        var token = store.IssueToken(account.Id);
        var sub = store.CurrentSubscription(account.Id);
        return Results.Json(new TokenLoginResponse(token.Token, "bearer", (int)Store.TokenLifetime.TotalSeconds, account.UserName, account.Id,
            token.IssuedUtc.ToString("R", CultureInfo.InvariantCulture), token.ExpiresUtc.ToString("R", CultureInfo.InvariantCulture),
            sub?.EndUtc.ToString("yyyyMMdd", CultureInfo.InvariantCulture), sub?.ProductId), BackendServer.Json);
    }

    private static IResult ForgotPassword(ForgotPasswordDto model, Store store)
    {
        if (string.IsNullOrWhiteSpace(model.Email)) return Api.Invalid("Email", Api.Required("Email"));
        return store.RequestPasswordReset(model.Email) is null ? Api.Error("No account uses this e-mail address.") : Results.Ok();
    }

    private static IResult DeleteAccount(HttpContext ctx, Store store)
        => store.DeleteAccount(ctx.Caller()) ? Results.Ok() : Api.Error("The account does not exist.", StatusCodes.Status404NotFound);

    private static IResult AddDeviceToken(FCMTokenModel model, HttpContext ctx, Store store)
    {
        if (string.IsNullOrWhiteSpace(model.FcmTokenValue)) return Api.Invalid("FcmTokenValue", Api.Required("FcmTokenValue"));
        store.SetDeviceToken(ctx.Caller(), model.FcmTokenValue, model.DeviceType, model.ProjectName);
        return Results.Ok();
    }

    /// <summary>The client puts the token in the query unescaped, so it is read from the raw query: all after "fcmToken=".</summary>
    private static IResult RemoveDeviceToken(HttpContext ctx, Store store)
    {
        var query = ctx.Request.QueryString.Value ?? "";
        var at = query.IndexOf("fcmToken=", StringComparison.OrdinalIgnoreCase);
        var raw = at < 0 ? "" : Uri.UnescapeDataString(query[(at + "fcmToken=".Length)..]);
        if (raw.Length == 0) return Api.Invalid("fcmToken", Api.Required("fcmToken"));
        var me = ctx.Caller();
        if (!store.RemoveDeviceToken(me, raw)) store.RemoveDeviceToken(me, ctx.Request.Query["fcmToken"].ToString());
        return Results.Ok();
    }

    internal static bool IsEmail(string value)
        => MailAddress.TryCreate(value.Trim(), out var m) && m.Address == value.Trim() && m.Host.Contains('.');
}
