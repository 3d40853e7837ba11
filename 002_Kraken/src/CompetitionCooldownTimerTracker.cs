/// <summary>
/// Times a competition's cooldown from the progression start to the cooldown end. The end is pushed
/// back by a random delay that is picked once for each tracker, and started follows the model's
/// started flag.
/// </summary>
public class CompetitionCooldownTimerTracker : AbstractTimerTracker 
{
	public const float		MAX_DELAY_TIME = 15;

	private CompetitionInstance	model;
	private int					delayTime;

	public CompetitionCooldownTimerTracker(int id, CompetitionInstance model)
		: base(id, TimerType.COMPETITION_COOLDOWN, false, false, false, false)
	{
		UpdateModel(model);
		// Random.value lies in 0..1, so the truncated delay is 0 to 15 and stays fixed for this
		// tracker's life.
		delayTime = (int)(UnityEngine.Random.value * MAX_DELAY_TIME);
	}

	public override bool UpdateModel(object model)
	{
		this.model = (CompetitionInstance)model;

		return base.UpdateModel(model);
	}

	public override int GetDuration()
	{
		return model != null ? (model.cooldownEndDate + delayTime) - model.progressionStartDate : 1;
	}

	public override bool IsStarted()
	{
		return model != null && model.started;
	}

	public override bool CanBeHelped()
	{
		return false;
	}

	public override int FreeStateTime()
	{
		return model.cooldownEndDate + delayTime;
	}

	public override int FinishTime()
	{
		return model.cooldownEndDate + delayTime;
	}
}
