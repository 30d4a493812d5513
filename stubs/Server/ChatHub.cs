// Stand-in of the app's backend server (which cannot be had here), in-memory.
// Hub "chatHub" over the classic ASP.NET SignalR 2.x protocol, long polling only, served under /signalr/* and
// /signalr/signalr/* (the 2.4.2 client appends "signalr" to the URL it is given). Connections are keyed by the
// self-declared "userGuid" header; nothing is persisted.
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.WebUtilities;

namespace MivoVan.Server;

public sealed record HubCall(string FromUser, string Method, string ArgumentsJson, DateTime AtUtc);

public sealed class ChatHub(IHostApplicationLifetime lifetime)
{
    public const string HubName = "chatHub";
    /// <summary>
    /// A poll is held for at most 10 seconds here. ASP.NET SignalR's long-polling transport holds
    /// it for its connection timeout, which is 110 seconds by default.
    /// </summary>
    public static readonly TimeSpan PollHold = TimeSpan.FromSeconds(10);
    public static readonly TimeSpan DisconnectAfter = TimeSpan.FromSeconds(35);

    private readonly Lock gate = new();
    private readonly Dictionary<string, Connection> connections = new(StringComparer.Ordinal);
    private readonly List<HubCall> calls = [];

    /// <summary>The userGuid (D format when it is a Guid) of every live connection.</summary>
    public IReadOnlyList<string> ConnectedUsers
    {
        get { lock (gate) { Prune(); return [.. connections.Values.Where(c => c.Connected).Select(c => c.User).Distinct()]; } }
    }

    public bool IsConnected(Guid user) => ConnectedUsers.Contains(Key(user.ToString()));

    /// <summary>Every hub method the clients invoked, oldest first.</summary>
    public IReadOnlyList<HubCall> Calls { get { lock (gate) return [.. calls]; } }

    /// <summary>Tells the user's app that there is something to pull. Returns the number of connections reached.</summary>
    public int MessageNotification(Guid user, string text) => SendToUser(user.ToString(), "MessageNotification", text);

    /// <summary>Queues the invocation {H,M,A} for every live connection of the user; returns how many.</summary>
    public int SendToUser(string user, string method, params object?[] args)
    {
        var json = JsonSerializer.Serialize(new { H = HubName, M = method, A = args }, BackendServer.Json);
        var key = Key(user);
        lock (gate)
        {
            Prune();
            var targets = connections.Values.Where(c => c.Connected && c.User == key).ToList();
            foreach (var c in targets)
            {
                c.Pending.Add((++c.Seq, json));
                c.Wake();
            }
            return targets.Count;
        }
    }

    internal async Task Handle(HttpContext ctx)
    {
        var action = ((string?)ctx.Request.RouteValues["action"] ?? "").ToLowerInvariant();
        var query = ctx.Request.Query;
        switch (action)
        {
            case "negotiate":
                // The token handed out here is the bare connection id. ASP.NET SignalR instead
                // issues a protected token that also carries the user's identity, and checks it on
                // every later request.
                var id = Guid.NewGuid().ToString("N");
                lock (gate) connections[id] = new Connection(Key(ctx.Request.Headers["userGuid"]));
                await Write(ctx, JsonSerializer.Serialize(new
                {
                    Url = "/signalr", ConnectionToken = id, ConnectionId = id, KeepAliveTimeout = (double?)null, DisconnectTimeout = 30.0,
                    ConnectionTimeout = 20.0, TryWebSockets = false, ProtocolVersion = "1.5", TransportConnectTimeout = 5.0, LongPollDelay = 0.0,
                }, BackendServer.Json));
                return;
            case "ping":
                await Write(ctx, """{"Response":"pong"}""");
                return;
            case not ("connect" or "reconnect" or "start" or "poll" or "send" or "abort"):
                await Write(ctx, """{"Message":"Unknown SignalR request."}""", StatusCodes.Status404NotFound);
                return;
        }
        if (query["transport"] != "longPolling")
        {
            await Write(ctx, """{"Message":"Only the longPolling transport is served."}""", StatusCodes.Status400BadRequest);
            return;
        }

        var token = query["connectionToken"].ToString();
        Connection? conn;
        lock (gate)
        {
            conn = connections.GetValueOrDefault(token);
            conn?.Seen();
        }
        if (conn is null)
        {
            if (action is "poll" or "reconnect") await Write(ctx, """{"C":"0","M":[],"D":1}""");
            else await Write(ctx, """{"Message":"The connection is not known."}""", StatusCodes.Status400BadRequest);
            return;
        }

        switch (action)
        {
            case "connect":
                lock (gate) conn.Connected = true;
                await Write(ctx, $$"""{"C":"{{conn.Seq}}","S":1,"M":[]}""");
                break;
            case "start":
                await Write(ctx, """{"Response":"started"}""");
                break;
            case "poll" or "reconnect":
                await Poll(ctx, conn, long.TryParse(query["messageId"], out var ack) ? ack : 0);
                break;
            case "send":
                await Send(ctx, conn);
                break;
            case "abort":
                lock (gate)
                {
                    connections.Remove(token);
                    conn.Aborted = true;
                    conn.Wake();
                }
                await Write(ctx, "");
                break;
        }
    }

