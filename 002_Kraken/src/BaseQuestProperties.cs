/*
 * Holds display settings for a quest and decides whether a score change crosses a progress
 * threshold worth showing; equality goes through a shared comparer.
 */
using System.Collections.Generic;

public class BaseQuestProperties
{
    public string questGiverAsset;
    public string taskTypeTitle;
    public bool displayProgress;
    public List<ulong> progressThresholds;
    public string progressMessage;
    public string progressMessageAudioAsset;
    public string assetName;
    public string backgroundAssetName;
    public string defaultAudioAsset;

    public static readonly IEqualityComparer<BaseQuestProperties> DEFAULT_EQUALITY_COMPARER = new QuestEquality.QuestPropertiesDataEquality();

    //If oldScore < a threshold <= newScore then true if the newScore has higher thresholds crossed
    public bool AreInDifferentThresholds(ulong oldScore, ulong newScore)
    {
        // Nothing to report when progress is hidden or the score did not rise.
        if (!displayProgress || oldScore >= newScore)
        {
            return false;
        }

        if (progressThresholds == null)
        {
            // With no threshold list any rise counts, and the check above already makes this true.
            return oldScore < newScore;
        }

        // Decides on the first threshold above oldScore, so thresholds are expected in ascending
        // order; e.g. [100, 200] with 50 to 150 gives true, and 120 to 180 gives false.
        for (int i = 0; i < progressThresholds.Count; i++)
        {
            if (oldScore < progressThresholds[i])
            {
                return newScore >= progressThresholds[i];
            }
        }

        // else they were the same
        return false;
    }

    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }
        if (object.ReferenceEquals(this, obj))
        {
            return true;
        }
        if (!(obj is BaseQuestProperties))
        {
            return false;
        }
        BaseQuestProperties other = (BaseQuestProperties) obj;

        return DEFAULT_EQUALITY_COMPARER.Equals(this, other);
    }

    public override int GetHashCode()
    {
        return DEFAULT_EQUALITY_COMPARER.GetHashCode(this);
    }
}
