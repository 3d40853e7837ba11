/// <summary>
/// Times a city combat from its start and completion dates, and counts as started whenever a combat
/// model is present. Speedup text is the formatted exploration land id from LandStore followed by
/// "Land", whatever the model holds.
/// </summary>
public class CityCombatTimerTracker : AbstractTimerTracker 
{
	private CityCombat model;

	public CityCombatTimerTracker(int id, CityCombat model)
		: base(id, TimerType.CITY_COMBAT, false, false, false, true)
	{
		UpdateModel(model);
	}

	public CityCombat Model {
		get {
			return model;
		}
	}

	public override bool UpdateModel(object model)
	{
		this.model = (CityCombat)model;

		return base.UpdateModel(model);
	}

	public override object[] GetSpeedupFormatParameters()
	{
		return new object[] {
			Singleton<LandStore>.Instance.GetFormattedExplorationLandID(),
			"Land"
		};
	}
	
	public override int GetDuration()
	{
		// E.g. startDate 50 and completionDate 170 give 120; with no model, 1.
		return model != null ? (model.completionDate - model.startDate) : 1;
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
