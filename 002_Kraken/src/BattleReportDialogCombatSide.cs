/*
 * Builds one side (attacker or defender) of a battle report dialog from a combat and its processed
 * data. Setup first cleans any items left from the previous fill. It then picks the side's
 * collection and names and fills the header texts. Unless the report is empty, it fills the troop,
 * hero and ally sections. Troop and hero items come from the two pools passed to Setup, and the
 * stored fields let SetupTroops, SetupHeroes, SetupAllies and Clean work on the same side without
 * taking it again as an argument.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[Serializable]
public class BattleReportDialogCombatSide
{
    /// <summary>
    /// Pools handed in by Setup; troop items go through the troop group layouts, dragon items are
    /// taken directly in SetupHeroes.
    /// </summary>
    private ObjectPool troopItemPool;
    private ObjectPool dragonItemPool;

    private CombatSide  combatSide;
    private CombatSideCollection collection;
    /// <summary>
    /// Per-player breakdown used by the solo layouts, chosen in Setup from the side's collection.
    /// </summary>
    private CombatParticipantCollection soloCollection;

    private bool showStats;
    /// <summary>
    /// When true, Setup fills only the header and leaves the troop, hero and ally sections as they
    /// are after Clean.
    /// </summary>
    private bool isEmptyReport = false;


    public TMP_Text powerText;
    public StatLayoutController participantCountLayout;
    public TMP_Text initiatorText;
    /// <summary>
    /// Dragon items taken from the pool by SetupHeroes, kept so that Clean can release them.
    /// </summary>
    private List<BattleReportDialogDragonItemController> dragonItems = new List<BattleReportDialogDragonItemController>();

    public BattleReportDialogTroopGroupController totalTroopKilledLayout;
    public BattleReportDialogTroopGroupController totalTroopInjuredLayout;
    public BattleReportDialogTroopGroupController totalTroopSurvivedLayout;
    public BattleReportDialogTroopGroupController totalTroopGarrisonedLayout;

    public BattleReportDialogTroopGroupController soloTroopKilledLayout;
    public BattleReportDialogTroopGroupController soloTroopInjuredLayout;
    public BattleReportDialogTroopGroupController soloTroopSurvivedLayout;
    public BattleReportDialogTroopGroupController soloTroopGarrisonedLayout;

    public LayoutGroup heroLayout;
    public StatLayoutController heroStatLayout;

    public CombatAllyLayoutController allyLayout;

    /// <summary>
    /// Fills the whole side. The state fields are stored before any Setup* helper runs because
    /// those helpers read them instead of taking parameters.
    /// </summary>
    public void Setup(Combat combat, ProcessedCombatData processedCombatData, CombatSide combatSide, ObjectPool troopItemPool, ObjectPool dragonItemPool, bool showStats, bool isEmptyReport = false) {
        // The same side object is reused across reports, so items from the last fill are released
        // before new ones are taken.
        Clean();

        this.combatSide = combatSide;
        this.troopItemPool = troopItemPool;
        this.dragonItemPool = dragonItemPool;
        this.showStats = showStats;
        this.isEmptyReport = isEmptyReport;

        string sideName;
        string groupName;
        string nickName;
        bool showSolo = false;
        if(combatSide == CombatSide.ATTACKER) {
            collection = processedCombatData.attacker;
            sideName = "Attacker";
            groupName = combat.attackerGroupName;
            nickName = combat.attackerName;

            // The attacker breakdown is shown only for rally combats started by the viewing
            // player's own group.
            showSolo = combat.IsRallyCombat && combat.attackerGroupId == GroupStore.Instance.groupId;
        }
        else {
            collection = processedCombatData.defender;
            sideName = "Defender";
            groupName = combat.defenderGroupName;
            nickName = combat.defenderName;

            // The defender breakdown is shown whenever the defender had any reinforcements.
            showSolo = combat.defenderReinforceSize > 0;
        }

        // If this is the viewing user's side, the breakdown shows the collection's viewingTarget;
        // otherwise it shows the initiator.
        soloCollection = (combatSide == processedCombatData.userSide) ? collection.viewingTarget : collection.initiator;

        string biomeKey = WorldService.GetBiomeName(combat.x, combat.y);

        // participant stat
        participantCountLayout.statText = string.Format("{0}", collection.participants.Count);
        // Pluralises the label with a leading space: 1 participant gives " Attacker", 0 or 3 give
        // " Attackers".
        participantCountLayout.labelText = string.Format(" {0}{1}", sideName, (collection.participants.Count != 1) ? "s" : string.Empty);

        initiatorText.text = KrakenUtility.FormatUserName(nickName, null, groupName);

        // Power is the collection's total attack, masked as "???" when stats are hidden.
        if(showStats) powerText.text = KrakenUtility.FormatDecimal(collection.all.attackTotal);
        else powerText.text = "???";


        if(!isEmptyReport) {
            // side combat items
            SetupTroops(showSolo);

            // hero stat
            SetupHeroes(biomeKey);

            // ally stat
            SetupAllies(biomeKey);
        }
    }

    public void SetupTroops(bool showSolo) {
        totalTroopSurvivedLayout.Setup(collection.all.troopSurvivedList, troopItemPool, showStats);
        totalTroopInjuredLayout.Setup(collection.all.troopInjuredList, troopItemPool, showStats);
        // Only the killed layout gets the killed flag and the side's total troop count.
        totalTroopKilledLayout.Setup(collection.all.troopKilledList, troopItemPool, showStats, true, collection.all.troopTotalCount);
        // The garrisoned layout is left in its empty view for attackers, so none of their troops
        // are listed there.
        if(combatSide == CombatSide.ATTACKER) {
            // DONTTOUCH, to match the combat engine calculation, attacker is nver garrison troop
            totalTroopGarrisonedLayout.isEmpty = true;
        }
        else {
            totalTroopGarrisonedLayout.Setup(collection.all.troopGarrisonedList, troopItemPool, showStats);
        }

        if(showSolo) {
            soloTroopSurvivedLayout.Setup(soloCollection.troopSurvivedList, troopItemPool, showStats);
            soloTroopInjuredLayout.Setup(soloCollection.troopInjuredList, troopItemPool, showStats);
            // The solo killed layout also gets the breakdown owner's name, which replaces its
            // section title.
            soloTroopKilledLayout.Setup(soloCollection.troopKilledList, troopItemPool, showStats, true, soloCollection.troopTotalCount, soloCollection.ownerName);
            if(combatSide == CombatSide.ATTACKER) {
                // DONTTOUCH, to match the combat engine calculation, attacker is nver garrison troop
                soloTroopGarrisonedLayout.isEmpty = true;
            }
            else {
                soloTroopGarrisonedLayout.Setup(soloCollection.troopGarrisonedList, troopItemPool, showStats);
            }
        }
        else {
            // With no breakdown, all four solo layouts show their empty view instead of stale
            // content.
            soloTroopKilledLayout.isEmpty = true;
            soloTroopInjuredLayout.isEmpty = true;
            soloTroopSurvivedLayout.isEmpty = true;
            soloTroopGarrisonedLayout.isEmpty = true;
        }
    }

    public void SetupHeroes(string biome) {
        // One dragon item per hero is taken from the pool and parented under heroLayout. Each is
        // tracked so that Clean can release it.
        foreach(CombatHero combatHero in collection.all.heroes) {
            BattleReportDialogDragonItemController dragonItem = dragonItemPool.GetObject().GetComponent<BattleReportDialogDragonItemController>();
            dragonItem.Setup(combatHero, showStats);
            dragonItem.transform.SetParent(heroLayout.transform);
            dragonItems.Add(dragonItem);
        }

        // The biome is shown even when stats are hidden; only the bonus value is masked.
        heroStatLayout.SetBiome(biome);
        if(showStats) heroStatLayout.SetBonus(collection.all.heroAttackMultiplier);
        else heroStatLayout.statText = "???";
    }

    public void SetupAllies(string biome) {
        // With stats, the ally count and the biome multiplier come from the collection. Without
        // them, only the biome is shown and both numbers read "???".
        if(showStats) {
            allyLayout.SetCount(collection.all.allyCount);
            allyLayout.SetBiomeMultiplier(biome, collection.all.allyAttackMultiplier);
        }
        else {
            allyLayout.countLayout.statText = "???";
            allyLayout.bonusLayout.SetBiome(biome);
            allyLayout.bonusLayout.statText = "???";
        }
    }

    public void Clean() { // clean up the item when its not displayed
        // Each layout is checked for null, since Clean runs at the start of every Setup and a
        // serialized reference may be unassigned.
        if(totalTroopKilledLayout != null) {
            totalTroopKilledLayout.Clean();
        }
        if(totalTroopInjuredLayout != null) {
            totalTroopInjuredLayout.Clean();
        }
        if(totalTroopSurvivedLayout != null) {
            totalTroopSurvivedLayout.Clean();
        }
        if(totalTroopGarrisonedLayout != null) {
            totalTroopGarrisonedLayout.Clean();
        }

        if(soloTroopSurvivedLayout != null) {
            soloTroopSurvivedLayout.Clean();
        }
        if(soloTroopInjuredLayout != null) {
            soloTroopInjuredLayout.Clean();
        }
        if(soloTroopKilledLayout != null) {
            soloTroopKilledLayout.Clean();
        }
        if(soloTroopGarrisonedLayout != null) {
            soloTroopGarrisonedLayout.Clean();
        }

        if(allyLayout != null) {
            allyLayout.Clean();
        }

        // Destroy is called on each tracked dragon item and the list is cleared, so the next
        // SetupHeroes starts from none.
        foreach(BattleReportDialogDragonItemController dragonItem in dragonItems) {
            dragonItem.Destroy();
        }
        dragonItems.Clear();
    }
}
