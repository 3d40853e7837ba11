/*
 * Wraps a HeroTierTimer as a timer between its start and completion dates. It refreshes its icon
 * when the hero type or expected tier changes, and it names the target tier from the tech tree in
 * speedup text. The icon request uses the hero's current rank, not the tier target.
 */
using UnityEngine;
using System.Collections.Generic;

public class HeroTierTimerTracker : AbstractTimerTracker {
	protected HeroTierTimer model;

	public HeroTierTimerTracker (int id, HeroTierTimer model) : 
			base (id, TimerType.HERO_TIER, true, true, false, true)
	{
		UpdateModel (model);
	}

	public HeroTierTimer Model {
		get {
			return model;
		}
	}

	public override bool UpdateModel (object model)
	{
		HeroTierTimer tierTimer = (HeroTierTimer)model;
		if (tierTimer != null)
		{
			// Must run before this.model is replaced below, since it compares with the previous
			// timer.
			if (this.model == null ||
				tierTimer.heroType != this.model.heroType ||
				tierTimer.expectedValue != this.model.expectedValue)
			{
				UserHero hero = null;
				HeroStore.Instance.userHeroes.TryGetValue(tierTimer.heroType, out hero);
				AssetStore.Instance.ClearQueriedAssets(this);
				// Passes the owned hero's heroRank, or 1 when the hero is absent from userHeroes.
				AssetStore.Instance.GetHeroListAssetAsync(this,
					tierTimer.heroType,
					hero != null ? hero.heroRank : 1,
					OnIconUpdate);
			}
		}

		this.model = tierTimer;

		return base.UpdateModel (model);
	}

	public override object[] GetSpeedupFormatParameters()
	{
		if (model != null)
		{
			HeroTier tier = null;
			Dictionary<int, HeroTier> tierInfo;
			if (TechTreeStore.Instance.techTree.heroTiers.TryGetValue(
				model.heroType, out tierInfo))
			{
				tierInfo.TryGetValue(model.expectedValue, out tier);
			}

			return new object[] {
				tier != null ? tier.name : "Unknown",
				model.expectedValue };
		}

		// Without a model, falls back to a name of "Unknown" and a level given as the string "1".
		return new object[] { "Unknown", "1" };
	}

	public override int GetDuration()
	{
		return model != null ? model.completionDate - model.startDate : 1;
	}

	public override bool IsStarted()
	{
		return model != null;
	}

	public override bool CanBeHelped()
	{
		return false;
	}

	public override int FreeStateTime()
	{
		return model.completionDate -
			(int)AttributeStore.Instance.Query(AttributeType.FREE_SPEEDUP_PERIOD);
	}

	public override int FinishTime()
	{
		return model.completionDate;
	}
}
