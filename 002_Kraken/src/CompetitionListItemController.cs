/*
 * Presents a competition instance and the user's progress through the ITaskViewAdapter interface,
 * using TaskViewRewardTier as the view-side copy of each CompetitionReward. The constructor asks
 * the instance to split its reward tiers into fixed-score and leaderboard lists, converts both and
 * indexes them by id. UpdateProgress then picks the leaderboard tier whose rank range holds the
 * user's rank and raises ProgressUpdated. The getters derive the list state, progress and rank
 * text from the stored instance and progress. Collect claims the first uncollected level through
 * CompetitionManager and raises ProgressUpdated when that succeeds.
 */
using System;
using System.Collections.Generic;
using JALMELIO;
using JALMELIO.Extension;
using UnityEngine;
using UnityEngine.UI;

public class TaskViewRewardTier
{
	public enum ThresholdType
	{
		SCORE_ABSOLUTE = 1,
		RANK = 2,
	}

	public int id;

	public List<Reward> rewards;

	public ThresholdType thresholdType;

	public int thresholdMin;

	/// <summary>
	/// Null means the tier has no upper bound, which is how UpdateProgress treats it.
	/// </summary>
	public int? thresholdMax;

	public string assetName { get; private set; }
	public string rewardName { get; private set; }

	public TaskViewRewardTier(int id, string assetName, List<Reward> rewards, ThresholdType thresholdType,
		int thresholdMin, int? thresholdMax, string rewardName)
	{
		this.id = id;
		this.assetName = assetName;
		this.rewards = rewards;
		this.thresholdType = thresholdType;
		this.thresholdMin = thresholdMin;
		this.thresholdMax = thresholdMax;
		this.rewardName = rewardName;
	}

	/// <summary>
	/// The level becomes the id, and the threshold type is cast by numeric value, so SCORE_ABSOLUTE
	/// = 1 and RANK = 2 must line up with CompetitionRewardThresholdType. A rankName of "Gold"
	/// gives "Gold Complete!" for a score tier and "Gold Achieved!" for a rank tier.
	/// </summary>
	public static TaskViewRewardTier CreateFromCompetitionReward(CompetitionReward competitionReward)
	{
		return new TaskViewRewardTier(
			competitionReward.level,
			competitionReward.properties.assetName,
			competitionReward.rewards,
			(ThresholdType)competitionReward.thresholdType,
			competitionReward.thresholdMin,
			competitionReward.thresholdMax,
			(competitionReward.thresholdType == CompetitionRewardThresholdType.SCORE_ABSOLUTE)
			? $"{competitionReward.properties.rankName} Complete!"
			: $"{competitionReward.properties.rankName} Achieved!");
	}
}

public class CompetitionTaskViewAdapter : ITaskViewAdapter
{
	private CompetitionInstance instance;
	private UserCompetition progress;

	private List<TaskViewRewardTier> fixedRewardTiers = new List<TaskViewRewardTier>();
	private List<TaskViewRewardTier> leaderboardRewardTiers = new List<TaskViewRewardTier>();
	/// <summary>
	/// Filled by GetCompetitionRewardTiers and stays 0 when there is no progress; GetProgressBarMax
	/// returns it.
	/// </summary>
	private int maxFixedTierScore;

	/// <summary>
	/// Holds both fixed and leaderboard tiers, so if the two lists share an id the leaderboard
	/// tier, added later, replaces the fixed one.
	/// </summary>
	private Dictionary<int, TaskViewRewardTier> rewardTiersById = new Dictionary<int, TaskViewRewardTier>();

	private string userLeaderboardRewardTierAsset;

	public event Action ProgressUpdated;

	public CompetitionTaskViewAdapter(CompetitionInstance instance, UserCompetition progress)
	{
		this.instance = instance;
		this.progress = progress;

		// With no progress both tier lists stay empty, so the UpdateProgress call below loops over
		// nothing and never reads progress.rank.
		if (progress != null) {
			List<CompetitionReward> fixedRewardTiers = new List<CompetitionReward>();
			List<CompetitionReward> leaderboardRewardTiers = new List<CompetitionReward>();
			instance.GetCompetitionRewardTiers(progress, out maxFixedTierScore, fixedRewardTiers,
				leaderboardRewardTiers);

			this.fixedRewardTiers.Clear();
			this.leaderboardRewardTiers.Clear();
			rewardTiersById.Clear();
			foreach (CompetitionReward competitionRewardTier in fixedRewardTiers) {
				TaskViewRewardTier rewardTier = TaskViewRewardTier.CreateFromCompetitionReward(competitionRewardTier);
				this.fixedRewardTiers.Add(rewardTier);
				rewardTiersById[rewardTier.id] = rewardTier;
			}

			foreach (CompetitionReward competitionRewardTier in leaderboardRewardTiers) {
				TaskViewRewardTier rewardTier = TaskViewRewardTier.CreateFromCompetitionReward(competitionRewardTier);
				this.leaderboardRewardTiers.Add(rewardTier);
				rewardTiersById[rewardTier.id] = rewardTier;
			}
		}

		// Computes the initial leaderboard tier asset; nothing can have subscribed to
		// ProgressUpdated yet.
		UpdateProgress(progress);
	}

