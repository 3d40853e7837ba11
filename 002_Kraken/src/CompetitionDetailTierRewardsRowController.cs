/*
 * Table cell laying out one row of reward tiers. UpdateWithRewards stores the rewards and user
 * progress, removes old tiers, and creates one tier item per reward, marked collected when its
 * level is in levelsCollected. Setup passes in the shared reward pool, which each tier then uses.
 * StoreForReuse nulls the stored data so OnEnable rebuilds only a cell that still has content.
 * GetHeight returns the tallest tier's height, or 0 for no rewards.
 */
using JALMELIO;
using System.Collections.Generic;
using UnityEngine;

public class CompetitionDetailTierRewardsRowController : Tacticsoft.TableViewCell
{
	[SerializeField] public CompetitionDetailTierRewardRowItemController rowControllerPrefab;

    ObjectPool rewardObjectPool;
	IEnumerable<CompetitionReward> rewards;
	UserCompetition userCompetition;

	public void Setup(ObjectPool rewardObjectPool)
	{
		this.rewardObjectPool = rewardObjectPool;
	}

	void OnDestroy()
	{
		rewardObjectPool = null;
	}

	public override void StoreForReuse ()
	{
		base.StoreForReuse ();

		rewards = null;
		userCompetition = null;
		Clean ();
	}

	public override void Clean () 
	{
		base.Clean ();

		// destroy existing tiers
		foreach (Transform child in transform)
		{
			// Each tier is cleaned before it is destroyed so its reward items are handed back
			// through their controllers and its asset queries are cleared.
			var gameObject = child.gameObject;
			var rowController = gameObject.GetComponent<CompetitionDetailTierRewardRowItemController>();
			
			if (rowController != null)
			{
				rowController.Clean();
			}

			Destroy(gameObject);
		}
	}

	void OnEnable()
	{
		if (rewards != null && userCompetition != null)
		{
			UpdateWithRewards(rewards, userCompetition);
		}
	}

	public void UpdateWithRewards(IEnumerable<CompetitionReward> rewards, UserCompetition userCompetition)
	{
		this.rewards = rewards;
		this.userCompetition = userCompetition;

		Clean ();

		// create UI for each reward
		foreach (var reward in rewards)
		{
			// Setup has to come before UpdateFromInfo, since the tier takes its reward items from
			// this pool.
			var tierController = Instantiate(rowControllerPrefab, transform, false) as CompetitionDetailTierRewardRowItemController;
            tierController.Setup(rewardObjectPool);

            // A null userCompetition marks every tier as uncollected.
            var collected = userCompetition != null && userCompetition.levelsCollected.Contains(reward.level);
			tierController.UpdateFromInfo(reward, collected);
		}
	}

	/// <summary>
	/// Row height is the tallest tier, not a sum: tiers with 1 and 3 rewards give 217 and 404, so
	/// the row is 404.
	/// </summary>
	public static float GetHeight(IEnumerable<CompetitionReward> rewards)
	{
		float rowHeight = 0;

		foreach (var r in rewards)
		{
			var tierHeight = CompetitionDetailTierRewardRowItemController.GetHeight(r);

			if (tierHeight > rowHeight) 
			{
				rowHeight = tierHeight;
			}
		}

		return rowHeight;
	}
}
