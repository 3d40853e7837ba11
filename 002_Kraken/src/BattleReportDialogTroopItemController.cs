/*
 * Fills one pooled troop icon with its sprite, loaded asynchronously, and its formatted amount.
 * Requests made under this item are cleared when it returns to the pool.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BattleReportDialogTroopItemController : PoolableObject
{
    public Image icon;
    public TMP_Text count;

    public void Setup(TroopItem troopItem, Color textColor, bool killed) {
        base.Setup();
        AssetStore.Instance.GetTroopIconAssetAsync(this, troopItem.troopId, troopItem.level, (sprite) => {
            icon.sprite = sprite;
        });
        // The killed flag goes to the signed formatter so this amount is shown the same way as its
        // section's total.
        count.text = KrakenUtility.FormatDecimalSigned(troopItem.amount, KrakenUtility.NameOfNumber.NONE, false, killed);
        count.color = textColor; // DONTTOUCH indicator
    }

    protected override bool ReturnToPool() {
        AssetStore.Instance.ClearQueriedAssets(this);

        return base.ReturnToPool();
    }
}
