
/*
 * Keys a Research timer by its researchId and creates a ResearchTimerTracker for it.
 */
namespace Kraken.Timer {
public static class ResearchTimerExtension {
	public static int GetID(this Research model)
	{
		return model.researchId;
	}
	
	public static AbstractTimerTracker CreateTracker (this Research model, int id)
	{
		return new ResearchTimerTracker(id, model);
	}
}
}
