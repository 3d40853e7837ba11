// Part of the game server stand-in: the realm's paths. Bookmarks; marches sent from the player's city to a site, their
// troops taken from the city's pool and their time from the distance and the config's march speed; a march that arrives
// does what its type does (a scout or an attack leaves a report, a gathering or resource march hands its load over, a
// reinforcement stays until recalled) and comes back, and one that is back gives its troops to the city again.
// Recalls, speed-ups (paid in points) and the clan's rallies. Every world answer is computed after bringing the
// player's marches up to the present.
using System.Text.Json.Nodes;

public partial class Game
{
    const int OFFENSIVE = 300, DEFENSIVE = 301, GATHERING = 302, SCOUTING = 303, RESOURCE = 304, RALLY_JOIN = 306;
    const int PLAYER_SITE = 100, SITE_MODEL = 1, ACTIVITY_MODEL = 2, SPEEDED_UP = 1;
    int nextBookmarkId = 1;
    int nextMarchId = 1;
    int nextReportId = 1;

    void AddRealmRoutes()
    {
        routes["game/world/create_bookmark"] = CreateBookmark;
        routes["game/world/delete_bookmark"] = call =>
        {
            Slice(call.state, "bookmarks").Remove(call.Text("bookmark_id") ?? "");
            return Slices(call, ("bookmarks", "bookmarks"));
        };
        routes["game/world/send_user_offensive_march"] = call => SendMarch(call, OFFENSIVE);
        routes["game/world/send_user_defensive_march"] = call => SendMarch(call, DEFENSIVE);
        routes["game/world/send_user_gathering_march"] = call => SendMarch(call, GATHERING);
        routes["game/world/send_user_scouting_march"] = call => SendMarch(call, SCOUTING);
        routes["game/world/send_user_resource_march"] = call => SendMarch(call, RESOURCE);
        routes["game/world/send_user_rally_join_march"] = call => SendMarch(call, RALLY_JOIN);
        routes["game/world/recall_user_march"] = RecallMarch;
        routes["game/points/buy_march_speedup"] = SpeedupMarch;
        routes["game/world/get_user_march"] = call => WorldAnswer(call, Marches(call.state).Where(m => m.Key == Key(call.Int("march_type"), call.Int("march_id"))));
        routes["game/world/get_user_activity"] = call =>
        {
            var answer = WorldAnswer(call, new KeyValuePair<string, JsonNode>[0]);
            var key = Key(call.Int("activity_type"), call.Int("activity_id"));
            answer["world_state"]["activities"] = new JsonObject { [key] = Slice(Slice(call.state, "worldState"), "activities")[key]?.DeepClone() };
            return answer;
        };
        routes["game/poll/world_user_state"] = call => WorldAnswer(call, OwnMarches(call));
        // The clan's rallies: the rally activities of the player's clan and the marches in them.
        routes["game/world/poll_clan_rally_state"] = call =>
        {
            var group = call.state["groupInfo"]?["groupId"]?.ToString();
            var rallies = Slice(Slice(call.state, "worldState"), "activities").Where(a => a.Value["ownerGroupId"]?.ToString() == group && group != null).ToList();
            var answer = WorldAnswer(call, Marches(call.state).Where(m => rallies.Any(a => m.Value["stationingObjectId"]?.ToString() == a.Value["objectId"]?.ToString())));
            answer["world_state"]["activities"] = new JsonObject(rallies.Select(a => KeyValuePair.Create(a.Key, a.Value.DeepClone())));
            return answer;
        };
    }

    static JsonObject Slice(JsonObject parent, string field)
    {
        if (parent[field] is not JsonObject slice)
        {
            parent[field] = slice = new JsonObject();
        }
        return slice;
    }

    static string Key(int type, int id) => $"({type}, {id})";

    static JsonObject Marches(JsonObject state) => Slice(Slice(state, "worldState"), "marches");

    static IEnumerable<KeyValuePair<string, JsonNode>> OwnMarches(Call call) =>
        Marches(call.state).Where(m => m.Value["ownerUserId"]?.ToString() == call.user["userId"].ToString());

