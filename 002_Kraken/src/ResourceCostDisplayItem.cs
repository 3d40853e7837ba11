/*
 * Pooled row showing one resource cost with its icon, amount and title, colored and checked
 * according to whether the requirement is met.
 */
using UnityEngine;
using UnityEngine.UI;
using JALMELIO;
using System;
using TMPro;

public class ResourceCostDisplayItem : MonoBehaviour, IPoolableLifecycleListener
{
	[Header("Resource Description")]
	public Image resourceIcon;
	public TextMeshProUGUI resourceAmount;
	public Image completedIcon;
	public Sprite requirementMet;
	public Sprite requirementNotMet;
	public Color requirementMetColor;
	public Color requirementNotMetColor;

	#region IPoolableLifecycleListener

	public void OnInitialized()
	{
	}

	public void OnGrantedFromPool()
	{
	}

	public void OnReturnToPool()
	{
		// Releases the icon asset queried in SetResource with this item as owner before the row is
		// reused.
		AssetStore.Instance.ClearQueriedAssets(this);
	}

	#endregion

	public void SetResource(ResourceType type, float amount, bool isRequirementMet)
	{
		resourceIcon.sprite = AssetStore.Instance.GetRewardIconAsset(this, Reward.Type.RESOURCE, (int) type, SizeVarientSprite.Size.SMALL);
		// The amount is truncated to a whole number before formatting, so 1500.7 is shown from
		// 1500, followed by the resource's title.
		resourceAmount.text = KrakenUtility.FormatDecimal((long) amount, true, true) + " " + SingletonBehaviour<StringContainerController>.Instance.resourceStringContainer.AssetByType(type).title;
		resourceAmount.color = isRequirementMet ? requirementMetColor : requirementNotMetColor;
		completedIcon.sprite = isRequirementMet ? requirementMet : requirementNotMet;
	}
}
