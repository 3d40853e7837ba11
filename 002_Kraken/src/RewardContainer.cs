/*
 * Serializable reward container definition. Reward.GetName and GetSortRank read its name and
 * sortingOrder, and rewardDescriptions lists its contents.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class RewardContainer {
	public int id;
	public string name;
	public string displayedAsset;
	public int sortingOrder;
	public int unlockTime;
	public int costPoints;
	public List<RewardDescription> rewardDescriptions;
}
