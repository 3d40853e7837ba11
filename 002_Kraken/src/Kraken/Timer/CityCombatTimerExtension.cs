/*
 * Builds a city combat timer tracker from a CityCombat and an id.
 */
namespace Kraken.Timer
{
	public static class CityCombatTimerExtension
	{
		public static AbstractTimerTracker CreateTracker(this CityCombat model, int id)
		{
			return new CityCombatTimerTracker(id, model);
		}
	}
}
