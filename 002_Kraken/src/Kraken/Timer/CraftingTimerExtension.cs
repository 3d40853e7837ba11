/*
 * Keys crafting by its equipment id and builds a crafting timer tracker for it.
 */
namespace Kraken.Timer
{
	public static class CraftingTimerExtension
	{
		public static int GetID(this Crafting model)
		{
			return model.equipmentId;
		}
		
		public static AbstractTimerTracker CreateTracker(this Crafting model, int id)
		{
			return new CraftingTimerTracker(id, model);
		}
	}
}
