// Stand-in of the app's backend server (which cannot be had here), in-memory.
// Chat: the offline-sync tables tables/GroupChat and tables/MessageChat in the wire format of the sync client stand-in
// (stubs/Plugins/Microsoft.Azure.Mobile.Client/Sync/MobileServiceSyncContext.cs), the chat photo upload, and the
// MessageNotification that tells a receiver's app on chatHub that a message waits to be pulled.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace MivoVan.Server;

internal static partial class ChatRoutes
{
    private static readonly string[] SystemColumns = ["id", "version", "createdAt", "updatedAt", "deleted"];

    public static void MapChat(this WebApplication app)
    {
        var hub = app.Services.GetRequiredService<ChatHub>();
        app.Services.GetRequiredService<Store>().ChatMessageInserted += message =>
        {
            if (Guid.TryParse(message.RecieverGuid, out var receiver)) hub.MessageNotification(receiver, "New message");
        };

        var tables = app.MapGroup("tables").RequireBearer();
        MapTable<GroupChatRow>(tables, "GroupChat");
        MapTable<MessageChatRow>(tables, "MessageChat");
        app.MapGroup("api").RequireBearer().MapPost("Chat/Image/{groupId}", UploadImage);
    }

    private static void MapTable<T>(RouteGroupBuilder tables, string name) where T : ChatRow
    {
        tables.MapGet(name, Pull<T>);
        tables.MapPost(name, async (HttpContext ctx, Store store) =>
        {
            var row = await ReadBody<T>(ctx);
            return row is null ? Api.Error("The body must be a " + name + " row.")
                : Answer(store.InsertChatRow(ctx.Caller(), row), StatusCodes.Status201Created);
        });
        tables.MapMethods(name + "/{id}", ["PATCH", "PUT"], async (string id, HttpContext ctx, Store store) =>
        {
            var body = await ReadBody<JsonObject>(ctx);
            return body is null ? Api.Error("The body must be a " + name + " row.")
                : Answer(store.UpdateChatRow<T>(ctx.Caller(), id, IfMatch(ctx), row => Merge(row, body)));
        });
        tables.MapDelete(name + "/{id}", (string id, HttpContext ctx, Store store) => Answer(store.DeleteChatRow<T>(ctx.Caller(), id, IfMatch(ctx))));
    }

    /// <summary>
    /// GET tables/{T}?$filter=(updatedAt ge datetimeoffset'...')&amp;$orderby=updatedAt&amp;$skip=n&amp;$top=m&amp;__includeDeleted=true:
    /// the caller's rows changed since the time, oldest change first.
    /// </summary>
    private static IResult Pull<T>(HttpContext ctx, Store store) where T : ChatRow
    {
        var query = ctx.Request.Query;
        var since = DateTime.MinValue;
        // Only the updatedAt clause of $filter is read, so any other condition the client puts in
        // the filter is ignored, and $orderby is never read; an Azure Mobile Apps table controller
        // applies the whole OData query instead.
        if (SinceFilter().Match(query["$filter"].ToString()) is { Success: true } match)
        {
            if (!DateTimeOffset.TryParse(match.Groups[1].Value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var date))
                return Api.Error("The $filter date is not valid.");
            since = date.UtcDateTime;
        }
        var skip = int.TryParse(query["$skip"], out var s) ? Math.Max(s, 0) : 0;
        var top = int.TryParse(query["$top"], out var t) ? Math.Max(t, 0) : 50;
        var rows = store.ChatRowsSince<T>(ctx.Caller(), since, string.Equals(query["__includeDeleted"], "true", StringComparison.OrdinalIgnoreCase));
        return Results.Json(rows.Skip(skip).Take(top).ToList(), BackendServer.Json);
    }

    /// <summary>The stored image's URL becomes the Content of an image message.</summary>
    private static async Task<IResult> UploadImage(string groupId, HttpContext ctx, Store store)
    {
        if (store.GroupChatOf(ctx.Caller(), groupId) is null) return Api.Error("The chat room does not exist.", StatusCodes.Status404NotFound);
        var upload = await Upload.ReadAsync(ctx.Request);
        if (upload.File is not { Length: > 0 }) return Api.Invalid("data", Api.Required("data"));
        var image = store.SaveImage(upload.File, upload.FileContentType);
        return Results.Json(new { GroupGuid = groupId, ImageUrl = ctx.ImageUrl(image) }, BackendServer.Json);
    }

    /// <summary>A refused write answers with the server's row when there is one (409 id or room taken, 412 version).</summary>
    private static IResult Answer<T>((ChatWrite Result, T? Row) write, int doneStatus = StatusCodes.Status200OK) where T : ChatRow => write.Result switch
    {
        ChatWrite.Done => Results.Json(write.Row, BackendServer.Json, statusCode: doneStatus),
        ChatWrite.Conflict => Results.Json(write.Row, BackendServer.Json, statusCode: StatusCodes.Status409Conflict),
        ChatWrite.VersionMismatch => Results.Json(write.Row, BackendServer.Json, statusCode: StatusCodes.Status412PreconditionFailed),
        ChatWrite.Forbidden => Api.Error("The row must be one you take part in.", StatusCodes.Status403Forbidden),
        _ => Api.Error("The row does not exist.", StatusCodes.Status404NotFound),
    };

    /// <summary>PATCH: the body's members over the stored row; the system columns stay the server's.</summary>
    private static T Merge<T>(T row, JsonObject body) where T : ChatRow
    {
        var json = JsonSerializer.SerializeToNode(row, BackendServer.Json)!.AsObject();
        foreach (var (name, value) in body.ToList())
        {
            if (SystemColumns.Contains(name, StringComparer.OrdinalIgnoreCase)) continue;
            foreach (var old in json.Select(p => p.Key).Where(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase)).ToList()) json.Remove(old);
            json[name] = value?.DeepClone();
        }
        return json.Deserialize<T>(BackendServer.Json)!;
    }

    private static async Task<TBody?> ReadBody<TBody>(HttpContext ctx) where TBody : class
    {
        try
        {
            return await ctx.Request.ReadFromJsonAsync<TBody>(BackendServer.Json, ctx.RequestAborted);
        }
        catch (Exception e) when (e is JsonException or InvalidOperationException)
        {
            return null;
        }
    }

    /// <summary>If-Match: "&lt;version&gt;" (quotes inside escaped), W/ allowed; null when absent.</summary>
    private static string? IfMatch(HttpContext ctx)
    {
        var value = ctx.Request.Headers.IfMatch.ToString().Trim();
        if (value.StartsWith("W/", StringComparison.Ordinal)) value = value[2..];
        if (value.Length >= 2 && value[0] == '"' && value[^1] == '"') value = value[1..^1].Replace("\\\"", "\"");
        return value.Length == 0 ? null : value;
    }

    [GeneratedRegex(@"updatedAt\s+ge\s+datetimeoffset'([^']*)'", RegexOptions.IgnoreCase)]
    private static partial Regex SinceFilter();
}
