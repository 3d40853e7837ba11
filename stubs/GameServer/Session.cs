// Part of the game server stand-in: what keeps a session fed. The subscription channels (one per subscribed uri and
// its world, group or segment), the heartbeat pushed on each socket, the chat relay (a message sent to a chat is
// pushed to that chat's subscribers), the world polls of the fallback loops, and the loopback admin paths that
// stand for the server's own events (a new notice) and for a dropped subscription socket.
using System.Text.Json.Nodes;

public partial class Game
{
    int nextChatId = 1;
    int nextNoticeId = 1;
    bool socketsOpen = true;

    public bool SocketsOpen
    {
        get { lock (gate) return socketsOpen; }
    }

    void AddSessionRoutes()
    {
        routes["game/auth/resume_connection"] = Resume;
        routes["game/message/send_global_message"] = SendGlobalMessage;
        routes["game/message/send_group_chat"] = SendGroupChat;
        routes["game/world/poll_world_state_by_segments"] = PollWorldState;
    }

    /// <summary>
    /// A resume answers as a login does (same access token) and carries the notices newer than the client's
    /// notices_last_id, which its notice store takes from the "notices" key.
    /// </summary>
    JsonObject Resume(Call call)
    {
        var packet = LoginPacket(call.user, call.Int("version", -1));
        packet["notices"] = NoticesAfter(call.state, call.Int("notices_last_id", 0));
        return packet;
    }

    /// <summary>
    /// The channel a subscription names: the uri's last part, then the user (notices, mails), the world
    /// (global_message) or the group (group_chat). Segments are one channel each ("segment/WORLD/SEGMENT").
    /// </summary>
    static List<string> Channels(Subscriber subscriber, string uri, JsonObject query)
    {
        var name = uri.Trim('/').Split('/').Last();
        switch (name)
        {
            case "notices":
            case "mails":
                return new List<string> { $"{name}/{subscriber.user["userId"]}" };
            case "global_message":
                return new List<string> { $"{name}/{Number(query, "world_id")}" };
            case "group_chat":
                return new List<string> { $"{name}/{Number(query, "group_id")}" };
            case "segment":
                var world = Number(query, "world_id");
                var ids = query["segment_ids"] is JsonArray list ? list.Select(id => id?.ToString()).ToList() : new List<string> { Number(query, "segment_id") };
                return ids.Where(id => !string.IsNullOrEmpty(id)).Select(id => $"segment/{world}/{id}").ToList();
            default:
                return new List<string> { name };
        }
    }

    static string Number(JsonObject query, string key) => query[key] is JsonArray list ? list[0]?.ToString() : query[key]?.ToString();

    public (int, JsonObject) Subscription(Subscriber subscriber, string uri, JsonObject query, bool subscribe)
    {
        lock (gate)
        {
            if (subscriber.user == null)
            {
                return (401, new JsonObject { ["exception"] = "Not logged in" });
            }
            var channels = Channels(subscriber, uri, query);
            // A segment request with "replace" names the whole set: the socket's other segments are dropped.
            if (query["replace"]?.ToString().ToLowerInvariant() == "true")
            {
                subscriber.channels.RemoveWhere(c => c.StartsWith("segment/"));
            }
            foreach (var channel in channels)
            {
                if (subscribe)
                {
                    subscriber.channels.Add(channel);
                }
                else
                {
                    subscriber.channels.Remove(channel);
                }
            }
            return (200, new JsonObject { ["success"] = true, ["channels"] = new JsonArray(channels.Select(c => (JsonNode)c).ToArray()) });
        }
    }

    /// <summary>Pushes a DATA message to every socket subscribed to the channel (of the players that the filter lets through).</summary>
    public int Push(string channel, JsonObject payload, Func<JsonObject, bool> toPlayer = null)
    {
        lock (gate)
        {
            var to = subscribers.Where(s => s.channels.Contains(channel) && (toPlayer == null || toPlayer(states[s.user["userId"].ToString()]))).ToList();
            foreach (var subscriber in to)
            {
                _ = subscriber.Send(Subscriber.DATA, payload.DeepClone().AsObject());
            }
            return to.Count;
        }
    }

    JsonObject ChatMessage(Call call)
    {
        return new JsonObject
        {
            ["id"] = nextChatId++,
            ["userId"] = call.user["userId"].DeepClone(),
            ["username"] = call.user["username"]?.DeepClone(),
            ["message"] = call.Text("message") ?? "",
            ["timestamp"] = Now(),
            ["active"] = true,
        };
    }

