
/*
 * Keys a HeroRankTimer by its heroType and creates a HeroRankTimerTracker for it.
 */
namespace Kraken.Timer {
public static class HeroRankTimerExtension {
	public static int GetID(this HeroRankTimer model)
	{
		return model.heroType;
	}
	
	public static AbstractTimerTracker CreateTracker (this HeroRankTimer model, int id)
	{
		return new HeroRankTimerTracker(id, model);
	}
}
}
