/// <summary>
/// Wraps a TroopTraining model as a timer from its start date to its completion date; the free
/// state is reached only at completion, and help is never allowed.
/// </summary>
public class TrainingTimerTracker : AbstractTimerTracker
{
	private TroopTraining model;

	public TrainingTimerTracker (int id, TroopTraining model) : 
			base (id, TimerType.TRAINING, false, true, false, true)
	{
		UpdateModel (model);
	}

	public TroopTraining Model {
		get {
			return model;
		}
	}

	public override bool UpdateModel (object model)
	{
		this.model = (TroopTraining)model;
		return base.UpdateModel (model);
	}

	public override int GetDuration()
	{
		// Falls back to 1 when no model is set.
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
