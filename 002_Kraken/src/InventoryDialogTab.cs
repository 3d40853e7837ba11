/*
 * ScriptableObject assets that describe inventory dialog tabs, each pairing a tab prefab with a
 * controller prefab. A list asset groups these tabs, and an args object pairs one tab with an
 * initial-tab flag and extra arguments.
 */
using UnityEngine;
using JALMELIO.Utility;

[CreateAssetMenu(menuName = "Assets/Inventory Tab")]
public class InventoryDialogTab : ScriptableObject
{
	public TableViewTabController tabPrefab;
	public AbstractInventoryController controllerPrefab;

	/// <summary>
	/// Checks the fields in order and logs only the first one that is missing before returning
	/// false.
	/// </summary>
	public bool IsSane()
	{
		if (tabPrefab == null)
		{
			Logging.LogError("must specify a TableViewTabController prefab");
			return false;
		}
		if (controllerPrefab == null)
		{
			Logging.LogError("must specify a AbstractInventoryController prefab");
			return false;
		}
		return true;
	}
}

public class InventoryDialogTabArgs
{
	public InventoryDialogTab tab;

	public bool isInitialTab;

	public object[] args;

	/// <summary>
	/// Because args uses params, calling with no extra arguments stores an empty array.
	/// </summary>
	public InventoryDialogTabArgs(InventoryDialogTab tab, bool isInitialTab, params object[] args)
	{
		this.tab = tab;
		this.isInitialTab = isInitialTab;
		this.args = args;
	}
}

[CreateAssetMenu(menuName = "Assets/Inventory Tab List")]
public class InventoryDialogTabList : ScriptableObject
{
	public InventoryDialogTab[] tabs;
}
