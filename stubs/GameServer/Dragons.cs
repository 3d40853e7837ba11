// Part of the game server stand-in: the dragons (heroes) and their relics. A dragon is hired (hatched) with its
// shards, fed food items for experience (its level follows the tech tree's level curve, up to its tier's top level),
// tiered up (evolved) and ranked up (powered up) for the tech tree's costs on timers, one at a time, sped up with
// jewels or speedup tokens, and completed when the state is next read. A relic goes into a slot of its dragon's tier;
// one is crafted from a recipe of the relic (its inputs taken) on a crafting timer that gives the relic when it ends.
using System.Text.Json.Nodes;

public partial class Game
{
    const int DRAGON_FOOD = 6, RELIC = 7;

    void AddDragonRoutes()
    {
        routes["game/hero/hire"] = Hire;
        routes["game/hero/feed_v2"] = call => Feed(call, JsonNode.Parse(call.Text("counter_unit_amount_map") ?? "{}").AsObject()
            .ToDictionary(food => int.Parse(food.Key), food => Int(food.Value)));
        routes["game/hero/feed"] = call => Feed(call, new Dictionary<int, int> { [call.Int("counter_unit_id")] = call.Int("amount") });
        routes["game/hero/tier_up"] = call => StartHeroTimer(call, "heroTierTimers", "expected_tier");
        routes["game/hero/rank_up"] = call => StartHeroTimer(call, "heroRankTimers", "expected_rank");
        routes["game/hero/speedup_tier_up"] = call => SpeedupHero(call, "heroTierTimers", "expected_tier", false);
        routes["game/hero/speedup_tier_up_with_tokens"] = call => SpeedupHero(call, "heroTierTimers", "expected_tier", true);
        routes["game/hero/speedup_rank_up"] = call => SpeedupHero(call, "heroRankTimers", "expected_rank", false);
        routes["game/hero/gamestate"] = DragonAnswer;
        routes["game/hero/equip_relic"] = EquipRelic;
        routes["game/item/craft_relic"] = CraftRelic;
        routes["game/poll/equipment"] = DragonAnswer;
    }

    static JsonArray List(JsonObject state, string field)
    {
        if (state[field] is not JsonArray list)
        {
            state[field] = list = new JsonArray();
        }
        return list;
    }

    JsonNode HeroTier(JsonObject hero, int tier) => techTree["heroTiers"]?[hero["heroType"].ToString()]?[tier.ToString()];
    JsonNode HeroRank(JsonObject hero, int rank) => techTree["heroRanks"]?[hero["heroType"].ToString()]?[rank.ToString()];

    static JsonObject Hero(Call call, bool active = true)
    {
        var hero = Heroes(call.state).FirstOrDefault(h => Int(h["heroType"]) == call.Int("hero_type"));
        if (hero == null || (active && hero["active"]?.GetValue<bool>() != true))
        {
            throw new GameError(400, $"No dragon {call.Text("hero_type")}{(active ? " hatched" : "")}");
        }
        return hero;
    }

    /// <summary>A changed dragon gets the next row version, which the client's store goes by.</summary>
    static void Changed(JsonObject hero) => hero["rowVersion"] = Long(hero["rowVersion"]) + 1;

    /// <summary>The dragons, their timers, items, relics being crafted and what paid for them, brought up to now.</summary>
    JsonObject DragonAnswer(Call call)
    {
        SettleCity(call.state);
        return new JsonObject
        {
            ["user_heroes"] = List(call.state, "userHeroes").DeepClone(),
            ["hero_tier_timers"] = List(call.state, "heroTierTimers").DeepClone(),
            ["hero_rank_timers"] = List(call.state, "heroRankTimers").DeepClone(),
            ["user_items"] = Child(call.state, "userItems").DeepClone(),
            ["user_equipment"] = List(call.state, "userEquipment").DeepClone(),
            ["craftings"] = List(call.state, "craftings").DeepClone(),
            ["resources"] = call.state["resources"]?.DeepClone(),
            ["bank_accounts"] = Child(call.state, "bankAccounts").DeepClone(),
        };
    }

