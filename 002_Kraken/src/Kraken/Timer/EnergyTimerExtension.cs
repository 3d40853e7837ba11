/*
 * Keys an Energy timer by its energyType and creates its tracker.
 */
namespace Kraken.Timer {
public static class EnergyTimerExtension {
	public static int GetID(this Energy model)
	{
		return model.energyType;
	}
	
	public static AbstractTimerTracker CreateTracker (this Energy model, int id)
	{
		return new EnergyTimerTracker(id, model);
	}
}
}