    /// <summary>A bookmark of the asked place; a place pinned before and a full list (the config's slots) are refused.</summary>
    JsonObject CreateBookmark(Call call)
    {
        var bookmarks = Slice(call.state, "bookmarks");
        int x = call.Int("x"), y = call.Int("y");
        if (bookmarks.Any(b => b.Value["x"].GetValue<int>() == x && b.Value["y"].GetValue<int>() == y))
        {
            throw new GameError(400, $"A pin already exists for X: {x} Y: {y}.");
        }
        if (bookmarks.Count >= (config["game"]["maxBookmarkSlots"]?.GetValue<int>() ?? 10))
        {
            throw new GameError(400, "All your pin slots are used.");
        }
        var id = Math.Max(nextBookmarkId, bookmarks.Select(b => int.Parse(b.Key)).DefaultIfEmpty(0).Max() + 1);
        nextBookmarkId = id + 1;
        bookmarks[id.ToString()] = new JsonObject { ["bookmarkId"] = id, ["x"] = x, ["y"] = y, ["name"] = call.Text("name") ?? "", ["bookmarkType"] = call.Int("bookmark_type", 0) };
        return Slices(call, ("bookmarks", "bookmarks"));
    }

    static JsonObject CitySite(Call call) =>
        Slice(Slice(call.state, "worldState"), "sites")[Key(PLAYER_SITE, call.user["userId"].GetValue<int>())]?.AsObject() ?? throw new GameError(400, "Your city is not on the realm.");

    double MarchSeconds(int fromX, int fromY, int toX, int toY) =>
        Math.Sqrt((toX - fromX) * (toX - fromX) + (toY - fromY) * (toY - fromY)) / (config["game"]["marchSpeedBase"]?.GetValue<double>() ?? 1.0);

    /// <summary>
    /// A march from the player's city to the target: the troops asked leave the city's pool for the march's own pool,
    /// a rally's leader waits for the rally time before it sets out, and a resource march takes its load from the
    /// player's resources.
    /// </summary>
    JsonObject SendMarch(Call call, int type)
    {
        var city = CitySite(call);
        var troops = JsonNode.Parse(call.Text("troops") ?? "{}").AsObject();
        var pool = CityTroops(call.state);
        if (type != SCOUTING && type != RESOURCE && troops.Sum(t => t.Value.GetValue<long>()) <= 0)
        {
            throw new GameError(400, "A march needs troops.");
        }
        foreach (var troop in troops)
        {
            var left = (pool[troop.Key]?.GetValue<long>() ?? 0) - troop.Value.GetValue<long>();
            if (left < 0)
            {
                throw new GameError(400, "Not enough troops in your city.");
            }
            pool[troop.Key] = left;
        }
        var load = new JsonObject();
        for (int i = 1; i <= 4; i++)
        {
            var amount = call.Int("res" + i, 0);
            var resource = call.state["resources"]?[i.ToString()];
            if (amount > 0 && resource != null)
            {
                resource["amount"] = Math.Max(0, Num(resource["amount"]) - amount);
                load[i.ToString()] = amount;
            }
        }
        var id = nextMarchId++;
        int x = call.Int("target_x"), y = call.Int("target_y"), now = (int)Now();
        var target = Slice(Slice(call.state, "worldState"), "sites").Select(s => s.Value).FirstOrDefault(s => s["x"].GetValue<int>() == x && s["y"].GetValue<int>() == y);
        var rally = call.Int("rally_duration", 0);
        var activity = call.Text("combat_instance_id") ?? "";
        var departure = now + rally + call.Int("departure_delay", 0);
        var arrival = departure + (int)Math.Ceiling(MarchSeconds(city["x"].GetValue<int>(), city["y"].GetValue<int>(), x, y));
        var march = new JsonObject
        {
            ["worldId"] = city["worldId"]?.DeepClone(), ["objectType"] = type, ["objectId"] = id,
            ["ownerUserId"] = call.user["userId"].DeepClone(), ["ownerUsername"] = call.user["username"]?.DeepClone(),
            ["ownerGroupId"] = call.state["groupInfo"]?["groupId"]?.DeepClone(), ["name"] = call.user["username"]?.DeepClone(),
            ["description"] = $"{target?["name"] ?? ""},{target?["ownerGroupId"]},,{activity},",
            ["level"] = rally > 0 ? 2 : 1, ["size"] = troops.Sum(t => t.Value.GetValue<long>()),
            ["sourceX"] = city["x"].DeepClone(), ["sourceY"] = city["y"].DeepClone(), ["destinationX"] = x, ["destinationY"] = y,
            ["sourceTime"] = now, ["departureTime"] = departure, ["arrivalTime"] = arrival, ["destinationTime"] = arrival,
            ["speed"] = config["game"]["marchSpeedBase"]?.GetValue<double>() ?? 1.0,
            ["sourceSiteObjectType"] = PLAYER_SITE, ["sourceSiteObjectId"] = call.user["userId"].DeepClone(),
            ["destinationSiteObjectType"] = call.Int("target_type", target?["objectType"]?.GetValue<int>() ?? 0),
            ["destinationSiteObjectId"] = call.Int("target_id", target?["objectId"]?.GetValue<int>() ?? 0),
            ["troops"] = troops, ["load"] = load, ["timestamp"] = now,
        };
        if (activity.Length > 0)
        {
            march["targetActivityId"] = int.Parse(activity);
        }
        Marches(call.state)[Key(type, id)] = march;
        var answer = WorldAnswer(call, new[] { KeyValuePair.Create(Key(type, id), (JsonNode)march) });
        answer["request_march_type"] = type;
        answer["request_march_id"] = id;
        answer["requestMarchType"] = type;
        answer["requestMarchId"] = id;
        return answer;
    }

