// Stands in for the web site's classic ASP.NET SignalR 2 endpoint (/signalr) and its PhotoReviewHub: negotiate, connect and reconnect (server-sent events or long polling), start, poll, abort and keep-alive, pushing hub messages to every client.
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Channels;

namespace WebSite;

public class ReviewHub
{
    public const string HubName = "PhotoReviewHub";
    static readonly TimeSpan KeepAlive = TimeSpan.FromSeconds(10);
    static readonly TimeSpan PollTimeout = TimeSpan.FromSeconds(30);

    class Connection
    {
        public readonly Channel<string> Messages = Channel.CreateUnbounded<string>();
        public readonly CancellationTokenSource Closed = new();
        public int ActiveRequests;
        public DateTime LastSeen = DateTime.UtcNow;
    }

    readonly ConcurrentDictionary<string, Connection> _connections = new();
    long _messageId;
    CancellationToken _stopping;

    /// <summary>Sends a hub method call, {"C":id,"M":[{"H":hub,"M":method,"A":args}]}, to every connected client.</summary>
    public void Send(string method, params object[] args)
    {
        var message = new JsonObject
        {
            ["C"] = "d-" + Interlocked.Increment(ref _messageId),
            ["M"] = new JsonArray(new JsonObject { ["H"] = HubName, ["M"] = method, ["A"] = JsonSerializer.SerializeToNode(args) }),
        }.ToJsonString(JobStore.Plain);

        foreach (var (token, connection) in _connections)
        {
            // A client that went away without aborting is dropped once it has been silent a minute.
            if (connection.ActiveRequests == 0 && DateTime.UtcNow - connection.LastSeen > TimeSpan.FromMinutes(1))
            {
                _connections.TryRemove(token, out _);
            }
            else
            {
                connection.Messages.Writer.TryWrite(message);
            }
        }
    }

    public void Map(IEndpointRouteBuilder app)
    {
        // Open streams and polls end when the site stops, so it stops at once.
        _stopping = app.ServiceProvider.GetRequiredService<IHostApplicationLifetime>().ApplicationStopping;
        app.MapGet("/signalr/negotiate", (HttpRequest request) =>
        {
            var id = Guid.NewGuid().ToString();
            _connections[id] = new Connection();
            return Results.Json(new
            {
                Url = "/signalr",
                ConnectionToken = id,
                ConnectionId = id,
                KeepAliveTimeout = 20.0,
                DisconnectTimeout = 30.0,
                ConnectionTimeout = PollTimeout.TotalSeconds,
                // This stand-in has no WebSockets transport, so the client goes on to server-sent events.
                TryWebSockets = false,
                ProtocolVersion = request.Query["clientProtocol"].FirstOrDefault() ?? "1.5",
                TransportConnectTimeout = 5.0,
                LongPollDelay = 0.0,
            }, new JsonSerializerOptions());
        });

        // Server-sent events connect with GET, long polling with POST.
        app.MapMethods("/signalr/connect", new[] { "GET", "POST" }, (HttpContext context) => Receive(context, initialize: true));
        app.MapMethods("/signalr/reconnect", new[] { "GET", "POST" }, (HttpContext context) => Receive(context, initialize: false));
        app.MapMethods("/signalr/poll", new[] { "GET", "POST" }, (HttpContext context) => Receive(context, initialize: false));
        app.MapMethods("/signalr/start", new[] { "GET", "POST" }, () => Results.Text("{\"Response\":\"started\"}", "application/json"));
        app.MapPost("/signalr/abort", (HttpRequest request) =>
        {
            // The client's stop waits for its open stream or poll to end.
            if (_connections.TryRemove(request.Query["connectionToken"].FirstOrDefault() ?? "", out var connection))
            {
                connection.Closed.Cancel();
            }
            return Results.Ok();
        });
    }

    /// <summary>
    /// Server-sent events: one open stream with "data: initialized", the init message (S=1) on
    /// connect, then messages and "{}" keep-alives. Long polling: connect answers the init message
    /// at once; each poll waits for messages.
    /// </summary>
    async Task Receive(HttpContext context, bool initialize)
    {
        var token = context.Request.Query["connectionToken"].FirstOrDefault() ?? "";
        var connection = _connections.GetOrAdd(token, _ => new Connection());
        using var ended = CancellationTokenSource.CreateLinkedTokenSource(context.RequestAborted, connection.Closed.Token, _stopping);
        var aborted = ended.Token;
        Interlocked.Increment(ref connection.ActiveRequests);
        try
        {
            if (context.Request.Query["transport"] == "serverSentEvents")
            {
                context.Response.ContentType = "text/event-stream";
                context.Response.Headers.CacheControl = "no-cache";
                await Write(context, "data: initialized\n\n");
                if (initialize)
                {
                    await Write(context, $"data: {{\"C\":\"d-{Interlocked.Read(ref _messageId)}\",\"S\":1,\"M\":[]}}\n\n");
                }
                while (!aborted.IsCancellationRequested)
                {
                    var message = await Next(connection, KeepAlive, aborted);
                    await Write(context, $"data: {message ?? "{}"}\n\n");
                    connection.LastSeen = DateTime.UtcNow;
                }
            }
            else
            {
                context.Response.ContentType = "application/json";
                var message = initialize
                    ? $"{{\"C\":\"d-{Interlocked.Read(ref _messageId)}\",\"S\":1,\"M\":[]}}"
                    : await Next(connection, PollTimeout, aborted) ?? "{\"M\":[]}";
                await context.Response.WriteAsync(message, context.RequestAborted);
            }
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            connection.LastSeen = DateTime.UtcNow;
            Interlocked.Decrement(ref connection.ActiveRequests);
        }
    }

    static async Task Write(HttpContext context, string text)
    {
        await context.Response.WriteAsync(text, context.RequestAborted);
        await context.Response.Body.FlushAsync(context.RequestAborted);
    }

    /// <summary>The next queued message, or null when none came within the wait.</summary>
    static async Task<string> Next(Connection connection, TimeSpan wait, CancellationToken aborted)
    {
        if (connection.Messages.Reader.TryRead(out var queued)) return queued;
        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(aborted);
        timeout.CancelAfter(wait);
        try
        {
            await connection.Messages.Reader.WaitToReadAsync(timeout.Token);
        }
        catch (OperationCanceledException) when (!aborted.IsCancellationRequested)
        {
            return null;
        }
        return connection.Messages.Reader.TryRead(out var message) ? message : null;
    }
}
