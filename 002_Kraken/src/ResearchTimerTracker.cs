/// <summary>
/// Wraps a Research model as a timer between its start and completion dates, naming the researched
/// requirement and its level in speedup text. It is the only tracker here that overrides
/// CanUseSpeedupTokens, returning true.
/// </summary>
public class ResearchTimerTracker : AbstractTimerTracker
{
	protected Research model;

	public ResearchTimerTracker (int id, Research model) : 
			base (id, TimerType.RESEARCH, true, true, false, true)
	{
		UpdateModel (model);
	}

	public Research Model {
		get {
			return model;
		}
	}

	public override bool UpdateModel (object model)
	{
		this.model = (Research)model;
		if (this.model != null)
		{
			Requirement requirement;
			TechTreeStore.Instance.techTree.requirements.TryGetValue(
				this.model.researchId, out requirement);

			// Clears SpeedupIcon whenever a non-null model arrives; a null model leaves the
			// previous icon in place.
			SpeedupIcon = null;
		}

		return base.UpdateModel (model);
	}

	public override object[] GetSpeedupFormatParameters()
	{
		if (model != null)
		{
			Requirement requirement;
			TechTreeStore.Instance.techTree.requirements.TryGetValue(
				model.researchId, out requirement);

			// requirement stays null when researchId is missing from the tech tree, which gives
			// "Unknown".
			return new object[] {
				requirement != null ? requirement.name : "Unknown",
				model.level };
		}

		return new object[] { "Unknown", "1" };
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
		return model.completionDate -
			(int)AttributeStore.Instance.Query(AttributeType.FREE_SPEEDUP_PERIOD);
	}

	public override int FinishTime()
	{
		return model.completionDate;
	}

	public override bool CanUseSpeedupTokens()
	{
		return true;
	}
}
