/// <summary>
/// A tracker with no timer of its own: it never starts. Callers use it to hand a timer display
/// "no tracker" with a typed null.
/// </summary>
public class _TimerTracker : AbstractTimerTracker
{
	public _TimerTracker(int id, TimerType timerType)
		: base(id, timerType, false, false, false, false)
	{
	}

	public override int GetDuration()
	{
		return 1;
	}

	public override bool IsStarted()
	{
		return false;
	}

	public override bool CanBeHelped()
	{
		return false;
	}

	public override int FreeStateTime()
	{
		return 0;
	}

	public override int FinishTime()
	{
		return 0;
	}
}
