/*
 * Supplies ids and trackers for chest unlocking: an Unlocking is keyed by its container instance
 * id, and a container by its own instanceId.
 */
namespace Kraken.Timer
{
	public static class ChestUnlockingTimerExtension
	{
		public static int GetID(this Unlocking model)
		{
			return model.rewardContainerInstanceId;
		}

		public static int GetID(this UserRewardContainer model)
		{
			return model.instanceId;
		}

		public static AbstractTimerTracker CreateTracker(this UserRewardContainer model, int id)
		{
			return new ChestUnlockingTimerTracker(id, model);
		}
	}
}
