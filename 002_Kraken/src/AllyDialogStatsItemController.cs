/*
 * Header row shared by the notice and own tabs. Setup records the parent dialog and tab, assigns
 * biomes to the three bonus layouts, and fills the stats. The parent calls UpdateStats again when
 * store values change. The notice tab shows the player's own ally cost and biome multipliers once
 * parent.allyStatusLoaded is true, and blanks before that. The own tab shows count, total cost,
 * resource bonus and combined biome multipliers.
 */
using UnityEngine;
using TMPro;
using JALMELIO;
using Tacticsoft;

public class AllyDialogStatsItemController : TableViewCell {

    public StatLayoutController ownCost;
    public StatLayoutController count;
    public StatLayoutController totalCost;
    public StatLayoutController resourceBonus;
    public StatLayoutController biome1Bonus;
    public StatLayoutController biome2Bonus;
    public StatLayoutController biome3Bonus;

    private AllyDialogController parent;
    private AllyDialogController.TabIndex tab;

    /// <summary>
    /// Biomes 3, 4 and 5 pair with the biome3 to biome5 multiplier fields shown through layouts 1
    /// to 3.
    /// </summary>
    public void Setup(AllyDialogController parent, AllyDialogController.TabIndex tab) {
        this.parent = parent;
        this.tab = tab;
        biome1Bonus.SetBiome(3, false);
        biome2Bonus.SetBiome(4, false);
        biome3Bonus.SetBiome(5, false);
        UpdateStats();
    }

    public void UpdateStats() {
        AllyStore store = AllyStore.Instance;
        if (tab == AllyDialogController.TabIndex.NoticeTab) {
            if (parent.allyStatusLoaded) {
                ownCost.statText = KrakenUtility.FormatDecimal(store.ally.val.cost, false);
                biome1Bonus.SetBonus(store.ally.val.biome3AttackMultiplier);
                biome2Bonus.SetBonus(store.ally.val.biome4AttackMultiplier);
                biome3Bonus.SetBonus(store.ally.val.biome5AttackMultiplier);
            } else {
                ownCost.statText = string.Empty;
                biome1Bonus.statText = string.Empty;
                biome2Bonus.statText = string.Empty;
                biome3Bonus.statText = string.Empty;
            }
        } else if (tab == AllyDialogController.TabIndex.OwnTab) {
            // Example: stats.count 3 and MaxCount 10 gives "3/10"; bonus and cap are shown as
            // percentages with one decimal, each with a "+" prefix.
            AllyStatsInfo stats = store.Stats;
            count.statText = string.Format("{0}/{1}",
                KrakenUtility.FormatDecimal(stats.count, false),
                KrakenUtility.FormatDecimal(store.MaxCount, false)
            );
            totalCost.statText = KrakenUtility.FormatDecimal(stats.totalCost, false);
            resourceBonus.statText = string.Format("+{0}/+{1}",
                KrakenUtility.FormatPercentage(store.ResourceBonus, 1),
                KrakenUtility.FormatPercentage(store.ResourceBonusCap, 1)
            );
            biome1Bonus.SetBonus(stats.biome3AttackMultiplier);
            biome2Bonus.SetBonus(stats.biome4AttackMultiplier);
            biome3Bonus.SetBonus(stats.biome5AttackMultiplier);
        }
    }

    /// <summary>
    /// This override clears only the three biome layouts.
    /// </summary>
    public override void Clean() {
        biome1Bonus.Clean();
        biome2Bonus.Clean();
        biome3Bonus.Clean();
    }

}