    private async Task Poll(HttpContext ctx, Connection conn, long ack)
    {
        Task wake;
        lock (gate)
        {
            conn.Connected = true;
            conn.Pending.RemoveAll(p => p.Seq <= ack);
            conn.Polls++;
            wake = conn.Pending.Count > 0 || conn.Aborted ? Task.CompletedTask : conn.Signal.Task;
        }
        using (var cts = CancellationTokenSource.CreateLinkedTokenSource(ctx.RequestAborted, lifetime.ApplicationStopping))
            await Task.WhenAny(wake, Task.Delay(PollHold, cts.Token));

        string body;
        lock (gate)
        {
            conn.Polls--;
            conn.Seen();
            body = $$"""{"C":"{{conn.Seq}}","M":[{{string.Join(",", conn.Pending.Where(p => p.Seq > ack).Select(p => p.Json))}}]{{(conn.Aborted ? ",\"D\":1" : "")}}}""";
        }
        if (!ctx.RequestAborted.IsCancellationRequested) await Write(ctx, body);
    }

    /// <summary>The body is "data=&lt;url-encoded JSON&gt;" sent without a Content-Type, so it is parsed by hand.</summary>
    private async Task Send(HttpContext ctx, Connection conn)
    {
        var body = await new StreamReader(ctx.Request.Body, Encoding.UTF8).ReadToEndAsync(ctx.RequestAborted);
        JsonElement call;
        try
        {
            call = JsonDocument.Parse(QueryHelpers.ParseQuery(body).GetValueOrDefault("data").ToString()).RootElement;
            if (call.ValueKind != JsonValueKind.Object) throw new JsonException();
        }
        catch (JsonException)
        {
            await Write(ctx, """{"Message":"The data field must hold a hub invocation."}""", StatusCodes.Status400BadRequest);
            return;
        }

        var id = call.TryGetProperty("I", out var i) ? i.ToString() : "";
        var hub = call.TryGetProperty("H", out var h) ? h.ToString() : "";
        var method = call.TryGetProperty("M", out var m) ? m.ToString() : "";
        var args = call.TryGetProperty("A", out var a) && a.ValueKind == JsonValueKind.Array ? a.EnumerateArray().Select(x => x.Clone()).ToList() : [];
        lock (gate) calls.Add(new HubCall(conn.User, method, a.ValueKind == JsonValueKind.Undefined ? "[]" : a.GetRawText(), DateTime.UtcNow));

        string? error = null;
        if (!string.Equals(hub, HubName, StringComparison.OrdinalIgnoreCase)) error = $"'{hub}' Hub could not be resolved.";
        else if (string.Equals(method, "SendUserMessage", StringComparison.OrdinalIgnoreCase)) error = SendUserMessage(args);
        else error = $"'{method}' method could not be resolved.";

        await Write(ctx, JsonSerializer.Serialize(error is null ? new Dictionary<string, object> { ["I"] = id } : new() { ["I"] = id, ["E"] = error }, BackendServer.Json));
    }

    /// <summary>Hub method SendUserMessage(MessageChat m): forwards m to every connection of m.RecieverGuid.</summary>
    private string? SendUserMessage(List<JsonElement> args)
    {
        if (args.Count != 1 || args[0].ValueKind != JsonValueKind.Object)
            return "SendUserMessage takes one MessageChat.";
        var receiver = args[0].EnumerateObject().FirstOrDefault(p => p.NameEquals("RecieverGuid")
            || string.Equals(p.Name, "RecieverGuid", StringComparison.OrdinalIgnoreCase)).Value;
        if (receiver.ValueKind != JsonValueKind.String || string.IsNullOrWhiteSpace(receiver.GetString()))
            return "The message has no RecieverGuid.";
        SendToUser(receiver.GetString()!, "SendUserMessage", args[0]);
        return null;
    }

    private void Prune()
    {
        var now = DateTime.UtcNow;
        foreach (var (token, c) in connections.Where(kv => kv.Value.Polls == 0 && now - kv.Value.LastSeen > DisconnectAfter).ToList())
            connections.Remove(token);
    }

    private static string Key(string? user) => Guid.TryParse(user, out var g) ? g.ToString("D") : (user ?? "").Trim();

    private static Task Write(HttpContext ctx, string json, int status = StatusCodes.Status200OK)
    {
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = "application/json; charset=UTF-8";
        return ctx.Response.WriteAsync(json);
    }

    private sealed class Connection(string user)
    {
        public readonly string User = user;
        public readonly List<(long Seq, string Json)> Pending = [];
        public bool Connected, Aborted;
        public long Seq;
        public int Polls;
        public DateTime LastSeen = DateTime.UtcNow;
        public TaskCompletionSource Signal = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public void Seen() => LastSeen = DateTime.UtcNow;

        public void Wake()
        {
            var s = Signal;
            Signal = new(TaskCreationOptions.RunContinuationsAsynchronously);
            s.TrySetResult();
        }
    }
}

internal static class ChatHubRoutes
{
    public static void MapChatHub(this WebApplication app)
    {
        foreach (var prefix in new[] { "signalr", "signalr/signalr" })
            app.Map(prefix + "/{action}", (RequestDelegate)(ctx => ctx.RequestServices.GetRequiredService<ChatHub>().Handle(ctx)));
    }
}
