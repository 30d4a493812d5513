// Stand-in of the app's backend server (which cannot be had here), in-memory.
// The user's settings: read them, receive shout-outs or not, change the password or the e-mail address.
namespace MivoVan.Server;

public sealed record UserSettingsModel(bool ShoutOutEnabled, string? Email, string? OldPassword, string? NewPassword);

public sealed record UpdateSystemConfigurationDto(bool ShoutOut);

public sealed record UpdatePasswordDto(string? OldPassword, string? NewPassword);

public sealed record UpdateMailPasswordDto(string? Email, string? Password);

internal static class SettingsRoutes
{
    public static void MapSettings(this WebApplication app)
    {
        var api = app.MapGroup("api/user").RequireBearer();
        api.MapGet("settings", Get);
        api.MapPost("settings", Save);
        api.MapPost("UpdateSystemConfiguration", (UpdateSystemConfigurationDto model, HttpContext ctx, Store store) =>
        {
            store.UpdateProfile(ctx.Caller(), p => p with { ShoutOutEnabled = model.ShoutOut });
            return Results.Ok();
        });
        api.MapPost("UpdatePassword", (UpdatePasswordDto model, HttpContext ctx, Store store) => UpdatePassword(ctx.Caller(), model.OldPassword, model.NewPassword, store) ?? Results.Ok());
        api.MapPost("UpdateEmail", (UpdateMailPasswordDto model, HttpContext ctx, Store store) => UpdateEmail(ctx.Caller(), model.Email, model.Password, store) ?? Results.Ok());
    }

    private static IResult Get(HttpContext ctx, Store store)
    {
        var me = ctx.Caller();
        return Results.Json(new UserSettingsModel(store.ProfileOf(me).ShoutOutEnabled, store.GetAccount(me)?.Email, null, null), BackendServer.Json);
    }

    /// <summary>All settings at once: the shout-out switch, and the e-mail and password when they change.</summary>
    private static IResult Save(UserSettingsModel model, HttpContext ctx, Store store)
    {
        var me = ctx.Caller();
        var error = UpdateEmail(me, model.Email, model.OldPassword, store)
            ?? (string.IsNullOrEmpty(model.NewPassword) ? null : UpdatePassword(me, model.OldPassword, model.NewPassword, store));
        if (error is not null) return error;
        store.UpdateProfile(me, p => p with { ShoutOutEnabled = model.ShoutOutEnabled });
        return Results.Ok();
    }

    /// <summary>Null when the password was changed, else the error to answer.</summary>
    private static IResult? UpdatePassword(Guid me, string? oldPassword, string? newPassword, Store store)
    {
        if (string.IsNullOrEmpty(newPassword)) return Api.Invalid("NewPassword", Api.Required("New password"));
        if (newPassword.Length < AccountRoutes.MinPasswordLength)
            return Api.Invalid("NewPassword", $"The New password must be at least {AccountRoutes.MinPasswordLength} characters long.");
        return store.ChangePassword(me, oldPassword ?? "", newPassword) ? null : Api.Invalid("OldPassword", "Incorrect password.");
    }

    /// <summary>Null when the e-mail address was changed or is the same, else the error to answer.</summary>
    private static IResult? UpdateEmail(Guid me, string? email, string? password, Store store)
    {
        var account = store.GetAccount(me)!;
        if (string.IsNullOrWhiteSpace(email)) return Api.Invalid("Email", Api.Required("Email"));
        if (string.Equals(account.Email, email.Trim(), StringComparison.OrdinalIgnoreCase)) return null;
        if (!AccountRoutes.IsEmail(email)) return Api.Invalid("Email", "The Email field is not a valid e-mail address.");
        if (account.Password != password) return Api.Invalid("Password", "Incorrect password.");
        return store.ChangeEmail(me, email) ? null : Api.Invalid("Email", $"The e-mail address '{email.Trim()}' is already taken.");
    }
}
