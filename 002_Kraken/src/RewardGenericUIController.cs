/*
 * Fills a pooled reward slot with an icon, an amount and an optional detail line for one reward
 * type and id. The RewardDescription overload passes amount 0, so it shows no amount text; the
 * Reward overload passes the real amount. Both feed the protected SetUp, which resets its visuals
 * on each call because pooled slots are reused. Emit fires the animator trigger and EmitRewardHook
 * calls the stored action. Queried assets are cleared on Destroy and on return to the pool.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RewardGenericUIController : PoolableObject
{
	public Image icon;
	public Image background;
	public TextMeshProUGUI amountText;
	public Sprite defaultBackground;
	public Color previewAmountColor;
	public Color rewardAmountColor;

	public float defaultIconScale;

	[Header("Details")]
	public GameObject detailContainer;
	public TextMeshProUGUI detailText;
	public Image detailIcon;
	[SerializeField] public List<Reward.Type> detailedRewardTypes;

	private Animator animator;
	private Action emitRewardHook;

	public void SetUp(RewardDescription rewardDescription, bool received, bool emit, Action emitRewardHook = null)
	{
		this.SetUp(
			rewardDescription.rewardType,
			rewardDescription.rewardAssetId,
			0,
			received,
			emit,
			emitRewardHook,
			rewardDescription.majorText
		);
	}
	
	public void SetUp(Reward reward, bool received, bool emit, Action emitRewardHook = null)
	{
		this.SetUp(
			reward.rewardType,
			reward.rewardId,
			reward.amount,
			received,
			emit,
			emitRewardHook
		);
	}

	protected void SetUp(Reward.Type rewardType, int rewardId, long amount, bool received, bool emit, Action emitRewardHook = null, string description = null)
	{
		this.animator = GetComponent<Animator>();

		// Emitting slots start at zero scale with the animator on. Other slots turn the animator
		// off so it does not drive the transform.
		if (emit)
		{
			this.transform.localScale = Vector3.zero;
			this.animator.enabled = true;
		}
		else
		{
			this.animator.enabled = false;
		}

		this.emitRewardHook = emitRewardHook;

		var backgroundSprite = this.defaultBackground;
		var detailText = string.Empty;

		// Clears state left from an earlier use, since the branches below set these values only
		// for some reward types.
		this.icon.transform.localScale = Vector3.one;
		this.detailText.color = previewAmountColor;
		this.detailText.enableVertexGradient = false;
		this.detailIcon.gameObject.SetActive(false);

		AssetStore.Instance.GetRewardIconAssetAsync(
			gameObject,
			rewardType,
			rewardId,
			SizeVarientSprite.Size.SMALL,
			sprite => { this.icon.sprite = sprite; }
		);

		// Types listed in detailedRewardTypes keep the icon at scale 1 and show no background. All
		// other types get defaultIconScale and the background.
		if (this.detailedRewardTypes.Contains(rewardType))
		{
			this.background.enabled = false;
		}
		else
		{
			this.icon.transform.localScale *= defaultIconScale;
			this.background.enabled = true;
		}

		// An amount of 0 (as from a RewardDescription) or below leaves the amount text empty.
		this.amountText.text = amount > 0 ? KrakenUtility.FormatItemCount(amount) : string.Empty;
		this.amountText.color = received ? rewardAmountColor : previewAmountColor;

		if (rewardType == Reward.Type.ITEM)
		{
			CounterUnit counterUnit = Singleton<TechTreeStore>.Instance.techTree.items.GetValueOrNull(rewardId);
			// Only relic items get detail text and the gold gradient. Other items keep an empty
			// detail line.
			if (counterUnit != null && counterUnit.type == CounterUnitType.Relic)
			{
				detailText = Reward.GetValue(rewardType, rewardId);
				this.detailIcon.gameObject.SetActive(true);
				this.detailText.colorGradientPreset = SingletonBehaviour<AssetContainerController>.Instance.colorAsset.goldGradient;
				this.detailText.enableVertexGradient = true;
			}
		}
		else if (rewardType == Reward.Type.HERO_SHARD)
		{
			var biome = Reward.GetBiome(rewardType, rewardId);
			var biomeName = WorldService.GetBiomeName(biome);

			var assetName = AssetStore.GetAssetName(AssetChannel.Biome, "Icon", biomeName);
			backgroundSprite = AssetStore.Instance.GetAsset<Sprite>(this, assetName);
		}
		else if(rewardType == Reward.Type.HERO_UNLOCK)
		{
			detailText = description;
		}

		this.background.sprite = backgroundSprite;
		this.detailText.text = detailText;

		// The detail container is hidden whenever no branch produced text, for example a
		// HERO_UNLOCK with a null description.
		this.detailContainer.SetActive(!string.IsNullOrEmpty(detailText));
	}

	public void Emit()
	{
		animator.SetTrigger("Emit");
	}

	public void EmitRewardHook()
	{
		if (this.emitRewardHook != null)
		{
			this.emitRewardHook();
		}
	}

	public void Clear()
	{
		AssetStore.Instance.ClearQueriedAssets(gameObject);
	}

	/// <summary>
	/// Destroy and ReturnToPool both clear assets queried under this gameObject before the base
	/// method runs.
	/// </summary>
	public override bool Destroy()
	{
		this.Clear();
		return base.Destroy();
	}

	protected override bool ReturnToPool()
	{
		this.Clear();
		return base.ReturnToPool();
	}
}
