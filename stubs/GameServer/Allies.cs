// Part of the game server stand-in: allies. Each player's ally record ("ally" in its state: cost, attack bonus per
// biome, the owner's user id) is hired for its cost in gold while the player has a free ally slot (the
// ally_slots_addition of its buildings and requirements in the tech tree) and dropped for a share of it back
// (config.json's "ally"); the owner's totals ("allyStatsInfo") follow from the allies it holds. Unlootable resources
// are collected into the player's resources. Another player's profile carries its user, clan link, ally record and
// ally totals.
using System.Text.Json.Nodes;

public partial class Game
{
    static readonly string[] Biomes = Enumerable.Range(1, 8).Select(b => $"biome{b}AttackMultiplier").ToArray();

    void AddAllyRoutes()
    {
        // A user entry of the data file may hold parts of its state ("state": ally record, clan link).
        foreach (var user in users)
        {
            foreach (var part in user["state"] as JsonObject ?? new JsonObject())
            {
                states[user["userId"].ToString()][part.Key] = part.Value.DeepClone();
            }
        }
        foreach (var id in states.Keys)
        {
            states[id]["allyStatsInfo"] = AllyStats(id);
        }
        routes["game/ally/get_status"] = call => new JsonObject { ["ally"] = AllyOf(Id(call.user)), ["ally_stats_info"] = AllyStats(Id(call.user)) };
        routes["game/ally/get_allies"] = call => AllyList(OwnedBy(Id(call.user)));
        routes["game/ally/search_allies"] = call => AllyList(Others(call)
            .Where(id => AllyCost(id) >= call.Int("min_cost", 0) && AllyCost(id) <= call.Int("max_cost", int.MaxValue))
            .OrderByDescending(AllyCost).Skip(call.Int("offset", 0)).Take(call.Int("limit", 25)));
        routes["game/ally/search_allies_by_username"] = call => AllyList(Others(call)
            .Where(id => UserById(id)["username"].ToString().Contains(call.Text("ally_username") ?? "", StringComparison.OrdinalIgnoreCase)));
        routes["game/ally/buy_ally"] = BuyAlly;
        routes["game/ally/get_drop_ally_refund"] = call => new JsonObject { ["amount"] = DropRefund(OwnAlly(call)) };
        routes["game/ally/drop_ally"] = DropAlly;
        routes["game/resource/collect_unlootable_resources"] = CollectUnlootable;
        routes["game/user/get_other_user_packet"] = OtherUserPacket;
    }

    static string Id(JsonObject user) => user["userId"].ToString();

    JsonObject UserById(string id) => users.FirstOrDefault(u => Id(u.AsObject()) == id)?.AsObject() ?? throw new GameError(404, $"No user {id}");

    static JsonObject Record(JsonObject state, string key) => state[key] as JsonObject ?? (JsonObject)(state[key] = new JsonObject());

    long AllyCost(string id) => Record(states[id], "ally")["cost"]?.GetValue<long>() ?? 0;

    IEnumerable<string> OwnedBy(string owner) => states.Keys.Where(id => Record(states[id], "ally")["ownerId"]?.ToString() == owner);

    IEnumerable<string> Others(Call call) => users.Select(u => Id(u.AsObject())).Where(id => id != Id(call.user));

    JsonObject AllyList(IEnumerable<string> ids) => new JsonObject { ["allies"] = new JsonArray(ids.Select(id => (JsonNode)AllyOf(id)).ToArray()) };

    /// <summary>A player as an ally: who they are, their clan tag, cost, bonuses and owner.</summary>
    JsonObject AllyOf(string id)
    {
        var user = UserById(id);
        var record = Record(states[id], "ally");
        var ally = new JsonObject { ["userId"] = user["userId"].DeepClone(), ["avatarType"] = user["avatarType"]?.DeepClone(), ["avatarId"] = user["avatarId"]?.DeepClone(), ["cost"] = AllyCost(id) };
        AddUserAndClan(ally, id);
        foreach (var biome in Biomes)
        {
            ally[biome] = record[biome]?.GetValue<int>() ?? 0;
        }
        if (record["ownerId"] is JsonNode owner)
        {
            ally["owner"] = AddUserAndClan(new JsonObject { ["userId"] = owner.DeepClone() }, owner.ToString());
        }
        return ally;
    }

    /// <summary>Adds the player's name and, while a member, its clan's id and tag.</summary>
    JsonObject AddUserAndClan(JsonObject into, string id)
    {
        into["username"] = UserById(id)["username"].DeepClone();
        var info = states[id]["groupInfo"];
        if (info != null && info["role"]?.GetValue<int>() != Pending)
        {
            into["groupId"] = info["groupId"].DeepClone();
            into["groupTag"] = info["groupTag"]?.DeepClone();
        }
        return into;
    }

