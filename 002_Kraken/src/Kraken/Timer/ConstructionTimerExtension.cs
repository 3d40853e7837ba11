/*
 * Builds a construction timer tracker from a Construction and an id.
 */
namespace Kraken.Timer
{
	public static class ConstructionTimerExtension
	{
		public static AbstractTimerTracker CreateTracker(this Construction model, int id)
		{
			return new ConstructionTimerTracker(id, model);
		}
	}
}
