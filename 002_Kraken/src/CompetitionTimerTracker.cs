/// <summary>
/// Times a competition's progression window, from its start date to its end date, on top of a
/// segment tracker that also exposes a start time. The constructor stores the model before calling
/// CheckState, so the state check sees it. StartTime returns int.MaxValue when no model is set,
/// which places the start after any real time.
/// </summary>
public class CompetitionTimerTracker : AbstractSegmentTimerTracker 
{
	private CompetitionInstance model;

	public CompetitionTimerTracker(int id, CompetitionInstance model)
		: base(id, TimerType.COMPETITION, false, false, false)
	{
		UpdateModel(model);
		CheckState();
	}

	public CompetitionInstance Model { get { return model; } }

	public override bool UpdateModel(object model)
	{
		this.model = (CompetitionInstance)model;

		return base.UpdateModel(model);
	}

	public override int GetDuration()
	{
		// E.g. progressionStartDate 2000 and progressionEndDate 8000 give 6000; with no model, 1.
		return (model == null ? 1 : model.progressionEndDate - model.progressionStartDate);
	}

	public override bool IsStarted()
	{
		return model != null && model.started;
	}

	public override bool CanBeHelped()
	{
		return false;
	}

	public override int StartTime() {
		return model != null ? model.progressionStartDate : int.MaxValue;
	}

	public override int FreeStateTime()
	{
		return model.progressionEndDate;
	}

	public override int FinishTime()
	{
		return model.progressionEndDate;
	}

	protected override bool IsNotifyingTicksForState(TimerState timerState)
	{
		//	Notify ticks when we're in the event or in the reward state
		if(state == TimerState.STATE_NEW || state == TimerState.STATE_FINISHED)
		{
			return true;
		}

		return base.IsNotifyingTicksForState(timerState);
	}
}
