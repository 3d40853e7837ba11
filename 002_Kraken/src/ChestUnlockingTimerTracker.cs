/// <summary>
/// Tracks the unlocking of a reward container. The container arrives through UpdateModel and the
/// unlock record through UpdateUnlocking, which re-runs UpdateModel only when a different record is
/// set. Whether the timer is started, its duration and its end all come from the unlock record.
/// Before a record exists, the duration falls back to the container's unlock time.
/// </summary>
public class ChestUnlockingTimerTracker : AbstractTimerTracker 
{
	protected		UserRewardContainer		model;
	protected		Unlocking				unlocking;


	public ChestUnlockingTimerTracker(int id, UserRewardContainer model)
		: base(id, TimerType.CHEST_UNLOCKING, false, true, false, false)
	{
		UpdateModel(model);
	}

	//	Accessors
	public UserRewardContainer Model { get { return model; } }
	public Unlocking Unlocking { get { return unlocking; } }



	public override bool UpdateModel(object model)
	{
		this.model = (UserRewardContainer)model;

		if(this.model != null)
		{
			RewardContainer		target = null;
			
			//	Get asset
			Singleton<TechTreeStore>.Instance.techTree.rewardContainers.TryGetValue(this.model.rewardContainerId, out target);
		}

		return base.UpdateModel(model);
	}

	public bool UpdateUnlocking(Unlocking unlocking)
	{
		// Passing the record already held returns false and skips the refresh; passing null clears
		// a held record.
		if(this.unlocking != unlocking)
		{
			this.unlocking = unlocking;
			UpdateModel(model);

			return true;
		}

		return false;
	}

	public override object[] GetSpeedupFormatParameters()
	{
		if(model != null)
		{
			RewardContainer		target = null;
			
			Singleton<TechTreeStore>.Instance.techTree.rewardContainers.TryGetValue(model.rewardContainerId, out target);
			
			// Names the container, or "Unknown" when its id is not in the tech tree.
			return new object[] {
				target != null ? target.name : "Unknown"
			};
		}
		
		return new object[] {
			"Unknown"
		};
	}

	public override int GetDuration()
	{
		// E.g. startDate 1000 and completionDate 1600 give 600; with no record the container's
		// unlockTime is used, and with neither, 1.
		return unlocking != null ? (unlocking.completionDate - unlocking.startDate) : model != null ? model.RewardContainer.unlockTime : 1;
	}

	public override bool IsStarted()
	{
		return unlocking != null;
	}

	public override bool CanBeHelped()
	{
		return false;
	}

	public override int FreeStateTime()
	{
		return unlocking.completionDate;
	}

	public override int FinishTime()
	{
		return unlocking.completionDate;
	}
}
