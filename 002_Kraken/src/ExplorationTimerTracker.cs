
/// <summary>
/// Wraps an Exploration model as a timer measured between its start and completion dates, and
/// supplies speedup text parameters from the land store together with the fixed label "Land".
/// </summary>
public class ExplorationTimerTracker : AbstractTimerTracker {
	private Exploration model;

	public ExplorationTimerTracker (int id, Exploration model) : 
			base (id, TimerType.EXPLORATION, true, true, false, true)
	{
		UpdateModel (model);
	}

	public Exploration Model {
		get {
			return model;
		}
	}

	public override bool UpdateModel (object model)
	{
		this.model = (Exploration)model;
		return base.UpdateModel (model);
	}

	public override object[] GetSpeedupFormatParameters()
	{
		return new object[] { LandStore.Instance.GetFormattedExplorationLandID(),
			"Land" };
	}

	public override int GetDuration()
	{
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
		// The free state begins FREE_SPEEDUP_PERIOD before completion, e.g. completion 5000 with a
		// period of 300 gives 4700.
		return model.completionDate -
			(int)AttributeStore.Instance.Query(AttributeType.FREE_SPEEDUP_PERIOD);
	}

	public override int FinishTime()
	{
		return model.completionDate;
	}
}
