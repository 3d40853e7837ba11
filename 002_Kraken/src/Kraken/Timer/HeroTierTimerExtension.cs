
/*
 * Keys a HeroTierTimer by its heroType and creates a HeroTierTimerTracker for it.
 */
namespace Kraken.Timer {
public static class HeroTierTimerExtension {
	public static int GetID(this HeroTierTimer model)
	{
		return model.heroType;
	}
	
	public static AbstractTimerTracker CreateTracker (this HeroTierTimer model, int id)
	{
		return new HeroTierTimerTracker(id, model);
	}
}
}
