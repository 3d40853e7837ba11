/// <summary>
/// What a competition reward's threshold measures: a score to reach or a rank to hold.
/// </summary>
public enum CompetitionRewardThresholdType
{
	SCORE_ABSOLUTE = 0,
	RANK = 1
}
