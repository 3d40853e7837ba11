// Part of the game server stand-in: one subscription WebSocket. Takes SUBSCRIBE, UNSUBSCRIBE and POST requests
// ({"id", "uri", "method", "query"}), answers each as a RESPONSE message and receives the DATA messages pushed to
// the channels it subscribed to.
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;

public class Subscriber
{
    // The message types of the client's RemoteClient (SubscriptionDataType).
    public const int DATA = 1;
    public const int RESPONSE = 2;
    const int HEARTBEAT_SECONDS = 10;

    readonly Game game;
    readonly WebSocket socket;
    readonly SemaphoreSlim sending = new SemaphoreSlim(1, 1);
    readonly string authorization;
    readonly CancellationTokenSource stopped = new CancellationTokenSource();
    public readonly HashSet<string> channels = new HashSet<string>();
    public JsonObject user;

    public Subscriber(Game game, WebSocket socket, string authorization)
    {
        this.game = game;
        this.socket = socket;
        this.authorization = authorization;
    }

    public async Task Run()
    {
        game.Connected(this, authorization);
        _ = Heartbeat();
        try
        {
            var buffer = new byte[64 * 1024];
            while (socket.State == WebSocketState.Open)
            {
                var text = new StringBuilder();
                WebSocketReceiveResult result;
                do
                {
                    result = await socket.ReceiveAsync(buffer, stopped.Token);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                        return;
                    }
                    text.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                } while (!result.EndOfMessage);
                await Receive(JsonNode.Parse(text.ToString()) as JsonObject);
            }
        }
        catch (WebSocketException)
        {
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            stopped.Cancel();
            game.Disconnected(this);
        }
    }

    /// <summary>
    /// "server_time" pushed every HEARTBEAT_SECONDS: the subscription channel's heart-beat that the client's
    /// connectivity store watches.
    /// </summary>
    async Task Heartbeat()
    {
        try
        {
            while (!stopped.IsCancellationRequested)
            {
                await Task.Delay(TimeSpan.FromSeconds(HEARTBEAT_SECONDS), stopped.Token);
                await Send(DATA, new JsonObject { ["server_time"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() });
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    /// <summary>Cuts the connection, as a dropped network does: the socket is aborted, not closed.</summary>
    public void Drop()
    {
        stopped.Cancel();
        socket.Abort();
    }

    async Task Receive(JsonObject request)
    {
        var id = request["id"]?.GetValue<int>() ?? -1;
        var uri = (request["uri"]?.GetValue<string>() ?? "").Trim('/');
        var method = request["method"]?.GetValue<string>() ?? "POST";
        var query = request["query"] as JsonObject ?? new JsonObject();
        int status;
        JsonObject response;
        if (method == "SUBSCRIBE" || method == "UNSUBSCRIBE")
        {
            (status, response) = game.Subscription(this, uri, query, method == "SUBSCRIBE");
        }
        else
        {
            (status, response) = game.Handle(uri, query, null, this);
        }
        Console.WriteLine($"WS {method} {uri} {status}");
        await Send(RESPONSE, new JsonObject { ["id"] = id, ["status_code"] = status, ["response"] = response });
    }

    public async Task Send(int type, JsonObject payload)
    {
        var bytes = Encoding.UTF8.GetBytes(new JsonObject { ["type"] = type, ["payload"] = payload }.ToJsonString());
        await sending.WaitAsync();
        try
        {
            if (socket.State == WebSocketState.Open)
            {
                await socket.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None);
            }
        }
        catch (WebSocketException)
        {
        }
        finally
        {
            sending.Release();
        }
    }
}
