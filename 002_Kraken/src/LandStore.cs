using System;
using System.Collections.Generic;
using JALMELIO.Observation;

/// <summary>
/// Holds the player's city lands: each land by id from "lands" (building, construction, clearing,
/// city combat, PvE camp, drops) and each land's state from "user_land_states", from responses and
/// game-state snapshots. The running constructions, clearings and city combats are also kept by
/// land id so a land's view can watch just its own timers. Answers which land is being built,
/// cleared or fought over and which one can be built on or cleared next.
/// </summary>
public class LandStore : KrakenBaseStore<LandStore> {

    public const int NO_LAND = -1;

    public readonly ObservableDictionary<int, Land> lands;
    public readonly ObservableDictionary<int, UserLandState> userLandStates;
    public readonly ObservableDictionary<int, Construction> userConstructions;
    public readonly ObservableDictionary<int, Exploration> userExplorations;
    public readonly ObservableDictionary<int, CityCombat> userCityCombats;

    public LandStore() {
        storeTrx.Add(lands = new ObservableDictionary<int, Land>());
        storeTrx.Add(userLandStates = new ObservableDictionary<int, UserLandState>());
        storeTrx.Add(userConstructions = new ObservableDictionary<int, Construction>());
        storeTrx.Add(userExplorations = new ObservableDictionary<int, Exploration>());
        storeTrx.Add(userCityCombats = new ObservableDictionary<int, CityCombat>());

        RemoteClient remote = KrakenApplication.Instance.remoteClient;
        remote.AddResponseHook<Dictionary<int, Land>>("lands", this, OnLandsUpdate);
        remote.AddResponseHook<Dictionary<int, UserLandState>>("user_land_states", this, OnUserLandStatesUpdate);
    }

    public void OnGameStateUpdate(GameState gameState) {
        OnLandsUpdate(gameState.lands);
        OnUserLandStatesUpdate(gameState.userLandStates);
    }

    // ------------ Updates ------------

    /// <summary>
    /// Lands in the payload replace the stored ones (a poll of one land sends only that land).
    /// </summary>
    public void OnLandsUpdate(Dictionary<int, Land> newLands) {
        if (newLands == null) {
            return;
        }
        var trx = new AggregatedTransactional(lands, userConstructions, userExplorations, userCityCombats);
        var hasTrx = trx.BeginTransaction();
        foreach (var kv in newLands) {
            int landId = kv.Key;
            Land land = kv.Value;
            if (land == null) {
                lands.Remove(landId);
            } else {
                lands[landId] = land;
            }
            SetOrRemove(userConstructions, landId, land != null ? land.construction : null);
            SetOrRemove(userExplorations, landId, land != null ? land.exploration : null);
            SetOrRemove(userCityCombats, landId, land != null ? land.landCombat : null);
        }
        if (hasTrx) {
            trx.CommitTransaction();
        }
    }

    public void OnUserLandStatesUpdate(Dictionary<int, UserLandState> states) {
        if (states == null) {
            return;
        }
        var hasTrx = userLandStates.BeginTransaction();
        foreach (var kv in states) {
            SetOrRemove(userLandStates, kv.Key, kv.Value);
        }
        if (hasTrx) {
            userLandStates.CommitTransaction();
        }
    }

    /// <summary>
    /// Writes only real changes, so key observers are told only about lands that changed.
    /// </summary>
    private static void SetOrRemove<T>(ObservableDictionary<int, T> dictionary, int key, T value) where T : class {
        T current;
        bool present = dictionary.TryGetValue(key, out current);
        if (value == null) {
            if (present) {
                dictionary.Remove(key);
            }
        } else if (!present || !ReferenceEquals(current, value)) {
            dictionary[key] = value;
        }
    }

    // ------------ Queries ------------

    public int constructionCount {
        get { return userConstructions.Count; }
    }

    public int explorationCount {
        get { return userExplorations.Count; }
    }

    /// <summary>
    /// A builder is free when fewer constructions run than there are construction slots.
    /// </summary>
    public bool ConstructionAvailable() {
        return constructionCount < KrakenConfig.Instance.constructionSlots;
    }

    /// <summary>
    /// Level of the town hall, 0 before one is built.
    /// </summary>
    public int townHallLevel {
        get {
            foreach (var land in lands.Values) {
                if (land != null && land.userBuilding != null && land.userBuilding.Building != null
                    && land.userBuilding.Building.type == Building.Type.TOWN_HALL) {
                    return land.userBuilding.level;
                }
            }
            return 0;
        }
    }

