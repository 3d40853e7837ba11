/// <summary>
/// Relic and equipment crafting.
/// </summary>
public class EquipmentService
{
	/// <summary>
	/// Crafting can start: nothing is being crafted and the player has equipment to craft.
	/// </summary>
	public static bool CraftingAvailable()
	{
		EquipmentStore store = Singleton<EquipmentStore>.Instance;
		return store.crafts.Count == 0 && store.userEquipment.Count > 0;
	}
}
