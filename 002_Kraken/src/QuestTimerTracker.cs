/// <summary>
/// Wraps a TimerQuest as a timer whose length is the quest's duration and which counts as started
/// once a completion date exists.
/// </summary>
public class QuestTimerTracker : AbstractTimerTracker {
	private TimerQuest model;
	
	public QuestTimerTracker (int id, TimerType timerType, TimerQuest model) : 
			base (id, timerType, false, false, true, false)
	{
		UpdateModel (model);
	}
	
	public override bool UpdateModel (object model)
	{
		this.model = (TimerQuest)model;
		return base.UpdateModel (model);
	}
	
	public override int GetDuration()
	{
		return model != null ? model.duration.Value : 1;
	}
	
	public override bool IsStarted()
	{
		return model != null && model.completionDate.HasValue;
	}
	
	public override bool CanBeHelped()
	{
		return false;
	}
	
	public override int FreeStateTime()
	{
		// Adds 2 to the completion date, e.g. 1000 gives 1002; FinishTime applies the same offset.
		return model.completionDate.Value + 2;
	}
	
	public override int FinishTime()
	{
		return model.completionDate.Value + 2;
	}
}
