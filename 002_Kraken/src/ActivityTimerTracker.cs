/// <summary>
/// Wraps an Activity as a timer that counts either down to its scheduled start or across its run.
/// UpdateModel stores the cast Activity before handing it to the base, and the constructor calls
/// it, so later queries see the model. In GetDuration a scheduled activity is checked before a
/// started one, while FreeStateTime and FinishTime check the started case first. Helping is off and
/// the speedup cost is a fixed zero.
/// </summary>
public class ActivityTimerTracker : AbstractTimerTracker 
{
	private Activity	model;

	public ActivityTimerTracker(int id, TimerType timerType, Activity model)
		: base(id, timerType, false, false, false, false)
	{
		UpdateModel(model);
	}

	public override bool UpdateModel(object model)
	{
		this.model = (Activity)model;

		return base.UpdateModel(model);
	}

	public override int GetDuration()
	{
		if(model != null)
		{
			//	Are we scheduled or started?
			if(model.IsScheduled)
			{
				//	Time til start
				return (int)((model.ScheduledDateTime.Value) - Singleton<TimeSyncStore>.Instance.CurrentServerTime).TotalSeconds;
			}
			else if(model.IsStarted)
			{
				// Run length from the model's own times, e.g. startTime 100 and endTime 160 give
				// 60.
				return model.endTime.Value - model.startTime.Value;
			}
		}
		// Reached with no model, or with one neither scheduled nor started.
		return 1;
	}

	public override bool IsStarted()
	{
		return model != null && (model.IsScheduled || model.IsStarted);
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
		return 0;
	}

	public override int FreeStateTime()
	{
		if(model == null) {
			return 0;
		}
		// Started with an end time gives endTime; otherwise scheduled gives scheduledTime; any
		// other case gives 0.
		return model.IsStarted && model.endTime != null ? model.endTime.Value : (model.IsScheduled ? model.scheduledTime.Value : 0);
	}

	public override int FinishTime()
	{
		if(model == null) {
			return 0;
		}
		return model.IsStarted && model.endTime != null ? model.endTime.Value : (model.IsScheduled ? model.scheduledTime.Value : 0);
	}
}
