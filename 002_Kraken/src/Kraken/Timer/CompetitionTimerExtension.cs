/*
 * Keys a competition by its instanceId and builds either its progression tracker or its cooldown
 * tracker; both trackers can be built from the same model.
 */
namespace Kraken.Timer
{
	public static class CompetitionTimerExtension
	{
		public static int GetID(this CompetitionInstance model)
		{
			return model.instanceId;
		}

		public static AbstractTimerTracker CreateTracker(this CompetitionInstance model, int id)
		{
			return new CompetitionTimerTracker(id, model);
		}

		public static AbstractTimerTracker CreateCooldownTracker(this CompetitionInstance model, int id)
		{
			return new CompetitionCooldownTimerTracker(id, model);
		}
	}
}
