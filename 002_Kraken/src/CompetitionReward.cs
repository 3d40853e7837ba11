/*
 * One reward tier of a class: thresholdType tells whether thresholdMin is read as a score or a
 * rank, and rewards lists what the tier grants.
 */
using System.Collections.Generic;

public class CompetitionReward
{
    public int classId;
    public int level;
    public CompetitionRewardThresholdType thresholdType;
    public int thresholdMin;
    public int? thresholdMax;
    public CompetitionRewardCollectableMode collectableMode;
    public CompetitionRewardProperties properties;
    public List<Reward> rewards;

    public class CompetitionRewardProperties
    {
        public string rankName;
        public string assetName;
    }

}
