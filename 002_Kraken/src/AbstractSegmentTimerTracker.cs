/// <summary>
/// A tracker for a window of time that opens at StartTime and closes at FinishTime (an event):
/// BEFORE_NEXT until it opens, STATE_NEW while open, finished after. Before it opens, the time
/// remaining counts to the opening.
/// </summary>
public abstract class AbstractSegmentTimerTracker : AbstractTimerTracker
{
	public AbstractSegmentTimerTracker(int id, TimerType timerType, bool canBeFree, bool canBeSpedUp, bool isCountdown)
		: base(id, timerType, canBeFree, canBeSpedUp, isCountdown, false)
	{
	}

	protected override TimerState EvaluateState()
	{
		if (cleaned)
		{
			return TimerState.STATE_CLEANED;
		}
		if (!hasModel)
		{
			return TimerState.STATE_UNUSED;
		}

		int now = CurrentTimestamp();
		if (now < StartTime())
		{
			return TimerState.BEFORE_NEXT;
		}
		if (now >= FinishTime())
		{
			return TimerState.STATE_FINISHED;
		}
		return IsStarted() ? TimerState.STATE_NEW : TimerState.STATE_UNSTARTED;
	}

	protected override int? NextStateChangeTime()
	{
		switch (state)
		{
			case TimerState.BEFORE_NEXT:
				return StartTime();
			case TimerState.STATE_NEW:
				return FinishTime();
		}
		return null;
	}

	public override int GetTimeRemaining()
	{
		if (!hasModel)
		{
			return 0;
		}
		int now = CurrentTimestamp();
		int target = now < StartTime() ? StartTime() : FinishTime();
		return UnityEngine.Mathf.Max(0, target - now);
	}
}
