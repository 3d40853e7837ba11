// Part of the game server stand-in: the city. Building, upgrading and knocking down (level 0) a building, clearing a
// land and collecting its drops, attacking a land's PvE camp, the resources that taps create and the recovery
// resources claimed. Costs are taken from the player's resources (brought up to date by their rates), jewels or
// tokens; timers are set from the tech tree, and a timer whose time is up completes when the state is next read (a
// land poll, a login).
using System.Text.Json;
using System.Text.Json.Nodes;

public partial class Game
{
    // The user land states of the client's LandState.
    const int UNEXPLORED = 1, PVE = 2, COLLECTABLE = 3, UNBUILT = 4, BUILT = 5;
    const string JEWELS = "2";

    void AddCityRoutes()
    {
        routes["game/resource/create_resources"] = CreateResources;
        routes["game/resource/claim_recovery_resources"] = ClaimRecoveryResources;
        routes["game/city/start_building_construction"] = StartConstruction;
        routes["game/city/speedup_building_construction"] = call => Speedup(call, "construction", false);
        routes["game/city/speedup_building_construction_token"] = call => Speedup(call, "construction", true);
        routes["game/city/start_land_exploration"] = StartExploration;
        routes["game/city/speedup_land_exploration"] = call => Speedup(call, "exploration", false);
        routes["game/city/speedup_land_exploration_token"] = call => Speedup(call, "exploration", true);
        routes["game/city/collect_land_drops"] = CollectLandDrops;
        //ATTACK
        routes["game/city/poll_land"] = call => CityAnswer(call, call.Int("land_id"));
    }

    static JsonObject Child(JsonObject parent, string key)
    {
        if (parent[key] is not JsonObject child)
        {
            parent[key] = child = new JsonObject();
        }
        return child;
    }

    // A number of the state, as read from the data files or as set here.
    static double Num(JsonNode node) => node == null ? 0 : node.Deserialize<double>();
    static long Long(JsonNode node) => (long)Num(node);
    static int Int(JsonNode node) => (int)Num(node);
    static double Cap(JsonNode resource) => resource["cap"] == null ? double.MaxValue : Num(resource["cap"]);

    /// <summary>
    /// Brings the state up to now: each resource grows by its rate up to its cap since it was last brought up to
    /// date, and every land timer whose time is up completes.
    /// </summary>
    void SettleCity(JsonObject state)
    {
        var now = Now();
        var since = state["resourcesUpdated"] == null ? now : Long(state["resourcesUpdated"]);
        foreach (var resource in Child(state, "resources").Select(r => r.Value.AsObject()))
        {
            double amount = Num(resource["amount"]), cap = Cap(resource);
            if (amount < cap)
            {
                resource["amount"] = Math.Min(cap, amount + Num(resource["rate"]) * (now - since));
            }
        }
        state["resourcesUpdated"] = now;
        foreach (var (id, land) in Child(state, "lands").Select(l => (l.Key, l.Value as JsonObject)).ToList())
        {
            if (land?["construction"] is JsonObject construction && Long(construction["completionDate"]) <= now)
            {
                CompleteConstruction(state, id, land, construction);
            }
            if (land?["exploration"] is JsonObject exploration && Long(exploration["completionDate"]) <= now)
            {
                land.Remove("exploration");
                land["drops"] = TechTreeNode("landDetails", id)?["drops"]?.DeepClone() ?? new JsonArray();
                LandState(state, id)["state"] = COLLECTABLE;
            }
            //COMBAT
        }
    }

    /// <summary>A built level stands on the land; a knock-down (level 0) leaves the building's rubble.</summary>
    void CompleteConstruction(JsonObject state, string landId, JsonObject land, JsonObject construction)
    {
        land.Remove("construction");
        var level = Int(construction["level"]);
        var buildingId = Int(construction["levelRegenUnitId"]);
        land["userBuilding"] = new JsonObject { ["levelRegenUnitId"] = buildingId, ["level"] = level };
        var landState = LandState(state, landId);
        landState["state"] = BUILT;
        landState["buildingId"] = buildingId;
        landState["buildingLevel"] = level;
    }

    JsonNode TechTreeNode(string table, string id) => techTree[table]?[id];

    static JsonObject LandState(JsonObject state, string landId)
    {
        var states = Child(state, "userLandStates");
        if (states[landId] is not JsonObject landState)
        {
            states[landId] = landState = new JsonObject { ["landId"] = int.Parse(landId), ["state"] = UNEXPLORED };
        }
        return landState;
    }

