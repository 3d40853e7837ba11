using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Opens the inventory dialog on the tab that fits: speedup items for a running timer, resource
/// tokens, PvE energy, shields or teleports. A tab is the InventoryDialogTab asset of that name
/// under Resources/Inventory/Tabs; without the asset it is made from the tab button prefab and the
/// tab's controller prefab.
/// </summary>
public class InventoryService
{
	private const string TAB_ASSET_PATH = "Inventory/Tabs/";
	private const string CONTROLLER_PREFAB_PATH = "Inventory/";
	private const string TAB_BUTTON_PREFAB_PATH = "Inventory/InventoryTab";

	private static readonly Dictionary<string, InventoryDialogTab> tabs = new Dictionary<string, InventoryDialogTab>();

	public static void ConstructionSpeedupLink(ConstructionTimerTracker tracker)
	{
		SpeedupLink(tracker);
	}

	public static void ExplorationSpeedupLink(ExplorationTimerTracker tracker)
	{
		SpeedupLink(tracker);
	}

	public static void ResearchSpeedupLink(ResearchTimerTracker tracker)
	{
		SpeedupLink(tracker);
	}

	public static void TroopTrainingSpeedupLink(TrainingTimerTracker tracker)
	{
		SpeedupLink(tracker);
	}

	public static void TroopHealingSpeedupLink(HealingTimerTracker tracker)
	{
		SpeedupLink(tracker);
	}

	public static void HeroTierUpSpeedupLink(HeroTierTimerTracker tracker)
	{
		SpeedupLink(tracker);
	}

	private static void SpeedupLink(AbstractTimerTracker tracker)
	{
		if (tracker == null)
		{
			return;
		}
		ShowInventory(new InventoryDialogTabArgs(GetTab<SpeedupInventoryController>("SpeedupInventory"), true, tracker));
	}

	/// <summary>
	/// Tabs for gold, food and stone tokens, opened on resourceType. A positive amount is what is
	/// needed of that resource, shown as the tab's goal.
	/// </summary>
	public static void ResourceTokenLink(ResourceType resourceType, float goldRequired = 0f, float foodRequired = 0f, float stoneRequired = 0f)
	{
		InventoryDialogTab tab = GetTab<ResourceInventoryController>("ResourceInventory");
		ShowInventory(
			ResourceTab(tab, ResourceType.GOLD, goldRequired, resourceType),
			ResourceTab(tab, ResourceType.FOOD, foodRequired, resourceType),
			ResourceTab(tab, ResourceType.STONE, stoneRequired, resourceType));
	}

	private static InventoryDialogTabArgs ResourceTab(InventoryDialogTab tab, ResourceType type, float required, ResourceType initialType)
	{
		bool isInitial = type == initialType;
		return required > 0f
			? new InventoryDialogTabArgs(tab, isInitial, type, required)
			: new InventoryDialogTabArgs(tab, isInitial, type);
	}

	/// <summary>
	/// PvE energy items; a positive amount is the energy needed.
	/// </summary>
	public static void PveEnergyLink(float requiredAmount = 0f)
	{
		InventoryDialogTab tab = GetTab<PveEnergyInventoryController>("PveEnergyInventory");
		ShowInventory(requiredAmount > 0f
			? new InventoryDialogTabArgs(tab, true, requiredAmount)
			: new InventoryDialogTabArgs(tab, true));
	}

	public static void ShieldLink()
	{
		ShowInventory(new InventoryDialogTabArgs(GetTab<ShieldInventoryController>("ShieldInventory"), true));
	}

	/// <summary>
	/// Teleport items, to move the city to the coordinates.
	/// </summary>
	public static void TeleportLink(RealmCoordinate coordinates)
	{
		ShowInventory(new InventoryDialogTabArgs(GetTab<TeleportInventoryController>("TeleportInventory"), true, coordinates.x, coordinates.y));
	}

	private static void ShowInventory(params InventoryDialogTabArgs[] tabArgs)
	{
		GameObject tabHolder = new GameObject("InventoryTabs");
		KrakenScreenController.Instance.ShowDialog<InventoryDialogController>(tabHolder, tabArgs);
	}

	private static InventoryDialogTab GetTab<T>(string name) where T : AbstractInventoryController
	{
		InventoryDialogTab tab;
		if (tabs.TryGetValue(name, out tab) && tab != null)
		{
			return tab;
		}

		tab = Resources.Load<InventoryDialogTab>(TAB_ASSET_PATH + name);
		if (tab == null || tab.tabPrefab == null || tab.controllerPrefab == null)
		{
			tab = ScriptableObject.CreateInstance<InventoryDialogTab>();
			tab.name = name;
			tab.tabPrefab = Resources.Load<TableViewTabController>(TAB_BUTTON_PREFAB_PATH);
			tab.controllerPrefab = Resources.Load<T>(CONTROLLER_PREFAB_PATH + name);
		}
		tabs[name] = tab;
		return tab;
	}
}