    /// <summary>The owner's totals: how many allies, their summed cost and bonuses.</summary>
    JsonObject AllyStats(string owner)
    {
        var owned = OwnedBy(owner).Select(id => Record(states[id], "ally")).ToList();
        var stats = new JsonObject { ["count"] = owned.Count, ["totalCost"] = owned.Sum(a => a["cost"]?.GetValue<long>() ?? 0), ["resourceBonus"] = 0 };
        foreach (var biome in Biomes)
        {
            stats[biome] = owned.Sum(a => a[biome]?.GetValue<int>() ?? 0);
        }
        return stats;
    }

    /// <summary>Takes (or with a negative amount gives) gold: resource 1 of the player's state, brought up to date.</summary>
    void PayGold(JsonObject state, long amount)
    {
        SettleCity(state);
        var gold = Record(Record(state, "resources"), "1");
        var left = (long)Num(gold["amount"]) - amount;
        if (left < 0)
        {
            throw new GameError(400, "Not enough gold");
        }
        gold["amount"] = left;
    }

    JsonObject AllyAnswer(Call call, string allyId)
    {
        call.state["allyStatsInfo"] = AllyStats(Id(call.user));
        return new JsonObject { ["updatedAlly"] = AllyOf(allyId), ["ally_stats_info"] = AllyStats(Id(call.user)), ["resources"] = call.state["resources"].DeepClone() };
    }

    /// <summary>Hires the ally at the cost the client saw; a changed cost or too little gold refuses it.</summary>
    JsonObject BuyAlly(Call call)
    {
        var id = call.Int("ally_user_id").ToString();
        var record = Record(states[id], "ally");
        if (id == Id(call.user) || record["ownerId"]?.ToString() == Id(call.user))
        {
            throw new GameError(400, "You can't hire this ally");
        }
        if (call.Int("expected_cost") != AllyCost(id))
        {
            throw new GameError(400, "The ally's cost has changed");
        }
        if (OwnedBy(Id(call.user)).Count() >= AllySlots(call.state))
        {
            throw new GameError(400, "All your ally slots are taken");
        }
        PayGold(call.state, AllyCost(id));
        record["ownerId"] = call.user["userId"].DeepClone();
        return AllyAnswer(call, id);
    }

    /// <summary>The ally slots the buildings standing and the requirements reached give (their ally_slots_addition).</summary>
    int AllySlots(JsonObject state)
    {
        var buildings = Child(state, "lands").Select(l => l.Value?["userBuilding"]).Where(b => b != null)
            .Select(b => TechTreeNode("buildings", b["levelRegenUnitId"].ToString())?["stats"]?[b["level"].ToString()]);
        var requirements = Child(state, "userRequirements").Select(r => TechTreeNode("requirements", r.Key)?["levels"]?[r.Value["level"].ToString()]);
        return buildings.Concat(requirements).Sum(stats => Int(stats?["attributes"]?["ally_slots_addition"]));
    }

    string OwnAlly(Call call)
    {
        var id = call.Int("ally_user_id").ToString();
        UserById(id);
        return Record(states[id], "ally")["ownerId"]?.ToString() == Id(call.user) ? id : throw new GameError(400, "Not your ally");
    }

    long DropRefund(string id) => AllyCost(id) * config["ally"]["dropRefundPercent"].GetValue<int>() / 100;

    JsonObject DropAlly(Call call)
    {
        var id = OwnAlly(call);
        PayGold(call.state, -DropRefund(id));
        Record(states[id], "ally").Remove("ownerId");
        return AllyAnswer(call, id);
    }

    JsonObject CollectUnlootable(Call call)
    {
        SettleCity(call.state);
        foreach (var resource in Record(call.state, "unlootableResources").ToList())
        {
            var held = Record(Record(call.state, "resources"), resource.Key);
            held["amount"] = Num(held["amount"]) + Num(resource.Value);
        }
        call.state["unlootableResources"] = new JsonObject();
        return new JsonObject { ["resources"] = call.state["resources"].DeepClone(), ["unlootable_resources"] = new JsonObject() };
    }

    JsonObject OtherUserPacket(Call call)
    {
        var id = call.Int("other_user_id").ToString();
        var otherUser = new JsonObject
        {
            ["user"] = PublicUser(UserById(id)),
            ["groupInfo"] = states[id]["groupInfo"]?.DeepClone(),
            ["ally"] = AllyOf(id),
            ["allyStatsInfo"] = AllyStats(id),
        };
        otherUser["user"].AsObject().Remove("state");
        // The chat's player options show the clan's tag beside the name.
        otherUser["user"]["groupId"] = states[id]["groupInfo"]?["groupId"]?.DeepClone();
        otherUser["user"]["groupTag"] = states[id]["groupInfo"]?["groupTag"]?.DeepClone();
        return new JsonObject { ["otherUser"] = otherUser };
    }
}
