/*
 * Shows an icon with a formatted count, taking the sprite directly or loading a reward's icon
 * asynchronously from the asset store with this instance as owner; Clean releases those queries
 * and clears the sprite.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class ItemCount
{
	public Image icon;

	public Text label;

	public GameObject separator;

	private AssetStore assetStore => AssetStore.Instance;

	private string GetText(int count, bool positiveZero)
	{
		return KrakenUtility.FormatItemCount(count, positiveZero, true, true);
	}

	public void Setup(Sprite sprite, int count, bool positiveZero)
	{
		icon.sprite = sprite;
		label.text = GetText(count, positiveZero);
	}

	public void SetupForReward(Reward reward, bool positiveZero)
	{
		assetStore.GetRewardIconAssetAsync(this, reward.rewardType, reward.rewardId, SizeVarientSprite.Size.SMALL, delegate(Sprite sprite)
		{
			icon.sprite = sprite;
		}, true);
		// The label is set at once, while the icon arrives later through the callback above.
		label.text = GetText(reward.amount, positiveZero);
	}

	public void SetActive(bool active)
	{
		icon.gameObject.SetActive(active);
		label.gameObject.SetActive(active);
		if (separator != null)
		{
			separator.SetActive(active);
		}
	}

	public void Clean()
	{
		assetStore.ClearQueriedAssets(this);
		icon.sprite = null;
	}
}
