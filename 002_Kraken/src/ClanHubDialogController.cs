/*
 * A dialog that hosts the clan info view, the clan chest view and a no-clan view under viewMount.
 * Setup picks the starting tab, OnPush creates the views once, and OnShow selects that tab once
 * and subscribes to group info until OnHide. Each group info change refreshes both tabs: a tab is
 * active only if it is on and the user is in a group, and the no-clan view is shown otherwise.
 */
using JALMELIO;
using UnityEngine;

public class ClanHubDialogController : KrakenDialogController {
	public enum Tab {
		InfoTab,
		ClanChestTab
	}

	[Header("View Mount and Prefabs")]
	public Transform viewMount;
	public ClanHubInfoDialogController infoControllerPrefab;
	public ClanChestDialogController clanChestControllerPrefab;
	public NoClanDialogController noClanControllerPrefab;

	[Header("Tabs")]
	public TabController infoTab;
	public TabController clanChestTab;

	ClanHubInfoDialogController infoController;
	ClanChestDialogController clanChestController;
	NoClanDialogController  noClanController;
	TabController startingTab;

	/// <summary>
	/// Each view is created only while its field is null, so a later OnPush reuses the existing
	/// views.
	/// </summary>
	void CreateControllers() {
		if (infoController == null) {
			this.infoController = CreateController(infoControllerPrefab, infoTab);
		}
		if (clanChestController == null) {
			this.clanChestController = CreateController(clanChestControllerPrefab, clanChestTab);
		}
	    if (noClanController == null) {
	        this.noClanController = CreateController(noClanControllerPrefab);
	    }
	}

	/// <summary>
	/// Parents with worldPositionStays false so the view takes the mount's layout. Only views given
	/// a tab are registered for tab switching, which leaves the no-clan view outside it.
	/// </summary>
	T CreateController<T>(T controllerPrefab, TabController tab = null) where T: MonoBehaviour {
		T controller = Instantiate(controllerPrefab);
		controller.transform.SetParent(viewMount, false);
	    if (tab != null) {
	        tab.AddTabView(controller.gameObject);
	    }
		return controller;
	}

	public override void Setup(params object[] args) {
		Tab firstTab = Tab.InfoTab;
		// args[0] must be a boxed Tab; with no arguments the info tab is used.
		if (args.Length >= 1) {
			firstTab = (Tab) args[0];
		}

		switch (firstTab) {
		case Tab.ClanChestTab:
			startingTab = clanChestTab;
			break;
		default:
			startingTab = infoTab;
			break;
		}
	}

	public override void OnPush() {
		base.OnPush();
		CreateControllers();
		this.infoController.SetupWithUserGroup();
	}

	public override void OnShow () {
		base.OnShow();
		if (startingTab != null) {
			startingTab.isOn = true;
			// Cleared after use so a later OnShow keeps whatever tab is then on.
			startingTab = null;
		}

        GroupStore groupStore = GroupStore.Instance;
        groupStore.groupInfo.Observe(OnGroupInfoUpdate);
        OnGroupInfoUpdate();
	}

    public override void OnHide() {
        GroupStore groupStore = GroupStore.Instance;
        groupStore.groupInfo.RemoveObservation(OnGroupInfoUpdate);

        base.OnHide();
    }

    void OnGroupInfoUpdate() {
        OnTabClicked(true);
    }

    /// <summary>
    /// Example: in a group with the chest tab on, the chest tab refreshes as active, the info tab
    /// as inactive, and the no-clan view is hidden. Outside a group, both tabs get false and the
    /// no-clan view is shown.
    /// </summary>
    public void OnTabClicked(bool active) {
        if (active) {
            bool isInAlliance = GroupStore.Instance.isInGroup;

            infoTab.RefreshTab(isInAlliance && infoTab.isOn);
            clanChestTab.RefreshTab(isInAlliance && clanChestTab.isOn);

            noClanController.gameObject.SetActive(!isInAlliance);
        }
    }
}