    static JsonObject CityTroops(JsonObject state) => Slice(Slice(Slice(Slice(state, "userTroops"), "0"), "1"), "amount");

    /// <summary>A march called back turns round where it is now (a reinforcement, from the place it stands in).</summary>
    JsonObject RecallMarch(Call call)
    {
        var march = Marches(call.state)[Key(call.Int("march_type"), call.Int("march_id"))]?.AsObject() ?? throw new GameError(404, "No such march.");
        if (Returning(march))
        {
            throw new GameError(400, "The march is already returning.");
        }
        var now = Now();
        int sx = march["sourceX"].GetValue<int>(), sy = march["sourceY"].GetValue<int>(), dx = march["destinationX"].GetValue<int>(), dy = march["destinationY"].GetValue<int>();
        int start = march["departureTime"].GetValue<int>(), end = march["destinationTime"].GetValue<int>();
        var progress = end > start ? Math.Clamp((now - start) / (double)(end - start), 0, 1) : 1;
        march["destinationX"] = (int)Math.Round(sx + (dx - sx) * progress);
        march["destinationY"] = (int)Math.Round(sy + (dy - sy) * progress);
        TurnHome(call, march, now);
        return WorldAnswer(call, new[] { KeyValuePair.Create(Key(call.Int("march_type"), call.Int("march_id")), (JsonNode)march) });
    }

    /// <summary>The config's point price buys half the march's time left.</summary>
    JsonObject SpeedupMarch(Call call)
    {
        var key = Key(call.Int("march_type"), call.Int("march_id"));
        var march = Marches(call.state)[key]?.AsObject() ?? throw new GameError(404, "No such march.");
        var pricing = config["game"]["pricing"];
        var cost = (march["level"]?.GetValue<int>() == 2 ? pricing?["rallyMarchSpeedupPointCost"] : pricing?["marchSpeedupPointCost"])?.GetValue<int>() ?? 10;
        var points = call.state["bankAccounts"]?["2"]?.GetValue<int>() ?? 0;
        if (points < cost)
        {
            throw new GameError(400, "Not enough points.");
        }
        call.state["bankAccounts"]["2"] = points - cost;
        var now = (int)Now();
        var end = march["destinationTime"].GetValue<int>();
        march["destinationTime"] = march["arrivalTime"] = now + Math.Max(0, end - now) / 2;
        march["state"] = SPEEDED_UP;
        march["stateExpiryTime"] = march["destinationTime"].DeepClone();
        var answer = WorldAnswer(call, new[] { KeyValuePair.Create(key, (JsonNode)march) });
        answer["bank_accounts"] = call.state["bankAccounts"].DeepClone();
        answer["worldState"] = answer["world_state"].DeepClone();
        answer["requestMarchType"] = call.Int("march_type");
        answer["requestMarchId"] = call.Int("march_id");
        return answer;
    }

