/*
 * Setup stores the price and currency for callers to read back, writes the amount and picks the
 * icon; OnDisable releases the icons requested for this button.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Button showing a price: the amount and the icon of the currency it is paid in.
/// </summary>
public class CostButtonController : MonoBehaviour
{
    public TMPro.TMP_Text costText;
    public Image costIcon;

    public int cost { get; private set; }
    public ExtendedResourceType resourceType { get; private set; }

    public void Setup(int cost, ExtendedResourceType resourceType)
    {
        this.cost = cost;
        this.resourceType = resourceType;
        if (costText != null)
        {
            costText.text = KrakenUtility.FormatDecimal(cost, false, false);
        }
        if (costIcon != null)
        {
            // Jade uses the jewel reward icon; other currencies use the resource icon of their
            // base type.
            costIcon.sprite = resourceType == ExtendedResourceType.JADE
                ? AssetStore.Instance.GetRewardIconAsset(this, Reward.Type.JEWEL, 1, SizeVarientSprite.Size.SMALL)
                : AssetStore.Instance.GetRewardIconAsset(this, Reward.Type.RESOURCE, (int)resourceType.ToBaseType(), SizeVarientSprite.Size.SMALL);
        }
    }

    protected virtual void OnDisable()
    {
        if (AssetStore.Instance != null)
        {
            AssetStore.Instance.ClearQueriedAssets(this);
        }
    }
}