	public void UpdateProgress(UserCompetition data)
	{
		progress = data;

		userLeaderboardRewardTierAsset = null;
		// The first tier in list order whose range [thresholdMin, thresholdMax] contains the rank
		// wins. With rank 5 and tiers 1–3, 4–10 and 11+, the first is skipped because 3 < 5 and
		// the second matches. A null rank matches no tier and leaves the asset null.
		foreach (TaskViewRewardTier leaderboardRewardTier in leaderboardRewardTiers) {
			if (progress.rank == null || leaderboardRewardTier.thresholdMin > progress.rank)
				continue;
			if (leaderboardRewardTier.thresholdMax != null &&
				(!(leaderboardRewardTier.thresholdMax >= progress.rank)))
				continue;
			userLeaderboardRewardTierAsset = leaderboardRewardTier.assetName;
			break;
		}

		if (ProgressUpdated != null)
			ProgressUpdated();
	}

	// ITaskViewAdapter

	public string GetThemeAssetName()
	{
		return instance.competition.properties.themeAsset;
	}

	public string GetCharacterAssetName()
	{
		return instance.competition.properties.questGiverAsset;
	}

	public string GetTitle()
	{
		return instance.competition.title;
	}

	public bool GetBadgeShown()
	{
		return progress != null && progress.HasRewardsPending();
	}

	public AbstractTimerTracker GetTimer()
	{
		return SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(TimerType.COMPETITION,
			instance.instanceId);
	}

	public TimeSpan GetTimeToStart()
	{
		return instance.timeToStart();
	}

	public TimeSpan GetTimeToEnd()
	{
		return instance.timeToEnd();
	}

	public TimeSpan GetTimeToExpiry()
	{
		return instance.timeToExpire();
	}

	/// <summary>
	/// The order of checks sets precedence: an unstarted competition shows first, locking only
	/// applies before completion, and pending rewards win over FINISHED, so an ended competition
	/// with uncollected levels still shows COLLECTABLE.
	/// </summary>
	public TaskListItemState GetState()
	{
		if (!instance.started)
			return TaskListItemState.UNSTARTED;
		if (!instance.completed && (progress == null || progress.state == UserCompetition.State.LOCKED))
			return instance.competition.isGroupCompetition
				? TaskListItemState.LOCKED_JOIN_CLAN
				: TaskListItemState.LOCKED;
		if (progress != null && progress.HasRewardsPending())
			return TaskListItemState.COLLECTABLE;
		if (instance.ended)
			return TaskListItemState.FINISHED;
		if (progress != null && progress.progress.rank != null)
			return TaskListItemState.ONGOING_LEADERBOARD;
		return TaskListItemState.ONGOING;
	}

	public long GetProgressBarMax()
	{
		return maxFixedTierScore;
	}

	public List<TaskViewRewardTier> GetFixedRewardTiers()
	{
		return fixedRewardTiers;
	}

	public List<TaskViewRewardTier> GetLeaderboardRewardTier()
	{
		return leaderboardRewardTiers;
	}

	public long GetUserProgress()
	{
		return progress.score;
	}

	public string GetUserLeaderboardTierAssetName()
	{
		return userLeaderboardRewardTierAsset;
	}

	public string GetUserLeaderboardRank()
	{
		// A null rank prints as empty text and the ordinal is taken for 0.
		return string.Format("{0}{1} Place", progress.rank, KrakenUtility.GetOrdinal(progress.rank.GetValueOrDefault()));
	}

	public TaskViewRewardTier GetCollectableLevel()
	{
		if (progress != null && progress.HasRewardsPending())
			return rewardTiersById.GetValueOrNull(progress.uncollectedLevels[0]);
		return null;
	}

	public int GetNumCollectableLevels()
	{
		if (progress != null && progress.HasRewardsPending())
			return progress.uncollectedLevels.Count;
		return 0;
	}

	public void Collect(RewardBurstingCollectingAnimationControllerDriver rewardBurstingDriver, Action cleanupCallback)
	{
		GameObject loadingTarget = rewardBurstingDriver.gameObject;
		// The same object is handed to both default callbacks below.
		ActivityIndicatorController.StartActivityIndicator(loadingTarget);
		CompetitionManager.CollectRewards(instance.instanceId, progress.participantId.Value, GetCollectableLevel().id,
			KrakenUtility.GetDefaultSuccessCallback<RewardCollectingPacket>(loadingTarget, delegate (RewardCollectingPacket data) {
				AudioController.Instance.PlayInterfaceCityCollect();

				// If there is no packet or the driver is gone, cleanup runs at once; otherwise it
				// runs when the burst animation ends, while ProgressUpdated fires straight away
				// without waiting for the animation.
				if (data != null && rewardBurstingDriver != null) {
					rewardBurstingDriver.PlayBurstingCollectingAnimation(data.collectedRewards, false, delegate {
						cleanupCallback();
					});
				} else {
					cleanupCallback();
				}

				if (ProgressUpdated != null)
					ProgressUpdated();
			}), KrakenUtility.GetDefaultFailureCallback(loadingTarget, delegate {
						// Update competitions anyway
						PollManager.PollCompetitions(null, null, null, KrakenUtility.GetDefaultFailureCallback(), true);
						cleanupCallback();
					}));
	}

	public void ViewDetails()
	{
		AudioController.Instance.PlayInterfaceTasksViewDetailsButton();
		// The details dialog is keyed by the instance id.
		KrakenScreenController.Instance.ShowDialog<CompetitionDetailDialogController>(instance.instanceId);
	}
}
