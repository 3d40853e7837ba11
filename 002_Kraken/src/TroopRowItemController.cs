/*
 * Fills one table row with three troop or hero slots. Setup passes each item to SetupEntry, which
 * hides the slot for null, or shows level, count and an asynchronously loaded icon for a troop or
 * a hero. Icon requests are made with this row as owner, and Clean clears them when the row is
 * recycled.
 */
using System;
using Tacticsoft;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A cell used with <see cref="TroopsDialogController"/> which provides a
/// grid-like view of troop attributes, such as id and count.
/// </summary>
public class TroopRowItemController : TableViewCell
{
    /// <summary>
    /// Groups one slot's widgets; marking it Serializable lets Unity assign them in the inspector.
    /// </summary>
    [Serializable]
    public class Entry
    {
        public GameObject container;
        public Image icon;
        public Text level;
        public Text amount;
    }

    public Entry left;
    public Entry middle;
    public Entry right;

    private AssetStore assetStore { get { return AssetStore.Instance; } }

    /// <summary>
    /// Setup for display.
    /// </summary>
    /// <param name="i1">The info for left.</param>
    /// <param name="i2">The info for middle.</param>
    /// <param name="i3">The info for right.</param>
    public void Setup(TroopRowItem i1, TroopRowItem i2, TroopRowItem i3)
    {
        AccessibleTechTree techTree = Singleton<TechTreeStore>.Instance.techTree;
        SetupEntry(left, i1, techTree);
        SetupEntry(middle, i2, techTree);
        SetupEntry(right, i3, techTree);
    }

    public override void Clean()
    {
        // Clears pending icon queries owned by this row before the base cleanup runs.
        AssetStore.Instance.ClearQueriedAssets(this);
        base.Clean();
    }

    private void SetupEntry(Entry entry, TroopRowItem item, AccessibleTechTree techTree)
    {
        // A null item hides its slot. A non-null item that is neither a TroopItem nor a HeroItem
        // leaves the slot as it was.
        if (item == null)
        {
            entry.container.SetActive(false);
        }
        else if (item is TroopItem)
        {
            TroopItem troopItem = item as TroopItem;
            entry.container.SetActive(true);
            AssetStore.Instance.GetTroopIconAssetAsync(this, troopItem.troopId, troopItem.level, (Sprite sprite) =>
            {
                entry.icon.sprite = sprite;
            }, true);
            entry.level.text = string.Format("Lv {0}", troopItem.level);
            entry.amount.text = string.Format("{0} {1:n0}", "×", troopItem.amount);
        }
        else if (item is HeroItem)
        {
            HeroItem heroItem = item as HeroItem;
            entry.container.SetActive(true);
            assetStore.GetHeroListAssetAsync(this, heroItem.heroType, heroItem.heroRank, (Sprite sprite) =>
            {
                entry.icon.sprite = sprite;
            }, true);
            entry.level.text = string.Format("Lv {0}", heroItem.level);
            // A hero always counts as one, so it shows "× 1".
            entry.amount.text = string.Format("{0} {1:n0}", "×", 1);
        }
    }
}
