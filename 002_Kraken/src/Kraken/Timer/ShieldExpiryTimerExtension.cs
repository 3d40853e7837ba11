
/*
 * Creates a ShieldExpiryTimerTracker that watches a UserCity's shield expiry.
 */
namespace Kraken.Timer {
public static class ShieldExpiryTimerExtension {
	public static AbstractTimerTracker CreateTracker (this UserCity model, int id)
	{
		return new ShieldExpiryTimerTracker(id, model);
	}
}
}