    /// <summary>
    /// Completes the dragon timers and craftings whose time is up (a tier's relic slots start empty, a rank starts
    /// at its shards; a crafted relic is added) and sets each dragon's level from its experience.
    /// </summary>
    void SettleHeroes(JsonObject state)
    {
        var now = Now();
        foreach (var (field, key) in new[] { ("heroTierTimers", "heroTier"), ("heroRankTimers", "heroRank") })
        {
            foreach (var timer in List(state, field).Where(t => Long(t["completionDate"]) <= now).ToList())
            {
                var hero = Heroes(state).First(h => Int(h["heroType"]) == Int(timer["heroType"]));
                hero[key] = Int(timer["expectedValue"]);
                hero["relicsFilled"] = key == "heroTier" ? 0 : Int(hero["relicsFilled"]);
                hero["rankShardsStart"] = Int(HeroRank(hero, Int(hero["heroRank"]))?["shardsRequired"]);
                Changed(hero);
                List(state, field).Remove(timer);
            }
        }
        foreach (var crafting in List(state, "craftings").Where(c => Long(c["completionDate"]) <= now).ToList())
        {
            var equipment = List(state, "userEquipment").First(e => Int(e["id"]) == Int(crafting["equipmentId"]));
            equipment["level"] = Int(crafting["equipmentLevel"]);
            AddItem(state, Int(equipment["experienceUnitId"]), Int(crafting["amount"]));
            List(state, "craftings").Remove(crafting);
        }
        foreach (var hero in Heroes(state).Where(h => h["active"]?.GetValue<bool>() == true))
        {
            var tier = HeroTier(hero, Int(hero["heroTier"]));
            var levels = techTree["heroLevelCurves"]?[tier?["levelCurveId"]?.ToString() ?? ""]?["levels"] as JsonObject;
            var reached = (levels ?? new JsonObject()).Select(l => (level: int.Parse(l.Key), start: Long(l.Value["experienceRequired"])))
                .Where(l => l.start <= Long(hero["experience"]) && l.level <= Int(tier?["maxLevel"])).DefaultIfEmpty((1, 0)).Max();
            var end = reached.level < Int(tier?["maxLevel"]) ? levels?[(reached.level + 1).ToString()]?["experienceRequired"] : null;
            if (Int(hero["level"]) != reached.level || Long(hero["levelExperienceStart"]) != reached.start || Long(hero["levelExperienceEnd"]) != Long(end))
            {
                hero["level"] = reached.level;
                hero["levelExperienceStart"] = reached.start;
                hero["levelExperienceEnd"] = end?.DeepClone();
                Changed(hero);
            }
        }
    }

    static JsonObject Item(JsonObject state, int itemId)
    {
        var items = Child(state, "userItems");
        if (items[itemId.ToString()] is not JsonObject item)
        {
            items[itemId.ToString()] = item = new JsonObject { ["counterUnitId"] = itemId, ["count"] = 0 };
        }
        return item;
    }

    static void AddItem(JsonObject state, int itemId, int count)
    {
        var item = Item(state, itemId);
        item["count"] = Int(item["count"]) + count;
        item["lastModified"] = Now();
    }

    /// <summary>Takes the items (id to count) from the player's, refusing all of them when one is short.</summary>
    static void TakeItems(JsonObject state, Dictionary<int, int> counts)
    {
        foreach (var (id, count) in counts)
        {
            if (count <= 0 || Int(Item(state, id)["count"]) < count)
            {
                throw new GameError(400, $"Not {count} of item {id}: {Int(Item(state, id)["count"])} owned");
            }
        }
        foreach (var (id, count) in counts)
        {
            AddItem(state, id, -count);
        }
    }

    /// <summary>A dragon not hatched yet hatches once it holds the shards of its first rank.</summary>
    JsonObject Hire(Call call)
    {
        var hero = Hero(call, false);
        var first = HeroRank(hero, 1);
        if (hero["active"]?.GetValue<bool>() == true || hero["unlocked"]?.GetValue<bool>() != true || first == null
            || Int(hero["shards"]) < Int(first["shardsRequired"]))
        {
            throw new GameError(400, $"Dragon {hero["heroType"]} can't hatch");
        }
        hero["active"] = true;
        hero["heroRank"] = 1;
        hero["heroTier"] = 1;
        hero["level"] = 1;
        hero["experience"] = 0;
        hero["rankShardsStart"] = Int(first["shardsRequired"]);
        Changed(hero);
        return DragonAnswer(call);
    }

    /// <summary>The food (item id to count) is eaten: each is dragon food of the dragon's biome (or of every biome).</summary>
    JsonObject Feed(Call call, Dictionary<int, int> food)
    {
        var hero = Hero(call);
        var biome = Int(HeroTier(hero, 1)?["biome"]);
        var items = food.Keys.Select(id => techTree["items"]?[id.ToString()]).ToList();
        if (food.Count == 0 || items.Any(item => Int(item?["type"]) != DRAGON_FOOD || (Int(item["biome"]) != 0 && Int(item["biome"]) != biome)))
        {
            throw new GameError(400, $"Dragon {hero["heroType"]} can't eat that");
        }
        TakeItems(call.state, food);
        hero["experience"] = Long(hero["experience"]) + food.Sum(f => Long(techTree["items"][f.Key.ToString()]["value"]) * f.Value);
        Changed(hero);
        return DragonAnswer(call);
    }

