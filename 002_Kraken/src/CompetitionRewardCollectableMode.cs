/// <summary>
/// When a competition reward can be collected.
/// </summary>
public enum CompetitionRewardCollectableMode
{
	ON_THRESHOLD = 0,
	ON_END = 1
}
