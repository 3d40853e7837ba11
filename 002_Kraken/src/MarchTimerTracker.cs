/// <summary>
/// Wraps a March as a timer that ends at its arrival time, with a fixed speedup cost read from the
/// model. Its public model property is also read by MarchDepartureDelayTimerTracker.
/// </summary>
public class MarchTimerTracker : AbstractTimerTracker {

	public MarchTimerTracker (int id, TimerType timerType, March model) : 
			base (id, timerType, false, true, false, false)
	{
		UpdateModel (model);
	}

	public March model {
		get;
		private set;
	}

	public override bool UpdateModel (object model)
	{
		this.model = (March)model;
		return base.UpdateModel (model);
	}

	public override int GetDuration()
	{
		if (model == null)
		{
			return 1;
		}
		else if (model.isRallyInitiator && model.delayed && !model.returning)
		{
			// A delayed outbound rally initiator is timed from sourceTime, leaving out the delay;
			// e.g. departure 100, source 160 and arrival 400 give 240 instead of 300.
			return model.arrivalTime - model.sourceTime;
		}
		else
		{
			return model.arrivalTime - model.departureTime;
		}
	}

	public override bool IsStarted()
	{
		return model != null && !model.isStationing;
	}

	public override bool CanBeHelped()
	{
		return false;
	}
	
	public override bool IsDynamicSpeedupCost()
	{
		return false;
	}
	
	public override int GetSpeedupCost()
	{
		return model != null ? model.speedupCost : 0;
	}
	
	public override int FreeStateTime()
	{
		return model != null ? model.arrivalTime : 0;
	}

	public override int FinishTime()
	{
		return model != null ? model.arrivalTime : 0;
	}

}
