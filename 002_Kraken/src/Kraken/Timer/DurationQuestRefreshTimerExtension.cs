/*
 * Builds a quest refresh tracker, and uses the DurationQuestStore's current QuestInfo when the
 * given model is null.
 */
namespace Kraken.Timer
{
	public static class DurationQuestRefreshTimerExtension {

		public static AbstractTimerTracker CreateTracker(DurationQuestInfo model, TimerType timerType, int id)
		{
			DurationQuestInfo		m = model ?? Singleton<DurationQuestStore>.Instance.QuestInfo;

			return new DurationQuestRefreshTimerTracker(id, timerType, m);
		}
	}
}
