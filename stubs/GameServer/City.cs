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
        routes["game/city/attack_land_pve"] = AttackLandPve;
        routes["game/city/assign_defence"] = AssignDefence;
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
    /// date, and every timer whose time is up (a land's, the research's, the troops' training and healing) completes.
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
        SettleResearch(state);
        SettleTroops(state, now);
        SettleHeroes(state);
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
            if (land?["landCombat"] is JsonObject combat && Long(combat["completionDate"]) <= now)
            {
                CompleteLandCombat(state, id, land, combat);
            }
        }
    }

    /// <summary>
    /// A built level stands on the land; a knock-down (level 0) leaves the building's rubble. The building's count
    /// requirement (its stats name it) then holds how many of it stand.
    /// </summary>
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
        var countId = Int(TechTreeNode("buildings", buildingId.ToString())?["stats"]?[level.ToString()]?["countRequirementId"]);
        if (countId > 0)
        {
            var standing = Child(state, "lands").Count(l => Int(l.Value?["userBuilding"]?["levelRegenUnitId"]) == buildingId && Int(l.Value?["userBuilding"]?["level"]) > 0);
            Child(state, "userRequirements")[countId.ToString()] = new JsonObject { ["requirementId"] = countId, ["level"] = standing };
        }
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

    /// <summary>The answer of a city call: the lands asked for and their states, the resources, the jewels and the requirements.</summary>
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
            ["user_troops"] = Child(call.state, "userTroops").DeepClone(),
            ["combats"] = Child(call.state, "combats").DeepClone(),
            ["user_heroes"] = call.state["userHeroes"]?.DeepClone(),
            ["user_requirements"] = Child(call.state, "userRequirements").DeepClone(),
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
    /// Finishes the land's running timer (construction or exploration) early, with jewels or tokens.
    /// </summary>
    JsonObject Speedup(Call call, string timer, bool tokens)
    {
        var landId = call.Int("land_id");
        // A timer whose time is up is still finished by its speedup (free): it is looked for before it completes.
        var running = Land(call.state, landId.ToString())[timer] as JsonObject ?? throw new GameError(400, $"No {timer} on land {landId}");
        SpeedUp(call, running, tokens);
        var answer = CityAnswer(call, landId);
        answer["user_items"] = Child(call.state, "userItems").DeepClone();
        return answer;
    }

    /// <summary>
    /// Brings a running timer's completion date forward: with jewels, one a started minute left, to now; with the
    /// request's tokens (speedup_token_id, amount), by each token's value in seconds.
    /// </summary>
    void SpeedUp(Call call, JsonObject running, bool tokens)
    {
        var now = Now();
        var left = Long(running["completionDate"]) - now;
        if (tokens)
        {
            running["completionDate"] = Long(running["completionDate"]) - UseSpeedupTokens(call);
        }
        else
        {
            TakeJewels(call.state, left > 0 ? (left + 59) / 60 : 0);
            running["completionDate"] = now;
        }
    }

    /// <summary>The speedup tokens asked for (speedup_token_id, amount) are used up: answers the seconds they take off.</summary>
    long UseSpeedupTokens(Call call)
    {
        int tokenId = call.Int("speedup_token_id"), amount = call.Int("amount");
        var item = Child(call.state, "userItems")[tokenId.ToString()] as JsonObject;
        var count = Int(item?["count"]);
        if (amount <= 0 || amount > count || Int(techTree["items"]?[tokenId.ToString()]?["type"]) != 1)
        {
            throw new GameError(400, $"Not {amount} speedup tokens {tokenId}: {count} owned");
        }
        item["count"] = count - amount;
        item["lastModified"] = Now();
        return Long(techTree["items"][tokenId.ToString()]["value"]) * amount;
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

    // The troop pools of the client's TroopStore: the city's (type 0, id 1) and a land PvE march's (type 2, the land).
    const string CITY_POOL = "0", PVE_MARCH_POOL = "2";
    // Where a dragon is while it leads a land PvE march: the client's MarchType.ATTACK_LAND_PVE.
    const int ATTACK_LAND_PVE = 309;

    static JsonObject Troops(JsonObject state, string poolType, string poolId)
    {
        var pool = Child(Child(Child(state, "userTroops"), poolType), poolId);
        Child(pool, "injuredAmount");
        return Child(pool, "amount");
    }

    /// <summary>A change of the troop pools: every pool gets the next version, which the client's store goes by.</summary>
    static void NextTroopsVersion(JsonObject state)
    {
        foreach (var pool in Child(state, "userTroops").SelectMany(type => type.Value.AsObject()).Select(p => p.Value.AsObject()))
        {
            pool["version"] = Long(pool["version"]) + 1;
        }
    }

    /// <summary>
    /// The troops asked for leave the city for the land's PvE camp, led by the dragons asked for (the player's, at
    /// home, and away with the march until it ends); the fight runs for the camp's combat time.
    /// </summary>
    JsonObject AttackLandPve(Call call)
    {
        var landId = call.Int("land_id");
        var id = landId.ToString();
        SettleCity(call.state);
        var land = Land(call.state, id);
        var pve = land["landPve"] == null ? null : (techTree["landPves"] as JsonObject)?.Select(p => p.Value)
            .FirstOrDefault(p => Int(p["landId"]) == landId && Int(p["landPveIndex"]) == Int(land["landPve"]["landPveIndex"]));
        if (pve == null || land["landCombat"] != null)
        {
            throw new GameError(400, $"Nothing to attack on land {landId}");
        }
        var heroes = JsonNode.Parse(call.Text("heroes") ?? "[]").AsArray().Select(h => Int(h)).ToList();
        var leading = Heroes(call.state).Where(h => heroes.Contains(Int(h["heroType"])) && h["locationType"] == null).ToList();
        if (heroes.Count == 0 || leading.Count != heroes.Count)
        {
            throw new GameError(400, "A dragon of the player's at home must lead the march");
        }
        var sent = JsonNode.Parse(call.Text("troops") ?? "{}").AsObject();
        var city = Troops(call.state, CITY_POOL, "1");
        if (!sent.Any(t => Num(t.Value) > 0) || sent.Any(t => Num(t.Value) < 0 || Num(t.Value) > Num(city[t.Key])))
        {
            throw new GameError(400, "Not enough troops");
        }
        var march = Troops(call.state, PVE_MARCH_POOL, id);
        foreach (var (troop, amount) in sent)
        {
            city[troop] = Long(city[troop]) - Long(amount);
            march[troop] = Long(amount);
        }
        NextTroopsVersion(call.state);
        foreach (var hero in leading)
        {
            hero["locationType"] = ATTACK_LAND_PVE;
            hero["locationId"] = landId;
        }
        var now = Now();
        land["landCombat"] = new JsonObject
        {
            ["landId"] = landId,
            ["combatInstanceId"] = NextCombatId(call.state),
            ["startDate"] = now,
            ["completionDate"] = now + Long(pve["combatTime"]),
            ["heroes"] = new JsonArray(heroes.Select(h => (JsonNode)h).ToArray()),
        };
        return CityAnswer(call, landId);
    }

    static List<JsonObject> Heroes(JsonObject state) => (state["userHeroes"] as JsonArray ?? new JsonArray()).Select(h => h.AsObject()).ToList();

    static int NextCombatId(JsonObject state) => Child(state, "combats").Select(c => int.Parse(c.Key)).DefaultIfEmpty(0).Max() + 1;

    /// <summary>
    /// The fight's end: the march wins when its troops' attack reaches the camp's. A won camp is gone and its land
    /// left with corpses to clear; a lost march is killed. Survivors go home, and the fight is kept as a combat
    /// report under "combats" in the shape of the client's Combat.
    /// </summary>
    void CompleteLandCombat(JsonObject state, string landId, JsonObject land, JsonObject combat)
    {
        var pve = techTree["landPves"].AsObject().Select(p => p.Value).First(p => Int(p["landId"]) == int.Parse(landId) && Int(p["landPveIndex"]) == Int(land["landPve"]["landPveIndex"]));
        var march = Troops(state, PVE_MARCH_POOL, landId);
        var attack = march.Sum(t => Num(techTree["troops"][t.Key]?["stats"]?["1"]?["attack"]) * Num(t.Value));
        var won = attack >= Num(pve["attack"]);
        var city = Troops(state, CITY_POOL, "1");
        var troops = new JsonObject();
        foreach (var (troop, amount) in march)
        {
            long sent = Long(amount), survived = won ? sent : 0;
            city[troop] = Long(city[troop]) + survived;
            troops[troop] = new JsonObject { ["level"] = 1, ["amount"] = sent, ["survivedAmount"] = survived, ["injuredAmount"] = 0, ["killedAmount"] = sent - survived };
        }
        Child(Child(state, "userTroops"), PVE_MARCH_POOL).Remove(landId);
        foreach (var hero in Heroes(state).Where(h => Int(h["locationId"]) == int.Parse(landId) && Int(h["locationType"]) == ATTACK_LAND_PVE))
        {
            hero.Remove("locationType");
            hero.Remove("locationId");
        }
        NextTroopsVersion(state);
        var user = users.First(u => states[u["userId"].ToString()] == state);
        long sentCount = march.Sum(t => Long(t.Value)), killed = won ? 0 : sentCount;
        var heroes = new JsonArray((combat["heroes"] as JsonArray ?? new JsonArray()).Select(h => (JsonNode)new JsonObject { ["heroType"] = Int(h), ["heroRank"] = 1, ["heroTier"] = 1, ["level"] = 1 }).ToArray());
        Child(state, "combats")[combat["combatInstanceId"].ToString()] = new JsonObject
        {
            ["combatInstanceId"] = combat["combatInstanceId"].DeepClone(),
            ["attackerType"] = 100,
            ["attackerId"] = user["userId"].DeepClone(),
            ["attackerName"] = user["username"]?.DeepClone(),
            ["defenderType"] = 101,
            ["defenderId"] = pve["id"].DeepClone(),
            ["defenderName"] = pve["name"].DeepClone(),
            ["landId"] = int.Parse(landId),
            ["startTime"] = combat["startDate"].DeepClone(),
            ["endTime"] = combat["completionDate"].DeepClone(),
            ["completed"] = true,
            ["attackerSuccess"] = won,
            ["result"] = won ? 1 : 0,
            ["targetSurvival"] = !won,
            ["participants"] = new JsonArray(
                new JsonObject
                {
                    ["ownerType"] = 100, ["ownerId"] = user["userId"].DeepClone(), ["ownerName"] = user["username"]?.DeepClone(),
                    ["side"] = 1, ["action"] = 0, ["troops"] = troops, ["heroes"] = heroes,
                    ["troopSurvivedCount"] = sentCount - killed, ["troopKilledCount"] = killed, ["attackBase"] = (long)attack, ["attackTotal"] = (long)attack,
                },
                new JsonObject
                {
                    ["ownerType"] = 101, ["ownerId"] = pve["id"].DeepClone(), ["ownerName"] = pve["name"].DeepClone(),
                    ["side"] = 2, ["action"] = 0, ["attackBase"] = pve["attack"].DeepClone(), ["attackTotal"] = pve["attack"].DeepClone(),
                }),
            ["loots"] = new JsonObject { [user["userId"].ToString()] = new JsonArray() },
        };
        land.Remove("landCombat");
        if (won)
        {
            Child(state, "lands").Remove(landId);
            LandState(state, landId)["state"] = UNEXPLORED;
            LandState(state, landId).Remove("landPveIndex");
        }
    }

    /// <summary>The player's dragons asked for defend the city; the others no longer do.</summary>
    JsonObject AssignDefence(Call call)
    {
        var heroes = JsonNode.Parse(call.Text("heroes") ?? "[]").AsArray().Select(h => Int(h)).ToList();
        if (heroes.Except(Heroes(call.state).Select(h => Int(h["heroType"]))).Any())
        {
            throw new GameError(400, "Only the player's dragons can defend the city");
        }
        foreach (var hero in Heroes(call.state))
        {
            hero["defending"] = heroes.Contains(Int(hero["heroType"]));
        }
        return new JsonObject { ["user_heroes"] = call.state["userHeroes"].DeepClone() };
    }
}