    /// <summary>
    /// A tier-up (every relic slot of the tier filled) or rank-up (the next rank's shards held) to the next one, its
    /// costs taken and its time set; one dragon timer runs at a time.
    /// </summary>
    JsonObject StartHeroTimer(Call call, string field, string expectedKey)
    {
        var hero = Hero(call);
        SettleCity(call.state);
        var expected = call.Int(expectedKey);
        var tiers = field == "heroTierTimers";
        var next = tiers ? HeroTier(hero, expected) : HeroRank(hero, expected);
        var ready = tiers
            ? (HeroTier(hero, Int(hero["heroTier"]))?["relicSlots"] as JsonObject ?? new JsonObject()).All(s => (Int(hero["relicsFilled"]) & (1 << (int.Parse(s.Key) - 1))) != 0)
            : Int(hero["shards"]) >= Int(next?["shardsRequired"]);
        if (next == null || expected != Int(hero[tiers ? "heroTier" : "heroRank"]) + 1 || !ready)
        {
            throw new GameError(400, $"Dragon {hero["heroType"]} can't go to {(tiers ? "tier" : "rank")} {expected}");
        }
        if (List(call.state, "heroTierTimers").Count + List(call.state, "heroRankTimers").Count > 0)
        {
            throw new GameError(400, "Another dragon is already powering up");
        }
        TakeResources(call.state, Costs(next, "costRes"));
        TakeJewels(call.state, Long(next["costPoints"]));
        var now = Now();
        List(call.state, field).Add(new JsonObject
        {
            ["heroType"] = hero["heroType"].DeepClone(),
            ["expectedValue"] = expected,
            ["startDate"] = now,
            ["completionDate"] = now + Long(next["costTime"]),
        });
        return DragonAnswer(call);
    }

    /// <summary>The dragon's running timer ends now for jewels (one a started minute left), or earlier by the tokens' time.</summary>
    JsonObject SpeedupHero(Call call, string field, string expectedKey, bool tokens)
    {
        var timer = List(call.state, field).FirstOrDefault(t => Int(t["heroType"]) == call.Int("hero_type") && Int(t["expectedValue"]) == call.Int(expectedKey))
            ?? throw new GameError(400, $"No timer of dragon {call.Text("hero_type")} to {call.Text(expectedKey)}");
        SpeedUp(call, timer.AsObject(), tokens);
        return DragonAnswer(call);
    }

    /// <summary>The relic of a slot of the dragon's tier goes in (one taken from the player's), if the dragon's level allows.</summary>
    JsonObject EquipRelic(Call call)
    {
        var hero = Hero(call);
        var slotId = call.Int("relic_slot");
        var slot = HeroTier(hero, Int(hero["heroTier"]))?["relicSlots"]?[slotId.ToString()];
        var filled = Int(hero["relicsFilled"]);
        if (slot == null || Int(slot["relicId"]) != call.Int("relic_id") || Num(hero["level"]) < Num(slot["levelRequired"]) || (filled & (1 << (slotId - 1))) != 0)
        {
            throw new GameError(400, $"Relic {call.Text("relic_id")} can't go in slot {slotId} of dragon {hero["heroType"]}");
        }
        TakeItems(call.state, new Dictionary<int, int> { [Int(slot["relicId"])] = 1 });
        hero["relicsFilled"] = filled | (1 << (slotId - 1));
        Changed(hero);
        return DragonAnswer(call);
    }

    /// <summary>
    /// A relic's recipe (recipe_id of its conversion map) is used recipe_count times: its inputs are taken and the
    /// relics come out of a crafting (a piece of equipment made to level 1) after the relic's craft time.
    /// </summary>
    JsonObject CraftRelic(Call call)
    {
        int relicId = call.Int("relic_id"), count = call.Int("recipe_count", 1);
        var relic = techTree["items"]?[relicId.ToString()];
        var recipe = relic?["conversionMap"]?[call.Text("recipe_id") ?? ""];
        if (Int(relic?["type"]) != RELIC || recipe == null || count <= 0)
        {
            throw new GameError(400, $"Relic {relicId} has no recipe {call.Text("recipe_id")}");
        }
        TakeItems(call.state, recipe["inputCounterUnits"].AsArray().ToDictionary(i => Int(i["counterUnitId"]), i => Int(i["count"]) * count));
        var equipment = List(call.state, "userEquipment");
        var id = equipment.Select(e => Int(e["id"])).DefaultIfEmpty(0).Max() + 1;
        equipment.Add(new JsonObject { ["id"] = id, ["experienceUnitId"] = relicId, ["experience"] = 0, ["level"] = 0 });
        var now = Now();
        List(call.state, "craftings").Add(new JsonObject
        {
            ["equipmentId"] = id,
            ["equipmentLevel"] = 1,
            ["amount"] = count,
            ["startDate"] = now,
            ["completionDate"] = now + Long(relic["craftTime"]),
        });
        return DragonAnswer(call);
    }
}
