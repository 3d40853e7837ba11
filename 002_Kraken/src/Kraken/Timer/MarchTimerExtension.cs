/*
 * Creates march trackers. The departure-delay tracker is made only for a delayed, outbound march
 * whose source time is still ahead of the current server time; otherwise null is returned, which
 * callers must handle.
 */
using System;

namespace Kraken.Timer {
public static class MarchTimerExtension {
	public static AbstractTimerTracker CreateTracker (this March model, TimerType timerType, int id)
	{
		return new MarchTimerTracker(id, timerType, model);
	}

	public static AbstractTimerTracker CreateDepartureDelayTracker (this March model, TimerType timerType, int id)
	{
		if (model == null || !model.delayed || model.returning)
		{
			return null;
		}

		DateTime now = TimeSyncStore.Instance.CurrentServerTime;
		if (now >= model.SourceDateTime)
		{
			return null;
		}

		return new MarchDepartureDelayTimerTracker(id, timerType, model);
	}
}
}