    static bool Returning(JsonObject march) =>
        march["destinationSiteObjectType"]?.GetValue<int>() == PLAYER_SITE && march["destinationSiteObjectId"]?.ToString() == march["ownerUserId"]?.ToString();

    void TurnHome(Call call, JsonObject march, long now)
    {
        var city = CitySite(call);
        march["sourceX"] = march["destinationX"].DeepClone();
        march["sourceY"] = march["destinationY"].DeepClone();
        march["destinationX"] = city["x"].DeepClone();
        march["destinationY"] = city["y"].DeepClone();
        march["sourceSiteObjectType"] = march["destinationSiteObjectType"]?.DeepClone();
        march["sourceSiteObjectId"] = march["destinationSiteObjectId"]?.DeepClone();
        march["destinationSiteObjectType"] = PLAYER_SITE;
        march["destinationSiteObjectId"] = call.user["userId"].DeepClone();
        march.Remove("stationingModelType");
        march.Remove("stationingObjectType");
        march.Remove("stationingObjectId");
        march["state"] = null;
        march["sourceTime"] = march["departureTime"] = (int)now;
        march["destinationTime"] = march["arrivalTime"] = (int)(now + Math.Ceiling(MarchSeconds(march["sourceX"].GetValue<int>(), march["sourceY"].GetValue<int>(), city["x"].GetValue<int>(), city["y"].GetValue<int>())));
        march["timestamp"] = (int)now;
    }

    /// <summary>
    /// Brings the player's marches up to now: an outgoing march that arrived does its work and turns home (a
    /// reinforcement stays in the site, a rally member in the rally until the rally has set out); one that is home
    /// ends, its troops back in the city, and is listed once among the last marches.
    /// </summary>
    JsonObject AdvanceMarches(Call call)
    {
        var now = Now();
        var ended = new JsonObject();
        foreach (var (key, node) in OwnMarches(call).ToList())
        {
            var march = node.AsObject();
            if (march["destinationTime"].GetValue<int>() > now || march["stationingModelType"] != null && !RallyGone(call, march))
            {
                continue;
            }
            var type = march["objectType"].GetValue<int>();
            if (Returning(march))
            {
                var pool = CityTroops(call.state);
                foreach (var troop in march["troops"]?.AsObject() ?? new JsonObject())
                {
                    pool[troop.Key] = (pool[troop.Key]?.GetValue<long>() ?? 0) + troop.Value.GetValue<long>();
                }
                Marches(call.state).Remove(key);
                ended[key] = march;
            }
            else if (type == DEFENSIVE && march["stationingModelType"] == null)
            {
                march["stationingModelType"] = SITE_MODEL;
                march["stationingObjectType"] = march["destinationSiteObjectType"].DeepClone();
                march["stationingObjectId"] = march["destinationSiteObjectId"].DeepClone();
                march["timestamp"] = (int)now;
            }
            else if (type == RALLY_JOIN && march["stationingModelType"] == null)
            {
                march["stationingModelType"] = ACTIVITY_MODEL;
                march["stationingObjectType"] = 202;
                march["stationingObjectId"] = march["targetActivityId"]?.DeepClone();
                march["timestamp"] = (int)now;
            }
            else
            {
                Report(call, march, type, now);
                TurnHome(call, march, now);
            }
        }
        return ended;
    }

