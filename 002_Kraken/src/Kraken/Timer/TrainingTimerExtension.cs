
/*
 * Keys a TroopTraining timer by its troopId and creates a TrainingTimerTracker for it.
 */
namespace Kraken.Timer {
public static class TrainingTimerExtension {
	public static int GetID(this TroopTraining model)
	{
		return model.troopId;
	}
	
	public static AbstractTimerTracker CreateTracker (this TroopTraining model, int id)
	{
		return new TrainingTimerTracker(id, model);
	}
}
}
