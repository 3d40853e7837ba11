/*
 * Base relic card shared by the equippable, craftable and breakable cards. Setup stores the relic
 * and slot controller, requests the icon asynchronously, and fills in the name, owned count and
 * star count. Subclasses change relicOwnedCountFormat before Setup to restyle the count.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DragonRelicModalItem : MonoBehaviour {

    [Header("Relic Information")]
    public Image relicIcon;
    public Text relicName;
    public Text countText;
    public Text largeStarCountText;

    protected RelicCounterUnit relicCounterUnit;
    protected DragonSpireDialogRelicItemController relicItemController;

    /// <summary>
    /// By default a count of 3 is shown as "×3".
    /// </summary>
    protected string relicOwnedCountFormat = "×{0}";

    public virtual void Setup(RelicCounterUnit relicCounterUnit, DragonSpireDialogRelicItemController relicItemController) {
        // Calls Clean first, releasing assets queried for this card before new ones are requested.
        Clean();

        this.relicCounterUnit = relicCounterUnit;
        this.relicItemController = relicItemController;

        AssetStore.Instance.GetItemAssetAsync(gameObject, relicCounterUnit, (itemIcon) => {
            relicIcon.sprite = itemIcon;
        });

        relicName.text = relicCounterUnit.name;

        int rarity = relicCounterUnit.rarity;

        countText.text = String.Format(relicOwnedCountFormat, Singleton<ItemStore>.Instance.GetOwnedCount(relicCounterUnit.id));

        largeStarCountText.text = relicCounterUnit.stars.ToString();
    }

    public virtual void Clean() {
        AssetStore.Instance.ClearQueriedAssets(this);
    }
}
