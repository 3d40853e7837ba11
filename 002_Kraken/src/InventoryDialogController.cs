/*
 * Builds a tabbed inventory dialog. Setup moves a passed GameObject under the dialog. It then
 * turns an array of tab descriptions into one content controller and one toggle button for each
 * valid tab: null entries are logged and dropped, and any tab whose data fails IsSane is dropped.
 * Each button's toggle joins the shared toggle group and reports its own index to
 * OnToggleValueChanged, which tracks activeTabIndex and shows the newly chosen content. OnShow,
 * OnHide and OnPop pass through to the content controllers, so Setup must run before the dialog is
 * shown.
 */
using System.Collections.Generic;
using System.Linq;
using JALMELIO;
using JALMELIO.Utility;
using UnityEngine;
using UnityEngine.UI;


public class InventoryDialogController : KrakenDialogController 
{
	/// <summary>
	/// Starting capacity for the tab and controller lists; more tabs still fit, because the lists
	/// grow.
	/// </summary>
	private const int ExpectedTabs = 4;

    [Header("Header")]
    public RectTransform header;

    [Header("Tabs")]
    public ToggleGroup tabToggleGroup;
    public RectTransform tabMount;
    
    [Header("Views")]
    public RectTransform viewMount;

    /// <summary>
    /// safeTabs holds the tabs that passed validation, while unsafeTabs is only a scratch list used
    /// during filtering and is emptied again afterwards.
    /// </summary>
    private List<InventoryDialogTabArgs> safeTabs = new List<InventoryDialogTabArgs>(ExpectedTabs);
    private List<InventoryDialogTabArgs> unsafeTabs = new List<InventoryDialogTabArgs>(ExpectedTabs);
    
    /// <summary>
    /// Both lists are indexed by tab position, the same index each toggle listener captures, so
    /// entry i of each list belongs to safeTabs[i].
    /// </summary>
    private List<TableViewTabController> tabControllers = new List<TableViewTabController>(ExpectedTabs);
    private List<AbstractInventoryController> inventoryControllers = new List<AbstractInventoryController>(ExpectedTabs);

    /// <summary>
    /// -1 means no tab is active, and OnShow then shows no content.
    /// </summary>
    private int activeTabIndex = -1;

    public override void Setup(params object[] args)
	{
		GameObject parent = args[0] as GameObject;
		parent.transform.SetParent(transform);

		// If args[1] is any other type, the as cast gives null and the dialog ends up with no
		// tabs.
		InventoryDialogTabArgs[] tabsArray = args[1] as InventoryDialogTabArgs[];
		SetupTabsFromArgs(tabsArray);
	}

	public override void OnShow()
	{
		base.OnShow();

		// The tab row is shown only when there are at least two tabs to choose between.
		bool hasTabChoice = safeTabs.Count > 1;
		tabMount.gameObject.SetActive(hasTabChoice);
		if (!hasTabChoice)
		{
			// if we don't have a tab row shown, make the tableview extend into that space
			viewMount.offsetMax = new Vector2(viewMount.offsetMax.x, -header.rect.height);
		}

		// Only the active tab's content is shown. With zero valid tabs, activeTabIndex is 0 but
		// the list is empty, so the range check skips it.
		if (0 <= activeTabIndex && activeTabIndex < inventoryControllers.Count)
		{
			inventoryControllers[activeTabIndex].OnShow();
		}
	}

	public override void OnHide()
	{
		// Every content controller is hidden, not only the active one.
		foreach (AbstractInventoryController inventoryController in inventoryControllers)
		{
			inventoryController.OnHide();
		}

		base.OnHide();
	}

	public override void OnPop()
	{
		// Clean runs on every content controller when the dialog is popped, before the base class
		// handles the pop.
		foreach (AbstractInventoryController inventoryController in inventoryControllers)
		{
			inventoryController.Clean();
		}

		base.OnPop();
	}
    
