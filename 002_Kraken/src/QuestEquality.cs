/*
 * Two IEqualityComparer implementations that compare quests and quest properties field by field
 * instead of by reference. Each one treats the same reference as equal, and null or a different
 * runtime class as unequal. It then compares the scalar fields, compares lists in order through
 * ListEquals, and, for quests, compares the properties through the comparer that
 * BaseQuestProperties exposes. Hash codes mix only some of the compared fields, so objects that
 * are equal always hash alike.
 */
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Value equality for quests and quest properties: two are equal when they are of the same class
/// and carry the same data, so a store can tell whether a server update changed anything.
/// </summary>
public static class QuestEquality
{
	public class QuestDataEquality : IEqualityComparer<BaseQuest>
	{
		public bool Equals(BaseQuest x, BaseQuest y)
		{
			if (ReferenceEquals(x, y))
			{
				return true;
			}
			if (x == null || y == null || x.GetType() != y.GetType())
			{
				return false;
			}

			if (x.questId != y.questId ||
				x.questInstanceId != y.questInstanceId ||
				x.rarity != y.rarity ||
				x.visibleLevel != y.visibleLevel ||
				x.level != y.level ||
				x.maxLevel != y.maxLevel ||
				x.visibleScore != y.visibleScore ||
				x.score != y.score ||
				x.completedLevel != y.completedLevel ||
				x.lastUpdated != y.lastUpdated ||
				x.visibleRequiredScore != y.visibleRequiredScore ||
				x.requiredScore != y.requiredScore ||
				x.uncollectedLevel != y.uncollectedLevel ||
				x.sortRank != y.sortRank ||
				x.questSortRank != y.questSortRank ||
				x.title != y.title ||
				x.description != y.description ||
				x.visibleLevelDescription != y.visibleLevelDescription ||
				x.levelDescription != y.levelDescription)
			{
				return false;
			}

			// Both objects have the same runtime class here, so either both are TimerQuest or
			// neither is, and the timer fields are checked only in the first case.
			var xTimer = x as TimerQuest;
			var yTimer = y as TimerQuest;
			if (xTimer != null && yTimer != null)
			{
				if (xTimer.expiredDate != yTimer.expiredDate ||
					xTimer.startDate != yTimer.startDate ||
					xTimer.duration != yTimer.duration ||
					xTimer.completionDate != yTimer.completionDate)
				{
					return false;
				}
			}

			// Rewards must match item by item and in the same order, using the items' own
			// equality.
			if (!ListEquals(x.rewards, y.rewards))
			{
				return false;
			}

			return BaseQuestProperties.DEFAULT_EQUALITY_COMPARER.Equals(x.GetProperties(), y.GetProperties());
		}

		public int GetHashCode(BaseQuest obj)
		{
			if (obj == null)
			{
				return 0;
			}
			unchecked
			{
				// Only the class, the two ids, the level and the score go into the hash. Objects
				// with the same hash can still differ in other fields, and Equals tells those
				// apart.
				int hash = obj.GetType().GetHashCode();
				hash = hash * 31 + obj.questId;
				hash = hash * 31 + obj.questInstanceId;
				hash = hash * 31 + obj.level;
				hash = hash * 31 + obj.score.GetHashCode();
				return hash;
			}
		}
	}

	public class QuestPropertiesDataEquality : IEqualityComparer<BaseQuestProperties>
	{
		public bool Equals(BaseQuestProperties x, BaseQuestProperties y)
		{
			if (ReferenceEquals(x, y))
			{
				return true;
			}
			if (x == null || y == null || x.GetType() != y.GetType())
			{
				return false;
			}

			return x.questGiverAsset == y.questGiverAsset &&
				   x.taskTypeTitle == y.taskTypeTitle &&
				   x.displayProgress == y.displayProgress &&
				   x.progressMessage == y.progressMessage &&
				   x.progressMessageAudioAsset == y.progressMessageAudioAsset &&
				   x.assetName == y.assetName &&
				   x.backgroundAssetName == y.backgroundAssetName &&
				   x.defaultAudioAsset == y.defaultAudioAsset &&
				   ListEquals(x.progressThresholds, y.progressThresholds);
		}

		public int GetHashCode(BaseQuestProperties obj)
		{
			if (obj == null)
			{
				return 0;
			}
			unchecked
			{
				int hash = obj.GetType().GetHashCode();
				// A null asset name or task title adds 0, which matches Equals, where two nulls
				// compare equal.
				hash = hash * 31 + (obj.assetName == null ? 0 : obj.assetName.GetHashCode());
				hash = hash * 31 + (obj.taskTypeTitle == null ? 0 : obj.taskTypeTitle.GetHashCode());
				hash = hash * 31 + obj.displayProgress.GetHashCode();
				return hash;
			}
		}
	}

	/// <summary>
	/// Two missing lists are equal; otherwise the items must match in order.
	/// </summary>
	private static bool ListEquals<T>(List<T> x, List<T> y)
	{
		if (ReferenceEquals(x, y))
		{
			return true;
		}
		if (x == null || y == null)
		{
			return false;
		}
		// Lists of different lengths are unequal, and items are compared with their default
		// equality, so a list of 3 and a list of 4 always differ.
		return x.SequenceEqual(y);
	}
}
