using System;
using System.Collections.Generic;
using JALMELIO.Observation;

/// <summary>
/// Holds the player's items (counter units) by item id, from "user_items" responses and game-state
/// snapshots, and answers what the inventory screens ask: owned counts, the owned items of a kind,
/// dragon food and whether a relic can be crafted from what is owned.
/// </summary>
public class ItemStore : KrakenBaseStore<ItemStore> {

    public readonly ObservableDictionary<int, UserCounterUnit> userItems;

    public ItemStore() {
        storeTrx.Add(userItems = new ObservableDictionary<int, UserCounterUnit>());
        KrakenApplication.Instance.remoteClient.AddResponseHook<Dictionary<int, UserCounterUnit>>("user_items", this, OnUserItemsUpdate);
    }

    public void OnGameStateUpdate(GameState gameState) {
        OnUserItemsUpdate(gameState.userItems);
    }

    /// <summary>
    /// Items in the payload replace the stored counts; a null entry or a count of 0 removes the item.
    /// </summary>
    public void OnUserItemsUpdate(Dictionary<int, UserCounterUnit> items) {
        if (items == null) {
            return;
        }
        var hasTrx = userItems.BeginTransaction();
        foreach (var kv in items) {
            if (kv.Value == null || kv.Value.count <= 0) {
                userItems.Remove(kv.Key);
            } else {
                userItems[kv.Key] = kv.Value;
            }
        }
        if (hasTrx) {
            userItems.CommitTransaction();
        }
    }

    public int GetOwnedCount(int itemId) {
        UserCounterUnit item;
        return userItems.TryGetValue(itemId, out item) && item != null ? item.count : 0;
    }

    /// <summary>
    /// Every tech-tree item of the type (owned or not) that passes the filter.
    /// </summary>
    public List<T> GetItemsOfType<T>(CounterUnitType type, Predicate<T> filter = null) where T : CounterUnit {
        var result = new List<T>();
        var techTree = Singleton<TechTreeStore>.Instance.techTree;
        if (techTree == null || techTree.items == null) {
            return result;
        }
        foreach (var unit in techTree.items.Values) {
            var typed = unit as T;
            if (typed != null && unit.type == type && (filter == null || filter(typed))) {
                result.Add(typed);
            }
        }
        return result;
    }

    /// <summary>
    /// Dragon food the player owns, by item id.
    /// </summary>
    public Dictionary<int, DragonFoodCounterUnit> ownedHeroFoodItems {
        get {
            var result = new Dictionary<int, DragonFoodCounterUnit>();
            foreach (var food in GetItemsOfType<DragonFoodCounterUnit>(CounterUnitType.DragonFood, unit => GetOwnedCount(unit.id) > 0)) {
                result[food.id] = food;
            }
            return result;
        }
    }

    /// <summary>
    /// True when one of the relic's recipes can be made recipeCount times from owned items.
    /// </summary>
    public bool IsCraftable(int relicId, int recipeCount = 1) {
        var techTree = Singleton<TechTreeStore>.Instance.techTree;
        CounterUnit unit = null;
        if (techTree == null || techTree.items == null || !techTree.items.TryGetValue(relicId, out unit)) {
            return false;
        }
        var relic = unit as RelicCounterUnit;
        if (relic == null || relic.CraftMap == null) {
            return false;
        }
        foreach (var recipe in relic.CraftMap.Values) {
            if (recipe != null && recipe.IsSatisfied(userItems.BackingDictionary(), null, recipeCount)) {
                return true;
            }
        }
        return false;
    }
}