    static JsonObject Land(JsonObject state, string landId, bool create = false)
    {
        var lands = Child(state, "lands");
        if (lands[landId] is not JsonObject land)
        {
            if (!create)
            {
                throw new GameError(400, $"No land {landId}");
            }
            lands[landId] = land = new JsonObject();
        }
        return land;
    }

    /// <summary>The answer of a city call: the lands asked for and their states, the resources and the jewels.</summary>
    JsonObject CityAnswer(Call call, params int[] landIds)
    {
        SettleCity(call.state);
        var lands = new JsonObject();
        var landStates = new JsonObject();
        foreach (var id in landIds.Select(i => i.ToString()))
        {
            lands[id] = Child(call.state, "lands")[id]?.DeepClone();
            landStates[id] = Child(call.state, "userLandStates")[id]?.DeepClone();
        }
        return new JsonObject
        {
            ["lands"] = lands,
            ["user_land_states"] = landStates,
            ["resources"] = call.state["resources"].DeepClone(),
            ["bank_accounts"] = Child(call.state, "bankAccounts").DeepClone(),
        };
    }

    /// <summary>Takes the costs (res1..res4) from the resources brought up to date; refuses when one is short.</summary>
    void TakeResources(JsonObject state, params long[] costs)
    {
        SettleCity(state);
        var resources = Child(state, "resources");
        for (int i = 0; i < costs.Length; i++)
        {
            var amount = Num(resources[(i + 1).ToString()]?["amount"]);
            if (costs[i] > amount)
            {
                throw new GameError(400, $"Not enough of resource {i + 1}: {Math.Floor(amount)} of {costs[i]}");
            }
        }
        for (int i = 0; i < costs.Length; i++)
        {
            if (costs[i] > 0)
            {
                var resource = resources[(i + 1).ToString()];
                resource["amount"] = Num(resource["amount"]) - costs[i];
            }
        }
    }

    static void AddResource(JsonObject state, int type, double amount)
    {
        var resource = Child(state, "resources")[type.ToString()] as JsonObject ?? throw new GameError(400, $"No resource {type}");
        resource["amount"] = Math.Min(Num(resource["amount"]) + amount, Cap(resource));
    }

    static long[] Costs(JsonNode stats, string prefix) =>
        Enumerable.Range(1, 4).Select(i => Long(stats?[prefix + i])).ToArray();

    /// <summary>
    /// A construction on the land: a new building (level 1 on an empty land), the next level of the one standing, or
    /// its knock-down (level 0). The level's costs are taken and its build (or destroy) time set; one runs at a time.
    /// </summary>
    JsonObject StartConstruction(Call call)
    {
        int landId = call.Int("land_id"), buildingId = call.Int("building_id"), level = call.Int("building_level");
        var id = landId.ToString();
        SettleCity(call.state);
        if (Child(call.state, "lands").Any(l => l.Value?["construction"] != null))
        {
            throw new GameError(400, "A construction is already running");
        }
        var landState = Child(call.state, "userLandStates")[id] ?? throw new GameError(400, $"No land {landId}");
        var standing = Child(call.state, "lands")[id]?["userBuilding"];
        var state = Int(landState["state"]);
        var current = Int(standing?["level"]);
        var expected = level == 0 ? current > 0 : standing == null ? state == UNBUILT && level == 1 : level == current + 1;
        if (!expected || (standing != null && Int(standing["levelRegenUnitId"]) != buildingId))
        {
            throw new GameError(400, $"Building {buildingId} can't go to level {level} on land {landId}");
        }
        var stats = TechTreeNode("buildings", buildingId.ToString())?["stats"]?[(level == 0 ? current : level).ToString()]
            ?? throw new GameError(400, $"No level {level} of building {buildingId}");
        TakeResources(call.state, Costs(stats, level == 0 ? "destroyCostRes" : "costRes"));
        var now = Now();
        Land(call.state, id, true)["construction"] = new JsonObject
        {
            ["levelRegenUnitId"] = buildingId,
            ["level"] = level,
            ["startDate"] = now,
            ["completionDate"] = now + Long(stats[level == 0 ? "destroyTime" : "buildTime"]),
        };
        return CityAnswer(call, landId);
    }

