// Part of the game server stand-in: the realm's paths. Bookmarks; marches sent from the player's city, their troops
// and dragons taken from the city and their time from the distance and the config's march speed. The realm is one
// world: each player's state holds its share (its city, marches and rallies, and the data file's sites), and a world
// answer reads them all, after bringing every player's marches up to the present. A march that arrives does what its
// type does: an attack fights (a report for both sides), a scout reports, a gathering gathers the node for as long as
// its load and the node's rate allow, a resource march hands its load over, a reinforcement stays until recalled, a
// rally member waits in the rally; then it comes back, and one that is home gives its troops, dragons and load to the
// city. Recalls, speed-ups (paid in points) and the clan's rallies (a combat at the target and the rally its members
// join at the leader's city).
using System.Text.Json.Nodes;

public partial class Game
{
    // Realm object types: the client's MarchType, SiteType and ActivityType.
    const int OFFENSIVE = 300, DEFENSIVE = 301, GATHERING = 302, SCOUTING = 303, RESOURCE = 304, RALLY_JOIN = 306;
    const int PLAYER_SITE = 100, PVE_SITE = 101, NODE_SITE = 102, COMBAT = 200, GATHERING_ACTIVITY = 201, RALLY = 202;
    // Where a march stands (WorldModelType), the speeded-up state (MarchState), a march's parts (RealmComponentType).
    const int SITE_MODEL = 1, ACTIVITY_MODEL = 2, SPEEDED_UP = 1, TROOP = 1, DRAGON = 3, LOAD = 4;
    // The notices (NoticeType) that arrivals leave.
    const int COMBAT_NOTICE = 2, SCOUT_NOTICE = 3, GATHERING_NOTICE = 5, RESOURCES_NOTICE = 9;
    int nextBookmarkId = 1;
    int nextMarchId = 1;
    // Activities and reports share one count, above the data files' report ids: a rally's combat is reported by its id.
    int nextWorldId = 1000;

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
        // The march dialog's ally bonus: the totals of the allies the player holds.
        routes["game/ally/get_ally_stats_info"] = call => new JsonObject { ["ally_stats_info"] = AllyStats(Id(call.user)) };
        // A march is among the player's own marches, or among the last ones once it is home.
        routes["game/world/get_user_march"] = call => WorldAnswer(call);
        routes["game/poll/world_user_state"] = call => WorldAnswer(call);
        routes["game/world/get_user_activity"] = call =>
        {
            var key = Key(call.Int("activity_type"), call.Int("activity_id"));
            // The activity as it is now (gone once it ended).
            AdvanceWorld();
            return WorldAnswer(call, activities: new[] { KeyValuePair.Create(key, World("activities").FirstOrDefault(a => a.Key == key).Value) });
        };
        routes["game/world/get_small_pve"] = call =>
        {
            var site = Site(PVE_SITE, call.Int("pve_instance_id"));
            var answer = WorldAnswer(call, sites: new[] { KeyValuePair.Create(Key(PVE_SITE, call.Int("pve_instance_id")), (JsonNode)site) });
            answer["pveInstance"] = new JsonObject { ["pveId"] = site["level"]?.DeepClone(), ["instanceId"] = site["objectId"].DeepClone(), ["hitpoints"] = techTree["pves"][site["level"].ToString()]?["hitpoints"]?.DeepClone() };
            return answer;
        };
        routes["game/world/get_resource_node_instance"] = call =>
        {
            var site = Site(NODE_SITE, call.Int("resource_node_instance_id"));
            var node = techTree["resourceNodes"][site["level"].ToString()];
            var answer = WorldAnswer(call, sites: new[] { KeyValuePair.Create(Key(NODE_SITE, call.Int("resource_node_instance_id")), (JsonNode)site) });
            answer["resourceNodeInstance"] = new JsonObject
            {
                ["resourceNodeId"] = site["level"].DeepClone(), ["instanceId"] = site["objectId"].DeepClone(), ["rewardType"] = node["rewardType"].DeepClone(),
                ["rewardId"] = node["rewardId"].DeepClone(), ["amount"] = site["size"]?.DeepClone(),
            };
            return answer;
        };
        // The clan's rallies wherever they are on the realm: their combats and rallies, and the marches in them.
        routes["game/world/poll_clan_rally_state"] = call =>
        {
            var group = call.state["groupInfo"]?["groupId"]?.ToString();
            var rallies = World("activities").Where(a => group != null && a.Value["ownerGroupId"]?.ToString() == group && (Int(a.Value["objectType"]) is COMBAT or RALLY)).ToList();
            var ids = rallies.Select(a => a.Value["objectId"].ToString()).ToHashSet();
            return WorldAnswer(call, World("marches").Where(m => ids.Contains(Description(m.Value, 3))), rallies);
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

    static JsonObject WorldOf(JsonObject state, string kind) => Slice(Slice(state, "worldState"), kind);

    static JsonObject Marches(JsonObject state) => WorldOf(state, "marches");

    /// <summary>The realm's objects of a kind ("sites", "activities", "marches") in every player's share; the first copy of a key counts.</summary>
    IEnumerable<KeyValuePair<string, JsonNode>> World(string kind) => states.Values.SelectMany(s => WorldOf(s, kind)).DistinctBy(o => o.Key).ToList();

    JsonObject Site(int type, int id) => World("sites").FirstOrDefault(s => s.Key == Key(type, id)).Value?.AsObject() ?? throw new GameError(404, $"No site {Key(type, id)}");

    JsonObject CitySite(JsonNode userId) => Site(PLAYER_SITE, Int(userId));

    /// <summary>
    /// A free place for a new city on the island of the game's realm map (land at x 20 to 29, y 44 to 53), from its
    /// northern row down: no site of the realm stands there, nor one of a data file user's own state.
    /// </summary>
    (int x, int y) FreePlace()
    {
        var taken = World("sites").Select(s => s.Value)
            .Concat(users.SelectMany(u => (u["state"]?["worldState"]?["sites"] as JsonObject ?? new JsonObject()).Select(s => s.Value)))
            .Select(s => (Int(s["x"]), Int(s["y"]))).ToHashSet();
        return Enumerable.Range(44, 10).Reverse().SelectMany(y => Enumerable.Range(20, 10).Select(x => (x, y))).First(place => !taken.Contains(place));
    }

    JsonObject StateOf(JsonNode userId) => states[userId.ToString()];

    /// <summary>A field of a march's description: target name, target clan id and tag, activity id, activity leader id.</summary>
    static string Description(JsonNode march, int field) => (march["description"]?.ToString() ?? "").Split(',').ElementAtOrDefault(field) ?? "";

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

    double Speed => config["game"]["marchSpeedBase"]?.GetValue<double>() ?? 1.0;

    int MarchSeconds(JsonNode fromX, JsonNode fromY, JsonNode toX, JsonNode toY) =>
        (int)Math.Ceiling(Math.Sqrt(Math.Pow(Int(toX) - Int(fromX), 2) + Math.Pow(Int(toY) - Int(fromY), 2)) / Speed);

    static JsonObject Component(int type, int id, long size, int level = 1) =>
        new JsonObject { ["modelType"] = 0, ["componentType"] = type, ["componentId"] = id, ["level"] = level, ["size"] = size };

    static IEnumerable<JsonObject> Components(JsonObject realmObject, int type) =>
        (realmObject["components"] as JsonArray ?? new JsonArray()).Select(c => c.AsObject()).Where(c => Int(c["componentType"]) == type);

    double TroopStat(string troop, string stat) => Num(techTree["troops"][troop]?["stats"]?["1"]?[stat]);

    double Attack(JsonObject march) => Components(march, TROOP).Sum(c => TroopStat(c["componentId"].ToString(), "attack") * Num(c["size"]));

    /// <summary>
    /// A march from the player's city to the place asked: the troops leave the city's pool and the dragons go with it
    /// (its components), a resource march takes its load from the player's resources, a rally's leader waits for the
    /// rally time before it sets out and opens the rally, and a rally member adds its troops to the rally.
    /// </summary>
    JsonObject SendMarch(Call call, int type)
    {
        var city = CitySite(call.user["userId"]);
        int x = call.Int("target_x"), y = call.Int("target_y"), now = (int)Now(), rally = call.Int("rally_duration", 0);
        var target = World("sites").Select(s => s.Value.AsObject()).FirstOrDefault(s => Int(s["x"]) == x && Int(s["y"]) == y) ?? throw new GameError(400, $"Nothing stands at X: {x} Y: {y}.");
        var troops = JsonNode.Parse(call.Text("troops") ?? "{}").AsObject().Where(t => Num(t.Value) > 0).ToList();
        var heroes = JsonNode.Parse(call.Text("heroes") ?? "[]").AsArray().Select(h => Int(h)).ToList();
        SettleCity(call.state);
        var pool = Troops(call.state, CITY_POOL, "1");
        if (type != SCOUTING && type != RESOURCE && troops.Count == 0)
        {
            throw new GameError(400, "A march needs troops.");
        }
        if (troops.Any(t => Num(t.Value) > Num(pool[t.Key])))
        {
            throw new GameError(400, "Not enough troops in your city.");
        }
        var leading = Heroes(call.state).Where(h => heroes.Contains(Int(h["heroType"])) && h["locationType"] == null).ToList();
        if (leading.Count != heroes.Count)
        {
            throw new GameError(400, "The march's dragons must be at home.");
        }
        var rallied = type == RALLY_JOIN ? World("activities").Select(a => a.Value).FirstOrDefault(a => a["objectId"]?.ToString() == call.Text("combat_instance_id") && Int(a["objectType"]) == RALLY) : null;
        long size = troops.Sum(t => Long(t.Value));
        if (type == RALLY_JOIN && (rallied == null || Long(rallied["size"]) + size > Long(rallied["capacity"])))
        {
            throw new GameError(400, "The rally is over or full.");
        }
        var id = nextMarchId++;
        var components = new JsonArray();
        foreach (var (troop, amount) in troops)
        {
            pool[troop] = Long(pool[troop]) - Long(amount);
            components.Add(Component(TROOP, int.Parse(troop), Long(amount)));
        }
        NextTroopsVersion(call.state);
        foreach (var hero in leading)
        {
            hero["locationType"] = type;
            hero["locationId"] = id;
            components.Add(Component(DRAGON, Int(hero["heroType"]), Long(hero["heroRank"]), Int(hero["level"])));
        }
        for (int i = 1; i <= 4; i++)
        {
            var amount = Math.Min(call.Int("res" + i, 0), (int)Num(call.state["resources"]?[i.ToString()]?["amount"]));
            if (amount > 0)
            {
                AddResource(call.state, i, -amount);
                components.Add(Component(LOAD, i, amount));
            }
        }
        var start = now + rally + call.Int("departure_delay", 0);
        var arrival = start + MarchSeconds(city["x"], city["y"], x, y);
        // An attack names its combat and a gathering its gathering (a rally member the rally), with the combat's leader.
        var activity = rallied?["objectId"]?.ToString() ?? (type is OFFENSIVE or GATHERING ? (nextWorldId++).ToString() : "");
        var leader = rallied?["ownerUserId"] ?? (type == OFFENSIVE ? call.user["userId"] : null);
        var march = new JsonObject
        {
            ["worldId"] = city["worldId"]?.DeepClone(), ["objectType"] = type, ["objectId"] = id,
            ["ownerUserId"] = call.user["userId"].DeepClone(), ["ownerUsername"] = call.user["username"]?.DeepClone(),
            ["ownerGroupId"] = call.state["groupInfo"]?["groupId"]?.DeepClone(), ["ownerGroupName"] = call.state["groupInfo"]?["groupName"]?.DeepClone(),
            ["name"] = call.user["username"]?.DeepClone(),
            ["description"] = $"{target["name"]},{target["ownerGroupId"]},{target["ownerGroupName"]},{activity},{leader}",
            ["level"] = rally > 0 ? 2 : 1, ["size"] = size, ["components"] = components,
            ["sourceX"] = city["x"].DeepClone(), ["sourceY"] = city["y"].DeepClone(), ["destinationX"] = x, ["destinationY"] = y,
            ["departureTime"] = now, ["sourceTime"] = start, ["destinationTime"] = arrival, ["arrivalTime"] = arrival, ["speed"] = Speed,
            ["sourceSiteObjectType"] = PLAYER_SITE, ["sourceSiteObjectId"] = call.user["userId"].DeepClone(),
            ["destinationSiteObjectType"] = target["objectType"].DeepClone(), ["destinationSiteObjectId"] = target["objectId"].DeepClone(),
            ["timestamp"] = now,
        };
        if (type == OFFENSIVE)
        {
            OpenCombat(call, march, target, int.Parse(activity), now, start, rally > 0);
        }
        foreach (var joined in rallied == null ? new JsonObject[0] : World("activities").Select(a => a.Value.AsObject()).Where(a => a["objectId"].ToString() == activity))
        {
            joined["size"] = Long(joined["size"]) + size;
        }
        Marches(call.state)[Key(type, id)] = march;
        if (rally > 0 || rallied != null)
        {
            TellClan(march);
        }
        var answer = WorldAnswer(call);
        answer["requestMarchType"] = type;
        answer["requestMarchId"] = id;
        return answer;
    }

    /// <summary>
    /// An attack's combat at the target (scheduled now, fought when the march arrives, its end unknown till then); a
    /// rally's also the rally the clan joins at the leader's city until the leader sets out, both of the leader's clan
    /// and with room for the config's troops.
    /// </summary>
    void OpenCombat(Call call, JsonObject march, JsonObject target, int id, int now, int start, bool rally)
    {
        var city = CitySite(call.user["userId"]);
        foreach (var (type, site, begin) in new[] { (COMBAT, target, Int(march["arrivalTime"])), (RALLY, city, start) }.Take(rally ? 2 : 1))
        {
            WorldOf(call.state, "activities")[Key(type, id)] = new JsonObject
            {
                ["worldId"] = march["worldId"]?.DeepClone(), ["objectType"] = type, ["objectId"] = id,
                ["ownerUserId"] = march["ownerUserId"].DeepClone(), ["ownerUsername"] = march["ownerUsername"]?.DeepClone(),
                ["ownerGroupId"] = march["ownerGroupId"]?.DeepClone(), ["ownerGroupName"] = march["ownerGroupName"]?.DeepClone(),
                ["name"] = target["name"]?.DeepClone(), ["x"] = site["x"].DeepClone(), ["y"] = site["y"].DeepClone(),
                ["siteObjectType"] = site["objectType"].DeepClone(), ["siteObjectId"] = site["objectId"].DeepClone(),
                ["initiatorMarchObjectType"] = OFFENSIVE, ["initiatorMarchObjectId"] = march["objectId"].DeepClone(),
                ["targetId"] = target["ownerUserId"]?.DeepClone(), ["targetGroupId"] = target["ownerGroupId"]?.DeepClone(),
                ["scheduledTime"] = now, ["startTime"] = begin, ["endTime"] = type == RALLY ? begin : null, ["size"] = 0,
                ["capacity"] = rally ? config["realm"]?["rallyCapacity"]?.DeepClone() ?? 0 : null, ["timestamp"] = now,
            };
        }
        // The combat is known (not yet fought) until the leader arrives.
        Slice(Slice(call.state, "reports"), "combats")[id.ToString()] = new JsonObject
        {
            ["combatInstanceId"] = id, ["attackerType"] = PLAYER_SITE, ["attackerId"] = march["ownerUserId"].DeepClone(), ["attackerName"] = march["ownerUsername"]?.DeepClone(),
            ["defenderType"] = target["objectType"].DeepClone(), ["defenderName"] = target["name"]?.DeepClone(), ["rally"] = rally, ["completed"] = false,
        };
    }

    /// <summary>A rally changed: the clan's subscribers are told to poll the clan's rallies.</summary>
    void TellClan(JsonObject march)
    {
        var poll = new JsonObject { ["uri"] = "game/world/poll_clan_rally_state", ["query"] = new JsonObject { ["include_future_objects"] = true } };
        Push($"group_chat/{march["ownerGroupId"]}", new JsonObject { ["callbacks"] = new JsonArray(poll) });
    }

    static bool Returning(JsonObject march) =>
        Int(march["destinationSiteObjectType"]) == PLAYER_SITE && march["destinationSiteObjectId"]?.ToString() == march["ownerUserId"]?.ToString();

    JsonObject OwnMarch(Call call) =>
        Marches(call.state)[Key(call.Int("march_type"), call.Int("march_id"))]?.AsObject() ?? throw new GameError(404, "No such march.");

    /// <summary>
    /// A march called back turns round where it is now: a gathering ends with what it gathered so far, a rally's
    /// leader calls the rally off.
    /// </summary>
    JsonObject RecallMarch(Call call)
    {
        var march = OwnMarch(call);
        if (Returning(march) || Int(march["objectType"]) == RALLY_JOIN)
        {
            throw new GameError(400, "The march cannot be recalled.");
        }
        var now = Now();
        int start = Int(march["sourceTime"]), end = Int(march["destinationTime"]);
        var progress = end > start ? Math.Clamp((now - start) / (double)(end - start), 0, 1) : 1;
        march["destinationX"] = (int)Math.Round(Int(march["sourceX"]) + (Int(march["destinationX"]) - Int(march["sourceX"])) * progress);
        march["destinationY"] = (int)Math.Round(Int(march["sourceY"]) + (Int(march["destinationY"]) - Int(march["sourceY"])) * progress);
        if (march["stationingObjectType"] is JsonNode stationing && Int(stationing) == GATHERING_ACTIVITY)
        {
            EndGathering(call.user, call.state, march, now);
        }
        foreach (var type in new[] { COMBAT, RALLY })
        {
            EndActivity(call.state, Key(type, int.TryParse(Description(march, 3), out var id) ? id : 0));
        }
        if (Int(march["level"]) == 2)
        {
            TellClan(march);
        }
        TurnHome(march, now);
        return WorldAnswer(call);
    }

    /// <summary>The config's point price buys half the march's time left on the road (a rally's combat comes as much sooner).</summary>
    JsonObject SpeedupMarch(Call call)
    {
        var march = OwnMarch(call);
        var pricing = config["game"]["pricing"];
        var cost = (Int(march["level"]) == 2 ? pricing?["rallyMarchSpeedupPointCost"] : pricing?["marchSpeedupPointCost"])?.GetValue<int>() ?? 10;
        var points = Int(call.state["bankAccounts"]?["2"]);
        if (points < cost)
        {
            throw new GameError(400, "Not enough points.");
        }
        call.state["bankAccounts"]["2"] = points - cost;
        int end = Int(march["destinationTime"]), start = Math.Max((int)Now(), Int(march["sourceTime"])), arrival = start + Math.Max(0, end - start) / 2;
        march["speed"] = Num(march["speed"]) * Math.Max(1, end - start) / Math.Max(1, arrival - start);
        march["state"] = SPEEDED_UP;
        foreach (var field in new[] { "destinationTime", "arrivalTime", "stateExpiryTime" })
        {
            march[field] = arrival;
        }
        if (WorldOf(call.state, "activities")[Key(COMBAT, int.TryParse(Description(march, 3), out var id) ? id : 0)] is JsonObject combat)
        {
            combat["startTime"] = arrival;
        }
        var answer = WorldAnswer(call);
        answer["bank_accounts"] = call.state["bankAccounts"].DeepClone();
        answer["requestMarchType"] = call.Int("march_type");
        answer["requestMarchId"] = call.Int("march_id");
        return answer;
    }

    /// <summary>The march heads back from where it is to its owner's city (setting out after the delay).</summary>
    void TurnHome(JsonObject march, long now, int delay = 0)
    {
        var city = CitySite(march["ownerUserId"]);
        march["sourceX"] = march["destinationX"].DeepClone();
        march["sourceY"] = march["destinationY"].DeepClone();
        march["destinationX"] = city["x"].DeepClone();
        march["destinationY"] = city["y"].DeepClone();
        march["sourceSiteObjectType"] = march["destinationSiteObjectType"]?.DeepClone();
        march["sourceSiteObjectId"] = march["destinationSiteObjectId"]?.DeepClone();
        march["destinationSiteObjectType"] = PLAYER_SITE;
        march["destinationSiteObjectId"] = march["ownerUserId"].DeepClone();
        foreach (var field in new[] { "stationingModelType", "stationingObjectType", "stationingObjectId", "state", "stateExpiryTime" })
        {
            march.Remove(field);
        }
        march["speed"] = Speed;
        var arrival = (int)now + delay + MarchSeconds(march["sourceX"], march["sourceY"], city["x"], city["y"]);
        foreach (var (field, time) in new[] { ("departureTime", now), ("sourceTime", now + delay), ("timestamp", now), ("destinationTime", arrival), ("arrivalTime", arrival) })
        {
            march[field] = (int)time;
        }
    }

    static void Station(JsonObject march, int model, JsonNode type, JsonNode id, long now)
    {
        march["stationingModelType"] = model;
        march["stationingObjectType"] = type.DeepClone();
        march["stationingObjectId"] = id.DeepClone();
        march["timestamp"] = (int)now;
    }

    /// <summary>What the owner's client has yet to hear of: marches home and activities over (once), and new reports.</summary>
    static JsonObject Unsent(JsonObject state, string kind) => Slice(WorldOf(state, "unsent"), kind);

    void EndActivity(JsonObject state, string key)
    {
        if (WorldOf(state, "activities")[key] is JsonObject activity)
        {
            WorldOf(state, "activities").Remove(key);
            Unsent(state, "lastActivities")[key] = activity;
        }
    }

    int CombatSeconds => Int(config["realm"]?["combatSeconds"]);

    /// <summary>Brings every player's marches and combats up to now.</summary>
    void AdvanceWorld()
    {
        var now = Now();
        foreach (var user in users.Select(u => u.AsObject()).Where(u => states.ContainsKey(Id(u))))
        {
            var state = states[Id(user)];
            foreach (var (key, combat) in WorldOf(state, "activities").Where(a => Int(a.Value["objectType"]) == COMBAT && a.Value["endTime"] != null && Int(a.Value["endTime"]) <= now).ToList())
            {
                EndActivity(state, key);
            }
            foreach (var (key, node) in Marches(state).ToList())
            {
                var march = node.AsObject();
                var type = Int(march["objectType"]);
                var stationed = march["stationingModelType"] != null;
                if (Int(march["destinationTime"]) > now)
                {
                    continue;
                }
                if (Returning(march))
                {
                    Home(state, key, march);
                }
                else if (type == DEFENSIVE && !stationed)
                {
                    Station(march, SITE_MODEL, march["destinationSiteObjectType"], march["destinationSiteObjectId"], now);
                }
                else if (type == RALLY_JOIN && !stationed)
                {
                    Station(march, ACTIVITY_MODEL, RALLY, int.Parse(Description(march, 3)), now);
                    TellClan(march);
                }
                else if (type == RALLY_JOIN && !World("activities").Any(a => a.Key == Key(COMBAT, Int(march["stationingObjectId"]))))
                {
                    TurnHome(march, now);
                }
                else if (type == GATHERING && !stationed)
                {
                    StartGathering(state, march, now);
                }
                else if (type == GATHERING && Int(World("activities").FirstOrDefault(a => a.Key == Key(GATHERING_ACTIVITY, Int(march["stationingObjectId"]))).Value?["endTime"]) <= now)
                {
                    EndGathering(user, state, march, now);
                    TurnHome(march, now);
                }
                else if (type != DEFENSIVE && type != RALLY_JOIN && type != GATHERING)
                {
                    Arrive(user, state, march, type, now);
                    TurnHome(march, now, type == OFFENSIVE ? 2 * CombatSeconds : 0);
                }
            }
        }
    }

    /// <summary>A march home: its troops back in the city's pool, its dragons home, its load among the resources.</summary>
    void Home(JsonObject state, string key, JsonObject march)
    {
        var pool = Troops(state, CITY_POOL, "1");
        foreach (var troop in Components(march, TROOP))
        {
            pool[troop["componentId"].ToString()] = Long(pool[troop["componentId"].ToString()]) + Long(troop["size"]);
        }
        NextTroopsVersion(state);
        foreach (var hero in Heroes(state).Where(h => Int(h["locationType"]) == Int(march["objectType"]) && Int(h["locationId"]) == Int(march["objectId"])))
        {
            hero.Remove("locationType");
            hero.Remove("locationId");
        }
        SettleCity(state);
        foreach (var load in Components(march, LOAD))
        {
            AddResource(state, Int(load["componentId"]), Num(load["size"]));
        }
        Marches(state).Remove(key);
        Unsent(state, "lastMarches")[key] = march;
    }

    /// <summary>
    /// What an arrival does: a scout reports on the target, an attack fights it (a rally's leader with the rally's
    /// members, closing the rally), a resource march hands its load to the target's owner.
    /// </summary>
    void Arrive(JsonObject user, JsonObject state, JsonObject march, int type, long now)
    {
        var target = Site(Int(march["destinationSiteObjectType"]), Int(march["destinationSiteObjectId"]));
        var owner = target["ownerUserId"] != null && states.ContainsKey(target["ownerUserId"].ToString()) ? StateOf(target["ownerUserId"]) : null;
        var common = new JsonObject { ["x"] = target["x"].DeepClone(), ["y"] = target["y"].DeepClone(), ["timestamp"] = (int)now, ["viewed"] = false };
        if (type == SCOUTING)
        {
            var pve = Int(target["objectType"]) == PVE_SITE ? techTree["pves"][target["level"].ToString()] : null;
            var troops = owner == null ? new JsonObject() : Troops(owner, CITY_POOL, "1");
            common["targetType"] = target["objectType"].DeepClone();
            common["targetId"] = target["objectId"].DeepClone();
            common["targetName"] = target["name"]?.DeepClone();
            common["targetGroupId"] = target["ownerGroupId"]?.DeepClone();
            common["targetGroupName"] = target["ownerGroupName"]?.DeepClone();
            common["power"] = target["size"]?.DeepClone();
            common["attack"] = pve?["attack"]?.DeepClone() ?? (long)troops.Sum(t => TroopStat(t.Key, "attack") * Num(t.Value));
            common["defence"] = pve?["defence"]?.DeepClone() ?? (long)troops.Sum(t => TroopStat(t.Key, "defence") * Num(t.Value));
            for (int i = 1; i <= 4; i++)
            {
                common["res" + i] = (long)Num(owner?["resources"]?[i.ToString()]?["amount"]);
            }
            common["troops"] = new JsonArray(troops.Select(t => (JsonNode)new JsonObject { ["troopId"] = int.Parse(t.Key), ["level"] = 1, ["amount"] = Long(t.Value) }).ToArray());
            common["heroes"] = new JsonArray();
            KeepReport(user, state, "scoutResults", "scout_instance_id", SCOUT_NOTICE, "scoutInstanceId", common);
        }
        else if (type == OFFENSIVE)
        {
            Fight(user, state, march, target, owner, common, now);
        }
        else if (type == RESOURCE && owner != null)
        {
            var data = new JsonObject { ["from_username"] = user["username"]?.DeepClone(), ["message"] = $"{user["username"]} sent you resources." };
            SettleCity(owner);
            foreach (var load in Components(march, LOAD))
            {
                AddResource(owner, Int(load["componentId"]), Num(load["size"]));
                data["res" + load["componentId"]] = load["size"].DeepClone();
            }
            march["components"] = new JsonArray(Components(march, TROOP).Select(c => (JsonNode)c.DeepClone()).ToArray());
            Notify(owner, target["ownerUserId"], RESOURCES_NOTICE, data);
        }
    }

    /// <summary>
    /// The attack's combat: its troops (and a rally's members') against the monster's attack or the defending city's
    /// troops; the attacker wins with at least as much. A lost attack loses its troops. Both sides get the report.
    /// </summary>
    void Fight(JsonObject user, JsonObject state, JsonObject march, JsonObject target, JsonObject owner, JsonObject common, long now)
    {
        var rally = Description(march, 3);
        var members = World("marches").Select(m => m.Value.AsObject())
            .Where(m => Int(m["objectType"]) == RALLY_JOIN && Description(m, 3) == rally && m["stationingModelType"] != null).ToList();
        var pve = Int(target["objectType"]) == PVE_SITE ? techTree["pves"][target["level"].ToString()] : null;
        var defence = pve != null ? Num(pve["attack"]) : Troops(owner ?? new JsonObject(), CITY_POOL, "1").Sum(t => TroopStat(t.Key, "defence") * Num(t.Value));
        var attack = Attack(march) + members.Sum(Attack);
        var won = attack >= defence;
        JsonObject Side(JsonObject side, int number)
        {
            var troops = new JsonObject();
            foreach (var troop in Components(side, TROOP))
            {
                var sent = Long(troop["size"]);
                troops[troop["componentId"].ToString()] = new JsonObject { ["level"] = 1, ["amount"] = sent, ["survivedAmount"] = won ? sent : 0, ["killedAmount"] = won ? 0 : sent };
            }
            return new JsonObject
            {
                ["ownerType"] = PLAYER_SITE, ["ownerId"] = side["ownerUserId"].DeepClone(), ["ownerName"] = side["ownerUsername"]?.DeepClone(),
                ["ownerGroupId"] = side["ownerGroupId"]?.DeepClone(), ["ownerGroupName"] = side["ownerGroupName"]?.DeepClone(), ["side"] = number, ["action"] = 0,
                ["troops"] = troops, ["attackBase"] = (long)Attack(side), ["attackTotal"] = (long)Attack(side), ["engageTime"] = (int)now,
                ["heroes"] = new JsonArray(Components(side, DRAGON).Select(c => (JsonNode)new JsonObject { ["heroType"] = c["componentId"].DeepClone(), ["heroRank"] = c["size"].DeepClone(), ["heroTier"] = 1, ["level"] = c["level"].DeepClone() }).ToArray()),
            };
        }
        var participants = new JsonArray(members.Prepend(march).Select(m => (JsonNode)Side(m, 1)).ToArray());
        participants.Add(new JsonObject
        {
            ["ownerType"] = target["objectType"].DeepClone(), ["ownerId"] = target["ownerUserId"]?.DeepClone() ?? target["objectId"].DeepClone(), ["ownerName"] = target["name"]?.DeepClone(),
            ["ownerGroupId"] = target["ownerGroupId"]?.DeepClone(), ["side"] = 2, ["action"] = 0, ["attackBase"] = (long)defence, ["attackTotal"] = (long)defence,
        });
        common["combatInstanceId"] = int.Parse(rally);
        common["attackerType"] = PLAYER_SITE;
        common["attackerId"] = user["userId"].DeepClone();
        common["attackerName"] = user["username"]?.DeepClone();
        common["attackerGroupId"] = march["ownerGroupId"]?.DeepClone();
        common["defenderType"] = target["objectType"].DeepClone();
        common["defenderId"] = target["ownerUserId"]?.DeepClone() ?? target["objectId"].DeepClone();
        common["defenderName"] = target["name"]?.DeepClone();
        // A monster's camp names its level where a city names its clan.
        common["defenderGroupId"] = (target["ownerGroupId"] ?? (pve != null ? target["level"] : null))?.DeepClone();
        common["siteType"] = target["objectType"].DeepClone();
        common["siteId"] = target["objectId"].DeepClone();
        common["rally"] = Int(march["level"]) == 2;
        common["startTime"] = (int)now;
        common["endTime"] = (int)now + CombatSeconds;
        common["completed"] = true;
        common["attackerSuccess"] = won;
        // A monster camp beaten is a kill (CombatResult.PVE_KILL); a battle with a player is a normal one.
        common["result"] = won && pve != null ? 1 : 0;
        common["targetSurvival"] = !won || pve == null;
        common["participants"] = participants;
        if (owner != null)
        {
            KeepReport(UserById(target["ownerUserId"].ToString()), owner, "combats", "combat_instance_id", COMBAT_NOTICE, "combatInstanceId", common.DeepClone().AsObject());
        }
        KeepReport(user, state, "combats", "combat_instance_id", COMBAT_NOTICE, "combatInstanceId", common);
        foreach (var side in won ? new JsonObject[0] : members.Prepend(march))
        {
            side["components"] = new JsonArray(Components(side, DRAGON).Select(c => (JsonNode)c.DeepClone()).ToArray());
        }
        // The rally is over; the combat is fought for the config's time, and its march sets out home as long after it.
        EndActivity(state, Key(RALLY, Int(common["combatInstanceId"])));
        if (WorldOf(state, "activities")[Key(COMBAT, Int(common["combatInstanceId"]))] is JsonObject fought)
        {
            fought["endTime"] = common["endTime"].DeepClone();
        }
        if (Int(march["level"]) == 2)
        {
            TellClan(march);
        }
    }

    /// <summary>A report kept among the player's reports (the client's combat store hears of it), with its notice.</summary>
    JsonObject KeepReport(JsonObject user, JsonObject state, string slice, string noticeKey, int noticeType, string idKey, JsonObject report)
    {
        report[idKey] ??= nextWorldId++;
        var id = report[idKey].ToString();
        Slice(Slice(state, "reports"), slice)[id] = report;
        Unsent(state, slice)[id] = report.DeepClone();
        Notify(state, user["userId"], noticeType, new JsonObject { [noticeKey] = int.Parse(id) });
        return report;
    }

    /// <summary>A notice kept in the player's state and pushed to the player's notice channel; its id is its deletion handle.</summary>
    void Notify(JsonObject state, JsonNode userId, int type, JsonObject data)
    {
        data["deletion_handle"] = nextWorldId++;
        AddNotice(state, userId.ToString(), new JsonObject { ["id"] = 0, ["type"] = type, ["timestamp"] = 0, ["data"] = data });
    }

    /// <summary>
    /// A gathering march at its node: the gathering runs until the march's load is full or the node is empty, at the
    /// node's rate.
    /// </summary>
    void StartGathering(JsonObject state, JsonObject march, long now)
    {
        var site = Site(NODE_SITE, Int(march["destinationSiteObjectId"]));
        var node = techTree["resourceNodes"][site["level"].ToString()];
        var amount = Math.Min(Num(site["size"] ?? node["amount"]), Components(march, TROOP).Sum(t => TroopStat(t["componentId"].ToString(), "load") * Num(t["size"])));
        var id = int.Parse(Description(march, 3));
        WorldOf(state, "activities")[Key(GATHERING_ACTIVITY, id)] = new JsonObject
        {
            ["worldId"] = march["worldId"]?.DeepClone(), ["objectType"] = GATHERING_ACTIVITY, ["objectId"] = id,
            ["ownerUserId"] = march["ownerUserId"].DeepClone(), ["ownerUsername"] = march["ownerUsername"]?.DeepClone(),
            ["ownerGroupId"] = march["ownerGroupId"]?.DeepClone(), ["ownerGroupName"] = march["ownerGroupName"]?.DeepClone(),
            ["x"] = site["x"].DeepClone(), ["y"] = site["y"].DeepClone(), ["siteObjectType"] = NODE_SITE, ["siteObjectId"] = site["objectId"].DeepClone(),
            ["initiatorMarchObjectType"] = GATHERING, ["initiatorMarchObjectId"] = march["objectId"].DeepClone(), ["size"] = (long)amount,
            ["startTime"] = (int)now, ["endTime"] = (int)now + (int)Math.Ceiling(amount * 60 / Num(node["gatheringRatePerMin"])), ["timestamp"] = (int)now,
        };
        Station(march, ACTIVITY_MODEL, GATHERING_ACTIVITY, id, now);
    }

    /// <summary>The gathering ends (its time up, or the march recalled) with what it gathered: the march carries it home, and the gathering is reported.</summary>
    void EndGathering(JsonObject user, JsonObject state, JsonObject march, long now)
    {
        var key = Key(GATHERING_ACTIVITY, Int(march["stationingObjectId"]));
        if (WorldOf(state, "activities")[key] is not JsonObject gathering)
        {
            return;
        }
        var site = Site(NODE_SITE, Int(gathering["siteObjectId"]));
        var node = techTree["resourceNodes"][site["level"].ToString()];
        int start = Int(gathering["startTime"]), end = Int(gathering["endTime"]);
        var gathered = (long)(Num(gathering["size"]) * Math.Clamp((now - start) / (double)Math.Max(1, end - start), 0, 1));
        EndActivity(state, key);
        Components(march, LOAD).ToList().ForEach(load => load.Parent.AsArray().Remove(load));
        ((JsonArray)march["components"]).Add(Component(LOAD, Int(node["rewardId"]), gathered));
        var reward = new JsonObject { ["rewardType"] = node["rewardType"].DeepClone(), ["rewardId"] = node["rewardId"].DeepClone(), ["amount"] = gathered };
        KeepReport(user, state, "resourceGatherings", "gathering_instance_id", GATHERING_NOTICE, "instanceId", new JsonObject
        {
            ["resNodeId"] = site["level"].DeepClone(), ["ownerName"] = user["username"]?.DeepClone(), ["ownerGroupName"] = march["ownerGroupName"]?.DeepClone(),
            ["rewardType"] = node["rewardType"].DeepClone(), ["rewardId"] = node["rewardId"].DeepClone(), ["x"] = site["x"].DeepClone(), ["y"] = site["y"].DeepClone(),
            ["originalAmount"] = site["size"]?.DeepClone(), ["amountGathered"] = gathered, ["gatheringRate"] = Num(node["gatheringRatePerMin"]) / 60,
            ["endTime"] = (int)now, ["lastUpdateTime"] = (int)now, ["collected"] = true, ["heroes"] = new JsonObject(),
            ["rewards"] = new JsonArray(reward), ["viewed"] = false, ["completed"] = true, ["result"] = 0, ["timestamp"] = (int)now,
        });
    }

    /// <summary>
    /// A world answer, after bringing the realm up to now: the player's own marches and activities, the marches,
    /// sites and activities given, what the player has yet to hear of (marches home, activities over, new reports, notices since
    /// the last one the client has), and the slices the arrivals changed.
    /// </summary>
    JsonObject WorldAnswer(Call call, IEnumerable<KeyValuePair<string, JsonNode>> marches = null,
        IEnumerable<KeyValuePair<string, JsonNode>> activities = null, IEnumerable<KeyValuePair<string, JsonNode>> sites = null)
    {
        AdvanceWorld();
        SettleCity(call.state);
        JsonObject Copy(IEnumerable<KeyValuePair<string, JsonNode>> objects) => new JsonObject((objects ?? new JsonObject()).Select(o => KeyValuePair.Create(o.Key, o.Value?.DeepClone())));
        var shown = Copy(marches);
        var shownActivities = Copy(activities);
        foreach (var (kind, own) in new[] { ("marches", shown), ("activities", shownActivities) })
        {
            foreach (var item in WorldOf(call.state, kind))
            {
                own[item.Key] = item.Value.DeepClone();
            }
        }
        var unsent = WorldOf(call.state, "unsent");
        call.state["worldState"].AsObject().Remove("unsent");
        var worldState = new JsonObject
        {
            ["marches"] = shown, ["activities"] = shownActivities, ["sites"] = Copy(sites),
            ["lastMarches"] = unsent["lastMarches"]?.DeepClone() ?? new JsonObject(), ["lastActivities"] = unsent["lastActivities"]?.DeepClone() ?? new JsonObject(),
        };
        var answer = Slices(call, ("user_troops", "userTroops"), ("resources", "resources"), ("user_heroes", "userHeroes"));
        foreach (var (slice, key) in new[] { ("combats", "combats"), ("scoutResults", "scout_results"), ("resourceGatherings", "resource_gatherings") })
        {
            if (unsent[slice] is JsonObject reports)
            {
                answer[key] = reports.DeepClone();
            }
        }
        if (call.Text("notices_last_id") != null)
        {
            var last = call.Int("notices_last_id");
            answer["notices"] = new JsonArray((call.state["notices"] as JsonArray ?? new JsonArray()).Where(n => Int(n["id"]) > last).Select(n => n.DeepClone()).ToArray());
        }
        answer["world_state"] = worldState;
        answer["worldState"] = worldState.DeepClone();
        return answer;
    }
}
