/*
 * Shows a pooled reward cell with an icon, a text label and an optional star count. Every Setup
 * overload ends in the five-argument Setup. It requests the small icon asynchronously and fills in
 * the stars only when both star fields are assigned. It writes the label to the TMP text when one
 * exists and otherwise to the legacy Text.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RewardItemCellController : PoolableObject
{
	public Image icon;
	public Text label;
	public TMP_Text tmpLabel;

	public GameObject starsLayout;
	public TMP_Text starsText;

	/// <summary>
	/// Default label color used by the overloads that take only text, given as 8-bit channel values
	/// divided by 255.
	/// </summary>
	protected static Color defaultColor = new Color(1.0f * 71.0f / 255.0f, 1.0f * 62.0f / 255.0f, 1.0f * 124.0f / 255.0f, 1.0f);

	protected AssetStore assetStore
	{
		get
		{
			return AssetStore.Instance;
		}
	}

	public void Setup(Reward.Type rewardType, int rewardId, string text)
	{
		this.Setup(rewardType, rewardId, text, defaultColor);
	}

	public void Setup(Reward.Type rewardType, int rewardId, string text, Color color, bool inventoryFull = false)
	{
		this.assetStore.GetRewardIconAssetAsync(this, rewardType, rewardId, SizeVarientSprite.Size.SMALL, delegate (Sprite sprite)
		{
			this.icon.sprite = sprite;
		}, true);

		if (this.starsLayout != null && this.starsText != null)
		{
			int count = Reward.GetStars(rewardType, rewardId);
			this.starsText.text = string.Format("{0}", count);
			// The star layout is hidden when the count is zero or less.
			starsLayout.SetActive(count > 0);
		}

		if (tmpLabel != null)
		{
			tmpLabel.text = text;
			// When inventoryFull is set, the shared out-of-energy text color replaces the color
			// that was passed in.
			tmpLabel.color = inventoryFull ? SingletonBehaviour<AssetContainerController>.Instance.colorAsset.outOfEnergyText : color;
		}
		else
		{
			label.text = text;
			label.color = inventoryFull ? SingletonBehaviour<AssetContainerController>.Instance.colorAsset.outOfEnergyText : color;
		}
	}

	public void Setup(Reward.Type rewardType, int rewardId, int amount, bool positiveZero)
	{
		var text = KrakenUtility.FormatItemCount(amount, positiveZero);
		this.Setup(rewardType, rewardId, text);
	}

	public void Setup(Reward reward, bool positiveZero)
	{
		this.Setup(reward.rewardType, reward.rewardId, reward.amount, positiveZero);
	}

	public void Setup(Reward reward, bool positiveZero, Color color, bool inventoryFull = false)
	{
		var text = KrakenUtility.FormatItemCount(reward.amount, positiveZero);
		this.Setup(reward.rewardType, reward.rewardId, text, color, inventoryFull);
	}

	public void Setup(RewardDescription rewardDescription)
	{
		this.Setup(rewardDescription.rewardType, rewardDescription.rewardAssetId, rewardDescription.majorText);
	}

	public override bool Destroy()
	{
		// Clears assets queried under this component and drops the icon sprite before the base
		// teardown.
		this.assetStore.ClearQueriedAssets(this);

		this.icon.sprite = null;

		return base.Destroy();
	}
}