    /// <summary>The world chat is shared: every player's chat slice gets the message, and the world's subscribers get it pushed.</summary>
    JsonObject SendGlobalMessage(Call call)
    {
        var message = ChatMessage(call);
        message["type"] = 0;
        message["region"] = 0;
        var sender = call.user["userId"].GetValue<int>();
        foreach (var state in states.Values.Where(s => !Blocked(s, sender)))
        {
            Append(state, "globalMessages", message);
        }
        var world = call.state["world"]?["worldId"]?.ToString() ?? "0";
        Push($"global_message/{world}", new JsonObject { ["global_messages"] = new JsonArray(message.DeepClone()) }, s => !Blocked(s, sender));
        return message;
    }

    JsonObject SendGroupChat(Call call)
    {
        var group = call.Int("group_id");
        var message = ChatMessage(call);
        var sender = call.user["userId"].GetValue<int>();
        foreach (var state in GroupStates(group).Where(s => !Blocked(s, sender)))
        {
            Append(state, "groupChats", message);
        }
        Push($"group_chat/{group}", new JsonObject { ["group_chats"] = new JsonArray(message.DeepClone()) }, s => !Blocked(s, sender));
        return message;
    }

    static void Append(JsonObject state, string field, JsonObject item)
    {
        if (state[field] is not JsonArray list)
        {
            state[field] = list = new JsonArray();
        }
        list.Add(item.DeepClone());
    }

    /// <summary>
    /// The world state of the asked segments: the realm's sites and activities that lie in them and the marches headed
    /// there (Realm.cs), each segment named, and the player's own marches.
    /// </summary>
    JsonObject PollWorldState(Call call)
    {
        var world = call.state["world"];
        var asked = (call.query["segment_ids"] is JsonArray list ? list.Select(n => n?.ToString()) : (call.Text("segment_ids") ?? "").Split(',', ' ', '[', ']'))
            .Where(id => !string.IsNullOrEmpty(id)).ToHashSet();
        var sites = new JsonObject();
        var activities = new JsonObject();
        var marches = new JsonObject();
        var segments = new JsonObject();
        foreach (var id in asked)
        {
            segments[id] = new JsonObject();
        }
        foreach (var (all, found) in new[] { ("sites", sites), ("activities", activities), ("marches", marches) })
        {
            if (world == null)
            {
                continue;
            }
            int size = world["segmentSize"].GetValue<int>(), columns = world["width"].GetValue<int>() / size;
            foreach (var item in World(all))
            {
                var segment = (Int(item.Value["y"] ?? item.Value["destinationY"]) / size) * columns + Int(item.Value["x"] ?? item.Value["destinationX"]) / size;
                if (asked.Contains(segment.ToString()))
                {
                    found[item.Key] = item.Value.DeepClone();
                }
            }
        }
        var answer = WorldAnswer(call, marches);
        answer["world_state"]["sites"] = sites;
        answer["world_state"]["activities"] = activities;
        answer["world_state"]["segments"] = segments;
        return answer;
    }

    /// <summary>
    /// A notice the server makes (a report, a message from the game's team): kept in the player's state, where the
    /// notice poll finds it, and pushed to the player's notice channel. Answers how many sockets got it.
    /// </summary>
    public JsonObject AddNotice(string username, string text, int type)
    {
        lock (gate)
        {
            var user = users.FirstOrDefault(u => string.Equals(u["username"]?.ToString(), username, StringComparison.OrdinalIgnoreCase) || u["userId"]?.ToString() == username);
            if (user == null)
            {
                throw new GameError(404, $"No user {username}");
            }
            var notice = new JsonObject { ["id"] = 0, ["type"] = type, ["timestamp"] = 0, ["data"] = new JsonObject { ["message"] = text } };
            var pushed = AddNotice(states[user["userId"].ToString()], user["userId"].ToString(), notice);
            return new JsonObject { ["notice"] = notice.DeepClone(), ["pushed"] = pushed };
        }
    }

    /// <summary>A notice (its id and time given here) kept in the player's state and pushed to the player's notice channel: how many sockets got it.</summary>
    int AddNotice(JsonObject state, string userId, JsonObject notice)
    {
        var notices = state["notices"] as JsonArray;
        var id = Math.Max(nextNoticeId, (notices?.Select(n => n?["id"]?.GetValue<int>() ?? 0).DefaultIfEmpty(0).Max() ?? 0) + 1);
        nextNoticeId = id + 1;
        notice["id"] = id;
        notice["timestamp"] = Now();
        Append(state, "notices", notice);
        return Push($"notices/{userId}", new JsonObject { ["notices"] = new JsonArray(notice.DeepClone()) });
    }

    /// <summary>Closes every subscription socket and refuses new ones (open = false), or takes them again.</summary>
    public JsonObject SetSockets(bool open)
    {
        List<Subscriber> dropped;
        lock (gate)
        {
            socketsOpen = open;
            dropped = open ? new List<Subscriber>() : subscribers.ToList();
        }
        foreach (var subscriber in dropped)
        {
            subscriber.Drop();
        }
        return new JsonObject { ["open"] = open, ["dropped"] = dropped.Count };
    }
}