    /// <summary>
    /// Where each building stands: building id to the lands holding it and their levels.
    /// </summary>
    public Dictionary<int, List<UserBuildingLocation>> BuildingOnLand {
        get {
            var result = new Dictionary<int, List<UserBuildingLocation>>();
            foreach (var kv in lands) {
                var building = kv.Value != null ? kv.Value.userBuilding : null;
                if (building == null) {
                    continue;
                }
                List<UserBuildingLocation> locations;
                if (!result.TryGetValue(building.levelRegenUnitId, out locations)) {
                    result[building.levelRegenUnitId] = locations = new List<UserBuildingLocation>();
                }
                locations.Add(new UserBuildingLocation(kv.Key, building.levelRegenUnitId));
            }
            return result;
        }
    }

    public bool GetConstructionLand(out Land land, out int landId) {
        foreach (var kv in lands) {
            if (kv.Value != null && kv.Value.construction != null) {
                land = kv.Value;
                landId = kv.Key;
                return true;
            }
        }
        land = null;
        landId = NO_LAND;
        return false;
    }

    public int GetConstructionLandID() {
        Land land;
        int landId;
        GetConstructionLand(out land, out landId);
        return landId;
    }

    public int GetExplorationLandID() {
        return FirstLand(land => land.exploration != null);
    }

    /// <summary>
    /// The land being cleared, as shown to the player ("" when none).
    /// </summary>
    public string GetFormattedExplorationLandID() {
        int landId = GetExplorationLandID();
        return landId == NO_LAND ? string.Empty : string.Format("#{0}", landId);
    }

    public int GetCombatLandId() {
        return FirstLand(land => land.landCombat != null);
    }

    /// <summary>
    /// A land held by a PvE camp.
    /// </summary>
    public int GetCityPveLandId() {
        return FirstState(state => state.state == LandState.PVE);
    }

    /// <summary>
    /// A cleared, empty land with nothing being built on it where some building can go.
    /// </summary>
    public int GetConstructableLandId() {
        return FirstState(state => state.state == LandState.UNBUILT && !userConstructions.ContainsKey(state.landId)
            && LandService.ConstructionAvailableByLand(state.landId));
    }

    /// <summary>
    /// An uncleared land not being cleared.
    /// </summary>
    public int GetExplorableLandId() {
        return FirstState(state => state.state == LandState.UNEXPLORED && !userExplorations.ContainsKey(state.landId));
    }

    /// <summary>
    /// Among the city's land views that match, the first by the given order.
    /// </summary>
    public bool TryGetLandId(out int landId, Func<CityLayoutLandController, bool> match, Comparison<CityLayoutLandController> order) {
        landId = NO_LAND;
        var layout = CityLayoutController.Instance;
        if (layout == null) {
            return false;
        }
        var candidates = new List<CityLayoutLandController>();
        foreach (var controller in layout.landControllers.Values) {
            if (controller != null && match(controller)) {
                candidates.Add(controller);
            }
        }
        if (candidates.Count == 0) {
            return false;
        }
        if (order != null) {
            candidates.Sort(order);
        }
        landId = candidates[0].landId;
        return true;
    }

    /// <summary>
    /// The stats' value of each listed attribute, 0 for the ones the stats do not have.
    /// </summary>
    public Dictionary<string, float> GetAttributesFromBuildingStats(BuildingStats stats, IEnumerable<string> attributeKeys) {
        var result = new Dictionary<string, float>();
        if (attributeKeys == null) {
            return result;
        }
        foreach (var key in attributeKeys) {
            float value = 0;
            if (stats != null && stats.attributes != null && stats.attributes.ContainsKey(key)) {
                value = Convert.ToSingle(stats.attributes[key]);
            }
            result[key] = value;
        }
        return result;
    }

    private int FirstLand(Func<Land, bool> match) {
        int found = NO_LAND;
        foreach (var kv in lands) {
            if (kv.Value != null && match(kv.Value) && (found == NO_LAND || kv.Key < found)) {
                found = kv.Key;
            }
        }
        return found;
    }

    private int FirstState(Func<UserLandState, bool> match) {
        int found = NO_LAND;
        foreach (var kv in userLandStates) {
            if (kv.Value != null && match(kv.Value) && (found == NO_LAND || kv.Key < found)) {
                found = kv.Key;
            }
        }
        return found;
    }
}
