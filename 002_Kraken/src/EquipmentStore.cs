using System.Collections.Generic;
using JALMELIO.Observation;
using Kraken.Timer;

/// <summary>
/// Holds the player's equipment (by id and by experience unit id, from "user_equipment"), the
/// equipped pieces per slot (those with a location), and the running craftings (by equipment id, from "craftings"), from
/// responses and game-state snapshots.
/// </summary>
public class EquipmentStore : KrakenBaseStore<EquipmentStore> {

    public readonly ObservableDictionary<int, UserExperienceUnit> userEquipment;
    public readonly ObservableDictionary<int, UserExperienceUnit> unitMappedUserEquipment;
    public readonly ObservableDictionary<ExperienceUnitSlot, UserExperienceUnit> equippedEquipment;
    public readonly ObservableDictionary<int, Crafting> crafts;

    public EquipmentStore() {
        storeTrx.Add(userEquipment = new ObservableDictionary<int, UserExperienceUnit>());
        storeTrx.Add(unitMappedUserEquipment = new ObservableDictionary<int, UserExperienceUnit>());
        storeTrx.Add(equippedEquipment = new ObservableDictionary<ExperienceUnitSlot, UserExperienceUnit>());
        storeTrx.Add(crafts = new ObservableDictionary<int, Crafting>());

        RemoteClient remote = KrakenApplication.Instance.remoteClient;
        remote.AddResponseHook<List<UserExperienceUnit>>("user_equipment", this, OnUserEquipmentUpdate);
        remote.AddResponseHook<List<Crafting>>("craftings", this, OnCraftingsUpdate);
    }

    public void OnGameStateUpdate(GameState gameState) {
        OnUserEquipmentUpdate(gameState.userEquipment);
        OnCraftingsUpdate(gameState.craftings);
    }

    /// <summary>
    /// The list is the player's whole equipment; a piece with a location is equipped in its slot.
    /// </summary>
    public void OnUserEquipmentUpdate(List<UserExperienceUnit> equipment) {
        if (equipment == null) {
            return;
        }
        var trx = new AggregatedTransactional(userEquipment, unitMappedUserEquipment, equippedEquipment);
        var hasTrx = trx.BeginTransaction();
        userEquipment.Clear();
        unitMappedUserEquipment.Clear();
        equippedEquipment.Clear();
        foreach (var unit in equipment) {
            if (unit == null) {
                continue;
            }
            userEquipment[unit.id] = unit;
            unitMappedUserEquipment[unit.experienceUnitId] = unit;
            if (unit.location != null) {
                equippedEquipment[unit.location.slot] = unit;
            }
        }
        if (hasTrx) {
            trx.CommitTransaction();
        }
    }

    /// <summary>
    /// The list holds every running crafting; finished ones are dropped.
    /// </summary>
    public void OnCraftingsUpdate(List<Crafting> craftings) {
        if (craftings == null) {
            return;
        }
        var hasTrx = crafts.BeginTransaction();
        crafts.Clear();
        foreach (var crafting in craftings) {
            if (crafting != null) {
                crafts[crafting.GetID()] = crafting;
            }
        }
        if (hasTrx) {
            crafts.CommitTransaction();
        }
    }
}
