// Stand-in of the app's backend server (which cannot be had here), in-memory.
// The pipeline, the bearer check shared by every area, and the JSON error shapes the client reads.
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.AspNetCore.WebUtilities;

namespace MivoVan.Server;

public static class BackendServer
{
    public const string DefaultUrl = "http://127.0.0.1:5080";

    /// <summary>PascalCase, as the client's DTOs name things; reads any case.</summary>
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        PropertyNamingPolicy = null,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };

    /// <summary>Builds the server with every route mapped, not started. Honours --urls; defaults to <see cref="DefaultUrl"/>.</summary>
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            builder.WebHost.UseUrls(DefaultUrl);
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        builder.Services.ConfigureHttpJsonOptions(o =>
        {
            o.SerializerOptions.PropertyNamingPolicy = Json.PropertyNamingPolicy;
            o.SerializerOptions.Encoder = Json.Encoder;
        });
        builder.Services.AddSingleton<Store>();
        builder.Services.AddSingleton<ChatHub>();

        var app = builder.Build();
        app.UseExceptionHandler(e => e.Run(ctx => ctx.Response.WriteAsJsonAsync(new { Message = "An error has occurred." })));
        app.UseStatusCodePages(sc => sc.HttpContext.Response.WriteAsJsonAsync(
            new { Message = ReasonPhrases.GetReasonPhrase(sc.HttpContext.Response.StatusCode) }));

        app.MapAccounts();
        app.MapSubscriptions();
        app.MapUsersShared();
        app.MapSettings();
        app.MapProfile();
        app.MapHome();
        app.MapChatHub();
        app.MapFeed();
        app.MapChat();
        app.MapShouts();
        return app;
    }

    /// <summary>Starts the server in-process on <paramref name="url"/> (port 0 picks a free one); read the bound address with <see cref="BaseUrl"/>.</summary>
    public static WebApplication Start(string url = "http://127.0.0.1:0")
    {
        var app = Create(["--urls", url]);
        app.StartAsync().GetAwaiter().GetResult();
        return app;
    }

    /// <summary>The bound address with a trailing slash, as the app's ApiBaseUrl wants it, e.g. http://127.0.0.1:41234/.</summary>
    public static string BaseUrl(this WebApplication app)
        => app.Urls.First().TrimEnd('/') + "/";

    public static Store GetStore(this WebApplication app) => app.Services.GetRequiredService<Store>();

    public static ChatHub GetChatHub(this WebApplication app) => app.Services.GetRequiredService<ChatHub>();

    /// <summary>Answers 401 unless "Authorization: Bearer &lt;token&gt;" names a live token; handlers then read <see cref="Caller"/>.</summary>
    public static TBuilder RequireBearer<TBuilder>(this TBuilder builder) where TBuilder : IEndpointConventionBuilder
        => builder.AddEndpointFilter(async (fc, next) =>
        {
            var ctx = fc.HttpContext;
            var header = ctx.Request.Headers.Authorization.ToString().Trim();
            var token = header.StartsWith("Bearer", StringComparison.OrdinalIgnoreCase) ? header[6..].Trim() : "";
            var user = token.Length == 0 ? null : ctx.RequestServices.GetRequiredService<Store>().UserOfToken(token);
            if (user is null)
            {
                ctx.Response.Headers.WWWAuthenticate = "Bearer";
                return Api.Error("Authorization has been denied for this request.", StatusCodes.Status401Unauthorized);
            }
            ctx.Items[CallerKey] = user.Value;
            return await next(fc);
        });

    /// <summary>The account id of the bearer token, in handlers behind <see cref="RequireBearer"/>.</summary>
    public static Guid Caller(this HttpContext ctx) => (Guid)ctx.Items[CallerKey]!;

    private const string CallerKey = "MivoVan.Caller";
}

/// <summary>Error bodies as the client's BaseResponse reads them: Message, ModelState, error_description.</summary>
public static class Api
{
    public static IResult Error(string message, int status = StatusCodes.Status400BadRequest)
        => Results.Json(new { Message = message }, BackendServer.Json, statusCode: status);

    public static IResult Invalid(IEnumerable<(string Field, string Message)> errors)
        => Results.Json(new
        {
            Message = "The request is invalid.",
            ModelState = errors.GroupBy(e => "model." + e.Field).ToDictionary(g => g.Key, g => g.Select(e => e.Message).ToArray()),
        }, BackendServer.Json, statusCode: StatusCodes.Status400BadRequest);

    public static IResult Invalid(string field, string message) => Invalid([(field, message)]);

    public static IResult OAuthError(string error, string description)
        => Results.Json(new Dictionary<string, string> { ["error"] = error, ["error_description"] = description },
            BackendServer.Json, statusCode: StatusCodes.Status400BadRequest);

    public static string Required(string field) => $"The {field} field is required.";
}