	private void SetupTabsFromArgs(InventoryDialogTabArgs[] argList)
	{
		// Old buttons and views are removed before the new ones are created, so Setup can run
		// again on the same dialog.
		ClearOldTabs();

		unsafeTabs.Clear();
		if (argList != null)
		{
			foreach (InventoryDialogTabArgs args in argList)
			{
				if (args != null)
				{
					unsafeTabs.Add(args);
				}
				else
				{
					Logging.LogError("InventoryDialogController must be passed an array of InventoryDialogTabArgs objects");
				}
			}
		}

		safeTabs.Clear();
		// A tab is kept only if its tab data reports IsSane, and the array order is preserved;
		// that order fixes each tab's index.
		safeTabs.AddRange(unsafeTabs.Where(unsafeTab => {return unsafeTab.tab.IsSane();}));
		unsafeTabs.Clear();

		int tabCount = safeTabs.Count;
		
		// figure out which tab we should initialize as the active one
		int initialTabIndex = -1;
		// The first tab flagged isInitialTab wins. For example, flags [false, true, true] give
		// index 1, and if no tab is flagged the index falls back to 0.
		for (int i = 0; i < tabCount; ++i)
		{
			if (safeTabs[i].isInitialTab)
			{
				initialTabIndex = i;
				break;
			}
		}
		if (initialTabIndex < 0)
		{
			initialTabIndex = 0;
		}

		tabControllers.Clear();
		for (int i = 0; i < tabCount; ++i)
		{
			// Only the tab at initialTabIndex is created with its toggle on; all others start off.
			CreateTab(safeTabs[i], i, initialTabIndex == i);
		}

		activeTabIndex = initialTabIndex;
	}
	
	private void CreateTab(InventoryDialogTabArgs tabArgs, int index, bool initialValue)
	{
		// create the content
		AbstractInventoryController contentController = (AbstractInventoryController)GameObject.Instantiate(tabArgs.tab.controllerPrefab);
		// Passing false keeps the prefab's local layout under the mount instead of keeping its
		// world position.
		contentController.transform.SetParent(viewMount, false);
		inventoryControllers.Add(contentController);

		// create the button for that content
		TableViewTabController tvt = (TableViewTabController)GameObject.Instantiate(tabArgs.tab.tabPrefab);
		tvt.transform.SetParent(tabMount, false);
		// The button is given the one view it switches, which is this tab's content GameObject.
		tvt.SetTabViews(new GameObject[] { contentController.gameObject });
		tabControllers.Add(tvt);

		// wire it up
		Toggle toggle = tvt.tab;
		// isOn is set before the listener below is attached, so this starting value does not reach
		// OnToggleValueChanged.
		toggle.isOn = initialValue;
		toggle.group = tabToggleGroup;
		toggle.onValueChanged.RemoveAllListeners();
		// index is captured per tab, so a click reports this tab's position in tabControllers and
		// inventoryControllers.
		toggle.onValueChanged.AddListener((bool value) =>
		{
			OnToggleValueChanged(index, value);
		});

		// setup the tab's inventory controller
		contentController.Setup(tabArgs.args);

		// make sure that it gets displayed if we're already shown (init tab)
		tvt.RefreshTab();
	}

	private void ClearOldTabs()
	{
		// The old tab buttons go at the end of the frame: they leave the toggle group now, so the
		// new tab turning on does not switch them off into listeners of indexes that are gone.
		foreach (TableViewTabController tabController in tabControllers)
		{
			if (tabController != null)
			{
				tabController.tab.group = null;
			}
		}

		int childCount = tabMount.childCount;
		for (int i = childCount - 1; i >= 0; --i)
		{
			GameObject.Destroy(tabMount.GetChild(i).gameObject);
		}

		childCount = viewMount.childCount;
		for (int i = childCount - 1; i >= 0; --i)
		{
			GameObject.Destroy(viewMount.GetChild(i).gameObject);
		}

		inventoryControllers.Clear();
	}

	private void OnToggleValueChanged(int index, bool value)
	{
		// Every change, on or off, refreshes the button. Content is shown only when a different
		// tab turns on; a tab turning off hides nothing here.
		tabControllers[index].RefreshTab();

		if (value && index != activeTabIndex)
		{
			activeTabIndex = index;
			if (value)
			{
				inventoryControllers[index].OnShow();
			}
			else
			{
				inventoryControllers[index].OnHide();
			}
		}
	}
}
