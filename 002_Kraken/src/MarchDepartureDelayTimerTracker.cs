/// <summary>
/// Times a march's departure delay, from departureTime to sourceTime, reusing MarchTimerTracker's
/// model handling.
/// </summary>
public class MarchDepartureDelayTimerTracker : MarchTimerTracker
{
	public MarchDepartureDelayTimerTracker (int id, TimerType timerType, March model) :
		base (id, timerType, model)
	{
	}

	public override int GetDuration()
	{
		return model != null ? model.sourceTime - model.departureTime : 1;
	}

	public override bool IsStarted()
	{
		// Not started while returning or when the delay is zero-length.
		return base.IsStarted() && !model.returning && model.sourceTime != model.departureTime;
	}

	public override int FreeStateTime()
	{
		return model != null ? model.sourceTime : 0;
	}

	public override int FinishTime()
	{
		return model != null ? model.sourceTime : 0;
	}
}
