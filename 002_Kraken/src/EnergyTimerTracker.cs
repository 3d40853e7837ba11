/*
 * Exposes an Energy model's refill countdown as a timer, working everything out from the model's
 * TimeToFull rather than from stored dates. Duration therefore equals the time still remaining,
 * and the end point is recomputed from the current server time on each call.
 */
using UnityEngine;

public class EnergyTimerTracker : AbstractTimerTracker {
	private Energy model;

	public EnergyTimerTracker (int id, Energy model) : base (id, TimerType.ENERGY, false, false, true, false)
	{
		UpdateModel (model);
	}
	
	public Energy Model {
		get {
			return model;
		}
	}
	
	public override bool UpdateModel (object model)
	{
		this.model = (Energy)model;
		return base.UpdateModel (model);
	}

	public override int GetTimeRemaining()
	{
		return model == null ? 0 : Mathf.CeilToInt(model.TimeToFull);
	}

	public override int GetDuration()
	{
		return GetTimeRemaining();
	}
	
	public override bool IsStarted()
	{
		return true;
	}
	
	public override bool CanBeHelped()
	{
		return false;
	}
	
	public override int FreeStateTime()
	{
		return model == null ? 0 : Mathf.CeilToInt(TimeSyncStore.Instance.CurrentServerTimestamp + model.TimeToFull);
	}

	public override int FinishTime()
	{
		// Rounds up after adding, e.g. timestamp 1000 plus TimeToFull 12.3 gives 1013.
		return model == null ? 0 : Mathf.CeilToInt(TimeSyncStore.Instance.CurrentServerTimestamp + model.TimeToFull);
	}
}
