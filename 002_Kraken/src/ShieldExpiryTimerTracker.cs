/*
 * Turns a UserCity's shield expiry into a countdown. Duration is the whole seconds left until
 * expiry, and the timer always counts as started.
 */
using UnityEngine;

public class ShieldExpiryTimerTracker : AbstractTimerTracker {
	private UserCity model;

	public ShieldExpiryTimerTracker (int id, UserCity model) : 
			base (id, TimerType.SHIELD_EXPIRY, false, false, true, false)
	{
		UpdateModel (model);
	}

	public override bool UpdateModel (object model)
	{
		this.model = (UserCity)model;
		return base.UpdateModel (model);
	}

	public override int GetDuration()
	{
		if (model == null) { return 0; }

		// Floors and then clamps at 0, e.g. 12.7 seconds left gives 12 and an expired shield at -3
		// gives 0.
		return Mathf.Max(
			Mathf.FloorToInt((float)model.timeToShieldExpiry().TotalSeconds), 0);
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
		return model == null ? 0 : model.shieldExpiryTime;
	}

	public override int FinishTime()
	{
		return model == null ? 0 : model.shieldExpiryTime;
	}
}
