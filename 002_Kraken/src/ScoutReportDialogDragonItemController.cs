/*
 * Fills one pooled row of a scout report with a scouted hero's portrait, tier and rank icons,
 * name, level, tier and rank, and marks the hero as away when the scouted site is a user city.
 * Setup starts three asynchronous sprite loads registered under this component, so their callbacks
 * may land after Setup returns. OnReturnToPool clears those queries when the row goes back to the
 * pool.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScoutReportDialogDragonItemController : MonoBehaviour, IPoolableLifecycleListener
{
	public Image dragonIcon;

	public Image awayIcon;

	public Image tierIcon;

	public Image rankIcon;

	public TMP_Text name;

	public TMP_Text level;

	public TMP_Text tier;

	public TMP_Text rank;

	public Material darkenedMaterial;

	private BasePoolableObject _poolableComponent;

	private AssetStore assetStore
	{
		get
		{
			return AssetStore.Instance;
		}
	}

	public BasePoolableObject poolableComponent
	{
		get
		{
			if (_poolableComponent == null)
			{
				_poolableComponent = base.gameObject.GetComponent<BasePoolableObject>();
			}
			return _poolableComponent;
		}
	}

	public void Setup(ScoutHero scoutHero, SiteType siteType)
	{
		HeroTier heroTier = HeroService.GetHeroTier(scoutHero.heroType, scoutHero.heroTier);
		assetStore.GetHeroListAssetAsync(this, scoutHero.heroType, scoutHero.heroRank, delegate(Sprite sprite)
		{
			dragonIcon.sprite = sprite;
		}, true);
		assetStore.GetHeroTierAssetAsync(this, scoutHero.heroTier, delegate(Sprite sprite)
		{
			tierIcon.sprite = sprite;
		}, true);
		assetStore.GetHeroRankAssetAsync(this, scoutHero.heroType, delegate(Sprite sprite)
		{
			rankIcon.sprite = sprite;
		}, true);
		name.text = heroTier != null ? heroTier.name : string.Empty;
		level.text = string.Format("{0}", scoutHero.level);
		tier.text = string.Format("Tier {0}", scoutHero.heroTier);
		rank.text = string.Format("Rank {0}", scoutHero.heroRank);
		// Away means the hero is outside the city or not defending. At any site other than a user
		// city the flag stays false and the portrait keeps its normal material.
		bool flag = siteType == SiteType.USER_CITY && (!scoutHero.inCity || !scoutHero.defending);
		awayIcon.gameObject.SetActive(flag);
		dragonIcon.material = ((!flag) ? null : darkenedMaterial);
	}

	public void OnInitialized()
	{
	}

	public void OnGrantedFromPool()
	{
	}

	public void OnReturnToPool()
	{
		AssetStore.Instance.ClearQueriedAssets(this);
	}
}
