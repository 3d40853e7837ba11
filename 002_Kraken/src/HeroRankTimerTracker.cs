/*
 * Wraps a HeroRankTimer as a timer between its start and completion dates and keeps its icon in
 * step with the hero and rank it targets. Each model update that changes the hero type or the
 * expected rank requests a fresh hero asset, which is delivered to OnIconUpdate. Speedup text
 * names the target rank from the tech tree.
 */
using UnityEngine;
using System.Collections.Generic;

public class HeroRankTimerTracker : AbstractTimerTracker {
	protected HeroRankTimer model;

	public HeroRankTimerTracker (int id, HeroRankTimer model) : 
			base (id, TimerType.HERO_RANK, true, true, false, true)
	{
		UpdateModel (model);
	}

	public HeroRankTimer Model {
		get {
			return model;
		}
	}

	public override bool UpdateModel (object model)
	{
		HeroRankTimer rankTimer = (HeroRankTimer)model;
		if (rankTimer != null)
		{
			// Compares against the previous model before it is overwritten below; a null update
			// skips the asset request and just clears the model.
			if (this.model == null ||
				rankTimer.heroType != this.model.heroType ||
				rankTimer.expectedValue != this.model.expectedValue)
			{
				AssetStore.Instance.ClearQueriedAssets(this);
				AssetStore.Instance.GetHeroListAssetAsync(this,
					rankTimer.heroType, rankTimer.expectedValue, OnIconUpdate);
			}
		}

		this.model = rankTimer;

		return base.UpdateModel (model);
	}

	public override object[] GetSpeedupFormatParameters()
	{
		if (model != null)
		{
			HeroRank rank = null;
			Dictionary<int, HeroRank> tierInfo;
			if (TechTreeStore.Instance.techTree.heroRanks.TryGetValue(
				model.heroType, out tierInfo))
			{
				// rank stays null if either lookup misses, which yields "Unknown".
				tierInfo.TryGetValue(model.expectedValue, out rank);
			}

			return new object[] {
				rank != null ? rank.name : "Unknown",
				model.expectedValue };
		}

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