    /// <summary>Clearing a land: its land detail's costs taken and its time set, one clearing at a time.</summary>
    JsonObject StartExploration(Call call)
    {
        var landId = call.Int("land_id");
        var id = landId.ToString();
        SettleCity(call.state);
        var detail = TechTreeNode("landDetails", id);
        if (detail == null || detail["active"]?.GetValue<bool>() == false || Int(LandState(call.state, id)["state"]) != UNEXPLORED
            || Child(call.state, "lands")[id] != null)
        {
            throw new GameError(400, $"Land {landId} can't be cleared");
        }
        if (Child(call.state, "lands").Any(l => l.Value?["exploration"] != null))
        {
            throw new GameError(400, "A land is already being cleared");
        }
        TakeResources(call.state, Costs(detail, "costRes"));
        TakeJewels(call.state, Long(detail["costPoints"]));
        var now = Now();
        Land(call.state, id, true)["exploration"] = new JsonObject { ["startDate"] = now, ["completionDate"] = now + Long(detail["costTime"]) };
        return CityAnswer(call, landId);
    }

    void TakeJewels(JsonObject state, long jewels)
    {
        var bank = Child(state, "bankAccounts");
        var owned = Int(bank[JEWELS]);
        if (jewels > owned)
        {
            throw new GameError(400, $"Not enough jewels: {owned} of {jewels}");
        }
        bank[JEWELS] = owned - jewels;
    }

    /// <summary>
    /// Finishes the land's running timer (construction or exploration) early: with jewels, one a started minute
    /// left, it ends now; with tokens, each token's value in seconds comes off its completion date.
    /// </summary>
    JsonObject Speedup(Call call, string timer, bool tokens)
    {
        var landId = call.Int("land_id");
        // A timer whose time is up is still finished by its speedup (free): it is looked for before it completes.
        var running = Land(call.state, landId.ToString())[timer] as JsonObject ?? throw new GameError(400, $"No {timer} on land {landId}");
        var now = Now();
        var left = Long(running["completionDate"]) - now;
        if (tokens)
        {
            int tokenId = call.Int("speedup_token_id"), amount = call.Int("amount");
            var item = Child(call.state, "userItems")[tokenId.ToString()] as JsonObject;
            var count = Int(item?["count"]);
            if (amount <= 0 || amount > count || Int(techTree["items"]?[tokenId.ToString()]?["type"]) != 1)
            {
                throw new GameError(400, $"Not {amount} speedup tokens {tokenId}: {count} owned");
            }
            item["count"] = count - amount;
            item["lastModified"] = now;
            running["completionDate"] = Long(running["completionDate"]) - Long(techTree["items"][tokenId.ToString()]["value"]) * amount;
        }
        else
        {
            TakeJewels(call.state, left > 0 ? (left + 59) / 60 : 0);
            running["completionDate"] = now;
        }
        var answer = CityAnswer(call, landId);
        answer["user_items"] = Child(call.state, "userItems").DeepClone();
        return answer;
    }

    /// <summary>The drops of a cleared land go to the player's resources; the land is then free to build on.</summary>
    JsonObject CollectLandDrops(Call call)
    {
        var landId = call.Int("land_id");
        var id = landId.ToString();
        SettleCity(call.state);
        if (Int(LandState(call.state, id)["state"]) != COLLECTABLE)
        {
            throw new GameError(400, $"Land {landId} has nothing to collect");
        }
        var land = Land(call.state, id);
        foreach (var drop in land["drops"] as JsonArray ?? new JsonArray())
        {
            AddResource(call.state, Int(drop["rewardId"]), Num(drop["amount"]));
        }
        land.Remove("drops");
        LandState(call.state, id)["state"] = UNBUILT;
        return CityAnswer(call, landId);
    }

    /// <summary>The resources the player's taps created since the last sync (creations_by_type) are added.</summary>
    JsonObject CreateResources(Call call)
    {
        SettleCity(call.state);
        foreach (var (type, amount) in JsonNode.Parse(call.Text("creations_by_type") ?? "{}").AsObject())
        {
            AddResource(call.state, int.Parse(type), Math.Max(0, Num(amount)));
        }
        return new JsonObject { ["resources"] = call.state["resources"].DeepClone() };
    }

    /// <summary>The resources lost to an attack and offered back are added to the player's, and none are left.</summary>
    JsonObject ClaimRecoveryResources(Call call)
    {
        SettleCity(call.state);
        var recovery = call.state["recoveryResources"] as JsonObject;
        var amounts = Enumerable.Range(1, 4).Select(i => Num(recovery?["res" + i])).ToArray();
        if (amounts.All(a => a <= 0))
        {
            throw new GameError(400, "No resources to recover");
        }
        for (int i = 0; i < 4; i++)
        {
            AddResource(call.state, i + 1, amounts[i]);
        }
        call.state["recoveryResources"] = new JsonObject { ["res1"] = 0, ["res2"] = 0, ["res3"] = 0, ["res4"] = 0 };
        return new JsonObject { ["resources"] = call.state["resources"].DeepClone(), ["recovery_resources"] = call.state["recoveryResources"].DeepClone() };
    }
}
