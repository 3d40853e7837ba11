// Part of the game server stand-in: the player's state, kept in memory from the plain JSON files of data/, and the
// game/... paths that the client calls. Each answer carries the state slices that the client's response hooks read
// (top-level keys such as "user", "resources", "lands"), and the request's own values where the client reads them back.
using System.Text.Json.Nodes;

public class GameError : Exception
{
    public readonly int status;
    public readonly JsonObject fields;

    public GameError(int status, string message, JsonObject fields = null) : base(message)
    {
        this.status = status;
        this.fields = fields;
    }
}

public class Call
{
    public string path;
    public JsonObject query;
    public JsonObject user;
    public JsonObject state;
    public Subscriber subscriber;

    public string Text(string key) => query[key] is JsonArray list ? list[0]?.ToString() : query[key]?.ToString();
    public int Int(string key) => int.TryParse(Text(key), out var value) ? value : throw new GameError(400, $"Missing {key}");
    public int Int(string key, int fallback) => int.TryParse(Text(key), out var value) ? value : fallback;
}

public partial class Game
{
    readonly object gate = new object();
    readonly List<Subscriber> subscribers = new List<Subscriber>();
    readonly Dictionary<string, Func<Call, JsonObject>> routes = new Dictionary<string, Func<Call, JsonObject>>();
    readonly Dictionary<string, Func<Call, JsonObject>> openRoutes = new Dictionary<string, Func<Call, JsonObject>>();
    readonly JsonArray users;
    readonly JsonObject techTree;
    readonly JsonObject config;
    readonly JsonObject newGameState;
    readonly Dictionary<string, JsonObject> states = new Dictionary<string, JsonObject>();

    public Game(string dataDir)
    {
        JsonObject Load(string name) => JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, name + ".json"))).AsObject();
        users = Load("users")["users"].AsArray();
        techTree = Load("tech_tree");
        config = Load("config");
        newGameState = Load("new_game_state");
        foreach (var user in users.Where(u => File.Exists(Path.Combine(dataDir, "game_state_" + u["userId"] + ".json"))))
        {
            states[user["userId"].ToString()] = Load("game_state_" + user["userId"]);
        }
        // A player with no state file of its own (one that others only meet) starts as a new player does, its city
        // on a place the state files leave free.
        foreach (var user in users.Where(u => !states.ContainsKey(u["userId"].ToString())))
        {
            states[user["userId"].ToString()] = NewState(user.AsObject());
        }
        AddRoutes();
        AddAllyRoutes();
        AddClanRoutes(dataDir);
        AddSessionRoutes();
        AddQuestRoutes();
        AddReportRoutes();
        AddChatRoutes();
        AddNotificationRoutes();
        AddProfileRoutes(Load("users"));
        AddRealmRoutes();
        AddCityRoutes();
        AddResearchRoutes();
        AddTroopRoutes();
        AddDragonRoutes();
        AddStoreRoutes();
    }

    static long Now() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

    public (int, JsonObject) Handle(string path, JsonObject query, string authorization, Subscriber via)
    {
        path = path.Trim('/');
        lock (gate)
        {
            try
            {
                var call = new Call { path = path, query = query, subscriber = via };
                if (openRoutes.TryGetValue(path, out var open))
                {
                    return (200, WithTime(open(call)));
                }
                if (!routes.TryGetValue(path, out var route))
                {
                    throw new GameError(404, $"Unknown path {path}");
                }
                call.user = via != null ? via.user : UserByToken(authorization);
                if (call.user == null)
                {
                    throw new GameError(401, "Not logged in");
                }
                call.state = states[call.user["userId"].ToString()];
                return (200, WithTime(route(call)));
            }
            catch (GameError e)
            {
                var body = new JsonObject { ["exception"] = e.Message };
                foreach (var field in e.fields ?? new JsonObject())
                {
                    body[field.Key] = field.Value?.DeepClone();
                }
                return (e.status, body);
            }
        }
    }

    static JsonObject WithTime(JsonObject answer)
    {
        answer ??= new JsonObject();
        answer["server_time"] = Now();
        return answer;
    }

    JsonObject UserByToken(string authorization)
    {
        var token = authorization?.Split("id=").LastOrDefault();
        return string.IsNullOrEmpty(token) ? null : users.FirstOrDefault(u => AccessToken(u.AsObject()) == token)?.AsObject();
    }

    public void Connected(Subscriber subscriber, string authorization)
    {
        lock (gate)
        {
            subscriber.user = UserByToken(authorization);
            subscribers.Add(subscriber);
        }
    }

    public void Disconnected(Subscriber subscriber)
    {
        lock (gate)
        {
            subscribers.Remove(subscriber);
        }
    }
}
