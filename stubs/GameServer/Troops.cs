// Part of the game server stand-in: the troops' training and healing. A training takes the troop's costs times the
// amount and runs for its training time times the amount; a healing of injured troops takes their healing costs and
// runs for their healing time, or spends healing energy (the energy of type 2, the troop's attack a troop) and is done
// at once. One training and one healing run at a time ("troopTraining", "troopHealing" in the state); when the time
// is up the troops join the city's. Jewels or tokens finish either early.
using System.Text.Json;
using System.Text.Json.Nodes;

public partial class Game
{
    // The energy that heals troops: the key of "userEnergy" that the client's hospital reads.
    const string HEALING_ENERGY = "2";

    void AddTroopRoutes()
    {
        routes["game/purchase/buy_troops"] = BuyTroops;
        routes["game/points/buy_troop_training_speedup"] = call => SpeedupTroops(call, "troopTraining", false);
        routes["game/item/speedup_troop_training"] = call => SpeedupTroops(call, "troopTraining", true);
        routes["game/poll/troop_training"] = TroopAnswer;
        routes["game/purchase/heal_troops"] = HealTroops;
        routes["game/points/buy_troop_healing_speedup"] = call => SpeedupTroops(call, "troopHealing", false);
        routes["game/item/speedup_troop_healing"] = call => SpeedupTroops(call, "troopHealing", true);
        routes["game/poll/troop_healing"] = TroopAnswer;
    }

    /// <summary>A training or healing whose time is up adds its troops to the city's.</summary>
    static void SettleTroops(JsonObject state, long now)
    {
        foreach (var timer in new[] { "troopTraining", "troopHealing" })
        {
            if (state[timer] is JsonObject running && Long(running["completionDate"]) <= now)
            {
                var city = Troops(state, CITY_POOL, "1");
                foreach (var (troop, amount) in running["troops"].AsObject())
                {
                    city[troop] = Long(city[troop]) + Long(amount);
                }
                state.Remove(timer);
                NextTroopsVersion(state);
            }
        }
    }

    JsonNode TroopOf(int troopId) => TechTreeNode("troops", troopId.ToString()) ?? throw new GameError(400, $"No troop {troopId}");

    /// <summary>The amount asked for of the troop asked for (troop_id) starts training.</summary>
    JsonObject BuyTroops(Call call)
    {
        int troopId = call.Int("troop_id"), amount = call.Int("amount");
        SettleCity(call.state);
        var troop = TroopOf(troopId);
        if (amount <= 0 || troop["allowTraining"]?.GetValue<bool>() != true)
        {
            throw new GameError(400, $"{amount} of troop {troopId} can't be trained");
        }
        if (call.state["troopTraining"] != null)
        {
            throw new GameError(400, "A training is already running");
        }
        TakeResources(call.state, Costs(troop, "res").Select(cost => cost * amount).ToArray());
        call.state["troopTraining"] = TroopTimer(troopId, amount, Long(troop["trainingTime"]) * amount, new JsonObject { [troopId.ToString()] = amount });
        return TroopAnswer(call);
    }

    static JsonObject TroopTimer(int? troopId, long amount, long duration, JsonObject troops)
    {
        var now = Now();
        return new JsonObject { ["troopId"] = troopId, ["amount"] = amount, ["startDate"] = now, ["completionDate"] = now + duration, ["troops"] = troops };
    }

    /// <summary>
    /// The injured troops asked for ("troops": troop id to amount) are healed: with energy (use_energy) at once, else
    /// for their healing costs and over their healing time.
    /// </summary>
    JsonObject HealTroops(Call call)
    {
        SettleCity(call.state);
        var asked = JsonNode.Parse(call.Text("troops") ?? "{}").AsObject();
        var injured = Child(Child(Child(Child(call.state, "userTroops"), CITY_POOL), "1"), "injuredAmount");
        var healed = asked.Where(t => Long(t.Value) > 0).ToDictionary(t => t.Key, t => Long(t.Value));
        if (healed.Count == 0 || healed.Any(t => t.Value > Long(injured[t.Key])))
        {
            throw new GameError(400, "Not that many injured troops");
        }
        var useEnergy = call.Text("use_energy")?.ToLowerInvariant() == "true";
        if (!useEnergy && call.state["troopHealing"] != null)
        {
            throw new GameError(400, "A healing is already running");
        }
        var troops = healed.ToDictionary(t => t.Key, t => TroopOf(int.Parse(t.Key)));
        if (useEnergy)
        {
            SpendEnergy(call.state, healed.Sum(t => Num(troops[t.Key]["stats"]?["1"]?["attack"]) * t.Value));
        }
        else
        {
            TakeResources(call.state, Enumerable.Range(0, 4).Select(i => healed.Sum(t => Costs(troops[t.Key], "healingRes")[i] * t.Value)).ToArray());
            call.state["troopHealing"] = TroopTimer(healed.Count == 1 ? int.Parse(healed.Keys.First()) : null, healed.Values.Sum(),
                healed.Sum(t => Long(troops[t.Key]["healingTime"]) * t.Value), JsonSerializer.SerializeToNode(healed).AsObject());
        }
        // Healed with energy, the troops are back at once; else they are in the healing until it ends.
        var city = Troops(call.state, CITY_POOL, "1");
        foreach (var (troop, amount) in healed)
        {
            injured[troop] = Long(injured[troop]) - amount;
            city[troop] = Long(city[troop]) + (useEnergy ? amount : 0);
        }
        NextTroopsVersion(call.state);
        return TroopAnswer(call);
    }

    /// <summary>Takes the healing energy, brought up to date by its rate up to its cap.</summary>
    static void SpendEnergy(JsonObject state, double cost)
    {
        var energy = Child(state, "userEnergy")[HEALING_ENERGY] as JsonObject ?? throw new GameError(400, "No healing energy");
        double amount = Num(energy["amount"]), cap = Num(energy["cap"]);
        var now = Now();
        if (amount < cap)
        {
            amount = Math.Min(cap, amount + Num(energy["rate"]) * (now - Long(energy["lastUpdated"])));
        }
        if (cost > amount)
        {
            throw new GameError(400, $"Not enough energy: {Math.Floor(amount)} of {cost}");
        }
        energy["amount"] = amount - cost;
        energy["lastUpdated"] = now;
    }

    /// <summary>The running training or healing finished early.</summary>
    JsonObject SpeedupTroops(Call call, string timer, bool tokens)
    {
        var running = call.state[timer] as JsonObject ?? throw new GameError(400, $"No {timer} running");
        SpeedUp(call, running, tokens);
        return TroopAnswer(call);
    }

    /// <summary>The training and healing running (null when none), the troops, and what paid for them.</summary>
    JsonObject TroopAnswer(Call call)
    {
        SettleCity(call.state);
        JsonNode Timer(string key)
        {
            var copy = call.state[key]?.DeepClone().AsObject();
            copy?.Remove("troops");
            return copy;
        }
        return new JsonObject
        {
            ["troop_training"] = Timer("troopTraining"),
            ["troop_healing"] = Timer("troopHealing"),
            ["user_troops"] = Child(call.state, "userTroops").DeepClone(),
            ["user_energy"] = Child(call.state, "userEnergy").DeepClone(),
            ["resources"] = call.state["resources"].DeepClone(),
            ["bank_accounts"] = Child(call.state, "bankAccounts").DeepClone(),
            ["user_items"] = Child(call.state, "userItems").DeepClone(),
        };
    }
}
