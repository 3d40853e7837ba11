
/*
 * Keys a TroopHealing timer by its troopId, or 0 when unset, and creates its tracker.
 */
namespace Kraken.Timer {
public static class HealingTimerExtension {
	public static int GetID(this TroopHealing model)
	{
		return model.troopId.HasValue ? model.troopId.Value : 0;
	}
	
	public static AbstractTimerTracker CreateTracker (this TroopHealing model, int id)
	{
		return new HealingTimerTracker(id, model);
	}
}
}
