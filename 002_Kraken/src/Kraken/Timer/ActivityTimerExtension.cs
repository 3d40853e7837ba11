/*
 * Builds an activity timer tracker from an Activity, its timer type and an id.
 */
namespace Kraken.Timer
{
	public static class ActivityTimerExtension
	{
		public static AbstractTimerTracker CreateTracker(this Activity model, TimerType timerType, int id)
		{
			return new ActivityTimerTracker(id, timerType, model);
		}
	}
}
