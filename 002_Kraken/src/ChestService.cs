/// <summary>
/// Personal chests (reward containers).
/// </summary>
public class ChestService
{
	/// <summary>
	/// A chest can start unlocking: none is unlocking now and a locked one waits.
	/// </summary>
	public static bool UnlockingAvailable()
	{
		ChestStore store = Singleton<ChestStore>.Instance;
		return store.unlockings.Count == 0 && store.lockedChests.Count > 0;
	}
}
