/*
 * A pooled UI item that shows one bonus as an icon and a "+" percent text. When the bonus is
 * buffed, the text uses the buffed outline material and the reward gradient; otherwise it uses the
 * plain outline and the blue gradient. BonusData carries the sprite, value and buffed flag that
 * Setup takes. Font materials are queried from AssetStore with this item as the owner, and
 * ReturnToPool releases them before the item goes back to the pool.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BonusData
{
    public Sprite bonusIcon;
    public float bonusValue;
    public bool isBuffed;

    public BonusData(Sprite bonusIcon, float bonusValue, bool isBuffed)
    {
        this.bonusIcon = bonusIcon;
        this.bonusValue = bonusValue;
        this.isBuffed = isBuffed;
    }
}

public class BonusIconValueDisplayItemController : PoolableObject
{
    public Image bonusIcon;
    public TMP_Text bonusText;

    private AssetStore assetStore
    {
        get
        {
            return AssetStore.Instance;
        }
    }

    private ColorAssetContainer colorAsset
    {
        get
        {
            return SingletonBehaviour<AssetContainerController>.Instance.colorAsset;
        }
    }

    /// <summary>
    /// base.Setup runs first, then styling is picked from isBuffed, then the icon and text are set.
    /// </summary>
    public void Setup(Sprite bonusIconSprite, float bonusValue, bool isBuffed)
    {
        base.Setup();
        FontMaterialAssetContainer fontAssets = assetStore.GetFontMaterials(this);
        if (isBuffed)
        {
            bonusText.fontMaterial = fontAssets.titleOutlineBuffed;
            bonusText.colorGradientPreset = colorAsset.rewardOwned;
        }
        else
        {
            bonusText.fontMaterial = fontAssets.titleOutline;
            bonusText.colorGradientPreset = colorAsset.blueGradient;
        }
        bonusIcon.sprite = bonusIconSprite;
        // The value is formatted by the DisplayPercent rule and prefixed with a plus sign.
        bonusText.text = string.Format("+{0}", AttributeDisplayRule.DisplayPercent.ApplyRule(bonusValue));
    }

    protected override bool ReturnToPool()
    {
        // Assets queried under this item as owner are released here, so a reused item does not
        // keep them.
        assetStore.ClearQueriedAssets(this);
        return base.ReturnToPool();
    }
}
