/// <summary>
/// Tracks a duration quest's timer. Its length comes from the quest's duration, and it counts as
/// started only once the quest has a start date. The free-state time and the finish time are both
/// the completion date.
/// </summary>
public class DurationQuestTimerTracker : AbstractTimerTracker {
	private DurationQuest model;

	public DurationQuestTimerTracker (int id, TimerType timerType, DurationQuest model) : 
			base (id, timerType, false, false, true, false)
	{
		UpdateModel (model);
	}

	public override bool UpdateModel (object model)
	{
		this.model = (DurationQuest)model;
		return base.UpdateModel (model);
	}

	public override int GetDuration()
	{
		return model != null ? model.duration.Value : 0;
	}

	public override bool IsStarted()
	{
		return model != null && model.startDate.HasValue;
	}
	
	public override bool CanBeHelped()
	{
		return false;
	}

	public override int FreeStateTime()
	{
		return model.completionDate.Value;
	}

	public override int FinishTime()
	{
		return model.completionDate.Value;
	}
}
