/// <summary>
/// Features that open as the player progresses; the names match the tech tree unfoldings' keys,
/// and the numbers are kept in the player's preferences.
/// </summary>
public enum UnfoldingStep
{
	RESEARCH,
	TRAINING,
	HEALING,
	HERO,
	CHEST,
	GROUP,
	TIMER_QUEST,
	ALLY,
}