    /// <summary>A rally member's rally has set out once the rally activity's time is over (or it is gone).</summary>
    static bool RallyGone(Call call, JsonObject march)
    {
        if (march["stationingModelType"]?.GetValue<int>() != ACTIVITY_MODEL)
        {
            return false;
        }
        var rally = Slice(Slice(call.state, "worldState"), "activities").Select(a => a.Value).FirstOrDefault(a => a["objectId"]?.ToString() == march["stationingObjectId"]?.ToString());
        return rally == null || (rally["endTime"]?.GetValue<int>() ?? 0) <= Now();
    }

    /// <summary>
    /// What an arrived march leaves: a scout's report of the target, an attack's combat, a gathering's take of the
    /// node's resource, or a resource march's load handed to the target (kept in the march's description).
    /// </summary>
    void Report(Call call, JsonObject march, int type, long now)
    {
        var target = Slice(Slice(call.state, "worldState"), "sites")[Key(march["destinationSiteObjectType"].GetValue<int>(), march["destinationSiteObjectId"].GetValue<int>())];
        var id = nextReportId++;
        var common = new JsonObject
        {
            ["targetType"] = march["destinationSiteObjectType"].DeepClone(), ["targetId"] = march["destinationSiteObjectId"].DeepClone(),
            ["targetName"] = target?["name"]?.DeepClone(), ["x"] = march["destinationX"].DeepClone(), ["y"] = march["destinationY"].DeepClone(),
            ["timestamp"] = (int)now,
        };
        if (type == SCOUTING)
        {
            common["scoutInstanceId"] = id;
            common["power"] = target?["level"]?.GetValue<int>() * 100 ?? 0;
            Slice(call.state, "scoutResults")[id.ToString()] = common;
        }
        else if (type == OFFENSIVE)
        {
            common.Remove("targetType");
            common.Remove("targetId");
            common.Remove("targetName");
            common["combatInstanceId"] = id;
            common["attackerType"] = PLAYER_SITE;
            common["attackerId"] = call.user["userId"].DeepClone();
            common["attackerName"] = call.user["username"]?.DeepClone();
            common["defenderType"] = march["destinationSiteObjectType"].DeepClone();
            common["defenderId"] = march["destinationSiteObjectId"].DeepClone();
            common["defenderName"] = target?["name"]?.DeepClone();
            common["siteType"] = march["destinationSiteObjectType"].DeepClone();
            common["siteId"] = march["destinationSiteObjectId"].DeepClone();
            common["startTime"] = common["endTime"] = (int)now;
            common["rally"] = march["level"]?.GetValue<int>() == 2;
            common["completed"] = true;
            common["attackerSuccess"] = (march["size"]?.GetValue<long>() ?? 0) >= (target?["level"]?.GetValue<int>() ?? 0) * 10;
            Slice(call.state, "combats")[id.ToString()] = common;
        }
        else if (type == GATHERING && target?["level"] != null)
        {
            var node = techTree["resourceNodes"]?[target["level"].ToString()];
            var resource = call.state["resources"]?[node?["rewardId"]?.ToString() ?? ""];
            if (resource != null)
            {
                resource["amount"] = Num(resource["amount"]) + Num(node["amount"]);
            }
        }
    }

    /// <summary>
    /// A world_state answer (under the hook's key and the march packet's) with the given marches after bringing the
    /// player's marches up to now, the ended ones among the last marches, and the slices the arrivals changed.
    /// </summary>
    JsonObject WorldAnswer(Call call, IEnumerable<KeyValuePair<string, JsonNode>> marches)
    {
        var ended = AdvanceMarches(call);
        var shown = new JsonObject(marches.ToList().Where(m => !ended.ContainsKey(m.Key)).Select(m => KeyValuePair.Create(m.Key, m.Value.DeepClone())));
        foreach (var march in OwnMarches(call))
        {
            shown[march.Key] = march.Value.DeepClone();
        }
        var worldState = new JsonObject { ["marches"] = shown, ["lastMarches"] = ended.DeepClone() };
        var answer = Slices(call, ("user_troops", "userTroops"), ("resources", "resources"), ("combats", "combats"), ("scout_results", "scoutResults"));
        answer["world_state"] = worldState;
        answer["worldState"] = worldState.DeepClone();
        return answer;
    }
}
