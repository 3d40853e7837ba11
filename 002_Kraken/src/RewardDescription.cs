/*
 * Describes a reward for display as a type, asset id, optional texts and an optional count range.
 * countText renders the range and realSortOrder supplies the rank within a type.
 * RewardDescriptionComparer sorts by the type's display rank first, then by realSortOrder.
 */
using System;
using System.Collections.Generic;
using JALMELIO.Extension;

[Serializable]
public class RewardDescription {
	public Reward.Type rewardType;
	public int rewardAssetId;
	public string majorText;
	public string minorText;
	public long? minCount;
	public long? maxCount;
	public int? sortOrder;

	public RewardDescription(Reward.Type rewardType, int rewardAssetId, string majorText = null, string minorText = null, long? minCount = null, long? maxCount = null) {
		this.rewardType = rewardType;
		this.rewardAssetId = rewardAssetId;
		this.majorText = majorText;
		this.minorText = minorText;
		this.minCount = minCount;
		this.maxCount = maxCount;
	}

	/// <summary>
	/// Returns null when neither bound is set. When the bounds are equal, or only one is set, it
	/// returns a single formatted number; otherwise it joins both with a hyphen. The equality test
	/// is false when only one bound is null, so .Value is read only on a set bound.
	/// </summary>
	public string countText {
		get {
			if (!this.minCount.HasValue && !this.maxCount.HasValue) {
				return null;
			}

			if (this.minCount == this.maxCount) {
				return KrakenUtility.FormatDecimal(this.minCount.Value, KrakenUtility.NameOfNumber.k_KILO, true);
			}

			if (!this.minCount.HasValue) {
				return KrakenUtility.FormatDecimal(this.maxCount.Value, KrakenUtility.NameOfNumber.k_KILO, true);
			}

			if (!this.maxCount.HasValue) {
				return KrakenUtility.FormatDecimal(this.minCount.Value, KrakenUtility.NameOfNumber.k_KILO, true);
			}

			return string.Format("{0}-{1}", KrakenUtility.FormatDecimal(this.minCount.Value, true, true), KrakenUtility.FormatDecimal(this.maxCount.Value, KrakenUtility.NameOfNumber.k_KILO, true));
		}
	}

	public int realSortOrder {
		get {
			return this.sortOrder ?? Reward.GetSortRank(this.rewardType, this.rewardAssetId);
		}
	}

	/// <summary>
	/// maxCount must be set, because the reward amount is taken from it; a range description
	/// therefore becomes a reward of its upper bound.
	/// </summary>
	public Reward AsReward() {
		return new Reward(this.rewardType, this.rewardAssetId, (int)this.maxCount.Value);
	}
}

public class RewardDescriptionComparer : IComparer<RewardDescription> {
	private bool reverseSortOrder;

	public RewardDescriptionComparer(bool reverseSortOrder = false) {
		this.reverseSortOrder = reverseSortOrder;
	}

	/// <summary>
	/// Different type ranks always sort ascending, whatever reverseSortOrder says. The flag only
	/// flips the order within one type rank, so ranks 2 and 5 compare as -1 normally and as 1 when
	/// reversed.
	/// </summary>
	public int Compare(RewardDescription first, RewardDescription second) {
		var firstRew = Reward.GetRewardTypeSortRank(first.rewardType);
		var secondRew = Reward.GetRewardTypeSortRank(second.rewardType);
		if (firstRew != secondRew) {
			return firstRew.CompareTo(secondRew);
		}

		var reverseSorting = this.reverseSortOrder ? -1 : 1;
		return reverseSorting * first.realSortOrder.CompareTo(second.realSortOrder);
	}
}
