
/*
 * Creates an ExplorationTimerTracker for an Exploration model under the given id.
 */
namespace Kraken.Timer {
public static class ExplorationTimerExtension {
	public static AbstractTimerTracker CreateTracker (this Exploration model, int id)
	{
		return new ExplorationTimerTracker(id, model);
	}
}
}
