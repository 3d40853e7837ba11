// Part of the game server stand-in: the store, the personal chests and the inventory. The store's catalogue (its
// sections, the products sold for points and the app-store packs) is config.json's "store"; a product bought takes
// its price in jewels and gives its rewards, as often as its promotion allows. A chest that unlocks is collectable
// once its unlocking's time is up. Items are used from the player's own (resource tokens, energy, a shield on the
// city, a teleport of the city) or bought with jewels.
using System.Text.Json.Nodes;

public partial class Game
{
    // The client's CounterUnitType of the items used here, and the state a chest has once it is unlocked.
    const int RESOURCE_TOKEN = 2, PVE_ENERGY = 4, SHIELD = 5, TELEPORT = 9, COLLECTABLE_CHEST = 2;

    void AddStoreRoutes()
    {
        foreach (var state in states.Values)
        {
            ToTimestamps(state["unlockings"]);
            ToTimestamps(state["userEnergy"]);
        }
        routes["game/android/get_products"] = call => StoreAnswer(call, new JsonObject());
        routes["game/purchase/buy_local_store_product"] = BuyLocalStoreProduct;
        routes["game/poll/unlocking"] = call =>
        {
            SettleChests(call.state);
            return Slices(call, ("unlockings", "unlockings"), ("user_reward_containers", "userRewardContainers"));
        };
        routes["game/resource/use_resource_tokens"] = UseResourceTokens;
        routes["game/resource/use_pve_energy_items"] = UseEnergyItems;
        routes["game/points/buy_item"] = BuyItem;
        routes["game/world/apply_instant_spell"] = ApplyShield;
        routes["game/world/send_user_casting_march"] = Teleport;
    }

    /// <summary>The catalogue under the hooks' keys and the products packet's, each product with the player's purchases of it.</summary>
    JsonObject StoreAnswer(Call call, JsonObject answer)
    {
        var store = config["store"];
        var bought = Child(call.state, "storePurchases");
        var local = store["localProducts"].DeepClone().AsArray();
        foreach (var product in local)
        {
            product["promoPurchaseCount"] = Int(bought[product["productId"].ToString()]);
        }
        answer["iap_products"] = store["iapProducts"].DeepClone();
        answer["local_products"] = local;
        answer["sorting_categories"] = store["sortingCategories"].DeepClone();
        answer["iapProducts"] = store["iapProducts"].DeepClone();
        answer["localProducts"] = local.DeepClone();
        return answer;
    }

    /// <summary>
    /// A product sold for points: refused once bought as often as its promotion allows or when the jewels are short;
    /// otherwise its price is taken and its rewards given (each between its least and most).
    /// </summary>
    JsonObject BuyLocalStoreProduct(Call call)
    {
        var id = call.Text("product_id");
        var product = config["store"]["localProducts"].AsArray().FirstOrDefault(p => p["productId"].ToString() == id)
            ?? throw new GameError(404, $"No product {id}");
        var bought = Child(call.state, "storePurchases");
        if (product["promoMaxPurchaseCount"] != null && Int(bought[id]) >= Int(product["promoMaxPurchaseCount"]))
        {
            throw new GameError(400, "You have already purchased this promotion!");
        }
        TakeJewels(call.state, (product["costs"]?.AsArray() ?? new JsonArray()).Where(c => Int(c["costType"]) == 1).Sum(c => Long(c["amount"])));
        bought[id] = Int(bought[id]) + 1;
        var rewards = new JsonArray(product["rewardDescriptions"].AsArray().Select(r => (JsonNode)new JsonObject
        {
            ["rewardType"] = r["rewardType"].DeepClone(),
            ["rewardId"] = r["rewardAssetId"].DeepClone(),
            ["amount"] = Random.Shared.Next(Int(r["minCount"]), Int(r["maxCount"]) + 1),
        }).ToArray());
        return StoreAnswer(call, GiveRewards(call, rewards));
    }

    /// <summary>Every unlocking whose time is up ends, its chest now collectable.</summary>
    static void SettleChests(JsonObject state)
    {
        var unlockings = state["unlockings"] as JsonArray ?? new JsonArray();
        foreach (var unlocking in unlockings.Where(u => Long(u["completionDate"]) <= Now()).ToList())
        {
            var chest = (state["userRewardContainers"] as JsonArray)?.FirstOrDefault(c => Int(c["instanceId"]) == Int(unlocking["rewardContainerInstanceId"]));
            if (chest != null)
            {
                chest["state"] = COLLECTABLE_CHEST;
            }
            unlockings.Remove(unlocking);
        }
    }

