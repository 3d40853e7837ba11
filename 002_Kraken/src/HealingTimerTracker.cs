/// <summary>
/// Wraps a TroopHealing model as a timer running from its start date to its completion date, with
/// help never allowed and the free state reached only at completion itself.
/// </summary>
public class HealingTimerTracker : AbstractTimerTracker {
	private TroopHealing model;

	public HealingTimerTracker (int id, TroopHealing model) : 
			base (id, TimerType.HEALING, false, true, false, true)
	{
		UpdateModel (model);
	}

	public TroopHealing Model {
		get {
			return model;
		}
	}

	public override bool UpdateModel (object model)
	{
		this.model = (TroopHealing)model;
		return base.UpdateModel (model);
	}

	public override int GetDuration()
	{
		// Returns 1 rather than 0 when no model is set.
		return model != null ? model.completionDate - model.startDate : 1;
	}

	public override bool IsStarted()
	{
		return model != null;
	}

	public override bool CanBeHelped()
	{
		return false;
	}
	
	public override int FreeStateTime()
	{
		return model.completionDate;
	}

	public override int FinishTime()
	{
		return model.completionDate;
	}
}