    /// <summary>Takes amount of the player's item, which must be of the kind asked; refuses more than are held.</summary>
    JsonObject TakeItems(JsonObject state, int itemId, int amount, int kind)
    {
        var item = Child(state, "userItems")[itemId.ToString()] as JsonObject;
        var held = Int(item?["count"]);
        var unit = techTree["items"]?[itemId.ToString()];
        if (unit == null || Int(unit["type"]) != kind)
        {
            throw new GameError(400, $"No such item {itemId}");
        }
        if (amount <= 0 || amount > held)
        {
            throw new GameError(400, $"Not enough {unit["name"]}: {held} of {amount}");
        }
        item["count"] = held - amount;
        item["lastModified"] = Now();
        return unit.AsObject();
    }

    static void AddItems(JsonObject state, string itemId, long amount)
    {
        var items = Child(state, "userItems");
        var held = Long(items[itemId]?["count"]);
        items[itemId] = new JsonObject { ["counterUnitId"] = long.Parse(itemId), ["count"] = held + amount, ["lastModified"] = Now() };
    }

    /// <summary>Each token adds its value to its resource (beyond the cap, as a token's gain is the player's own).</summary>
    JsonObject UseResourceTokens(Call call)
    {
        int amount = call.Int("amount");
        SettleCity(call.state);
        var token = TakeItems(call.state, call.Int("resource_token_id"), amount, RESOURCE_TOKEN);
        var resource = Child(call.state, "resources")[token["resourceId"].ToString()];
        resource["amount"] = Num(resource["amount"]) + Num(token["value"]) * amount;
        return Slices(call, ("resources", "resources"), ("user_items", "userItems"));
    }

    /// <summary>The energy refilled up to now, then each item's value added (beyond the cap).</summary>
    JsonObject UseEnergyItems(Call call)
    {
        int amount = call.Int("amount");
        var item = TakeItems(call.state, call.Int("energy_item_id"), amount, PVE_ENERGY);
        var energy = Child(Child(call.state, "userEnergy"), "1");
        double now = Now(), current = Num(energy["amount"]), cap = Num(energy["cap"]);
        if (current < cap)
        {
            current = Math.Min(cap, current + Num(energy["rate"]) * (now - Num(energy["lastUpdated"])));
        }
        energy["amount"] = current + Num(item["value"]) * amount;
        energy["lastUpdated"] = now;
        return Slices(call, ("user_energy", "userEnergy"), ("user_items", "userItems"));
    }

    /// <summary>Items bought for their price in jewels.</summary>
    JsonObject BuyItem(Call call)
    {
        var id = call.Int("item_id");
        var count = call.Int("count");
        var price = Long(techTree["items"]?[id.ToString()]?["pointsCost"]);
        if (price <= 0 || count <= 0)
        {
            throw new GameError(400, $"Item {id} is not sold");
        }
        TakeJewels(call.state, price * count);
        AddItems(call.state, id.ToString(), count);
        return Slices(call, ("bank_accounts", "bankAccounts"), ("user_items", "userItems"));
    }

    /// <summary>A shield item cast on the player's city: the shield lasts the item's value longer (from now when none is up).</summary>
    JsonObject ApplyShield(Call call)
    {
        var site = CitySite(call.user["userId"]);
        if (Int(site["x"]) != call.Int("target_x") || Int(site["y"]) != call.Int("target_y"))
        {
            throw new GameError(400, "A shield is cast on your own city.");
        }
        var shield = TakeItems(call.state, call.Int("spell_id"), 1, SHIELD);
        var city = Child(call.state, "userCity");
        var expiry = Math.Max(Now(), Long(city["shieldExpiryTime"])) + Long(shield["value"]);
        city["shieldExpiryTime"] = expiry;
        site["state"] = 1;
        site["stateExpiryTime"] = expiry;
        return SiteAnswer(call, site);
    }

    /// <summary>The player's city as it is now: its shield, its site on the realm and the items left.</summary>
    static JsonObject SiteAnswer(Call call, JsonObject site)
    {
        var answer = Slices(call, ("user_city", "userCity"), ("user_items", "userItems"));
        answer["world_state"] = new JsonObject { ["sites"] = new JsonObject { [Key(PLAYER_SITE, Int(site["objectId"]))] = site.DeepClone() }, ["marches"] = new JsonObject() };
        return answer;
    }

    /// <summary>The teleport spell moves the player's city to a free place at once; its march has nothing left to travel.</summary>
    JsonObject Teleport(Call call)
    {
        int x = call.Int("target_x"), y = call.Int("target_y");
        var site = CitySite(call.user["userId"]);
        if (World("sites").Any(s => Int(s.Value["x"]) == x && Int(s.Value["y"]) == y))
        {
            throw new GameError(400, "The place is taken.");
        }
        TakeItems(call.state, call.Int("spell_id"), 1, TELEPORT);
        site["x"] = x;
        site["y"] = y;
        Child(call.state, "userCity")["lastCastingTime"] = Now();
        var answer = SiteAnswer(call, site);
        answer["worldState"] = answer["world_state"].DeepClone();
        answer["requestMarchType"] = 305;
        return answer;
    }
}
