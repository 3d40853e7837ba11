/*
 * Lists the player's combat-related notices, newest first, in a TableView that uses this class as
 * its data source. While the dialog is shown, it observes NoticeStore and rebuilds the filtered
 * list on each change. Opening the dialog dismisses the matching toast categories. Closing it
 * stops the observation and records the newest notice's timestamp as the last viewed one. Rows
 * come from one template cell, which is reused when possible.
 */
using System.Collections.Generic;
using DG.Tweening;
using Tacticsoft;
using UnityEngine;
using UnityEngine.UI;
using JALMELIO.Observation;
using System;

public class CombatDialogController : KrakenDialogController, ITableViewDataSource {
	public CombatDialogItemController itemController;
    public TableView tableView;
    public Image trashIcon;
    public Toggle trashToggle;

    private List<Notice> notices = new List<Notice>();

    #region Kraken Hooks

    protected override void Awake() {
        base.Awake();
        // The data source is assigned in Awake, before any ReloadData call.
        tableView.dataSource = this;
    }

    public override void Setup(params object[] args) {
        trashToggle.isOn = false;
        // Setup builds the list and scrolls to the top, with the trash toggle off.
        OnNoticesUpdate();
        tableView.scrollY = 0f;
    }

    public override void OnShow() {
        base.OnShow();

        // This observation is removed again in OnHide.
        Singleton<NoticeStore>.Instance.notices.Observe(OnNoticesUpdate);

        // clear popups, the player is now viewing all popups
        KrakenToastOverlayController overlay = KrakenScreenController.Instance.toastOverlay;
        overlay.DismissCategory(ToastType.BattleComplete);
        overlay.DismissCategory(ToastType.CityAttacked);
        overlay.DismissCategory(ToastType.ScoutingComplete);
        overlay.DismissCategory(ToastType.GatheringComplete);
        overlay.DismissCategory(ToastType.Scouted);
        overlay.DismissCategory(ToastType.GiftReceived);
        overlay.DismissCategory(ToastType.GiftReturned);

        tableView.ReloadData();
    }

    public override void OnHide() {
        Singleton<NoticeStore>.Instance.notices.RemoveObservation(OnNoticesUpdate);
        // The list is sorted newest first, so notices[0] holds the latest timestamp. An empty list
        // records nothing.
        if(notices.Count > 0) {
            Singleton<NoticeStore>.Instance.SetLastViewedCombatTimestamp(notices[0].timestamp);
        }
        base.OnHide();
    }

    #endregion

    public void OnNoticesUpdate() {

        // The list is rebuilt from scratch on each update, keeping only the notice types listed
        // below.
        notices.Clear();
        foreach (Notice notice in Singleton<NoticeStore>.Instance.notices.Values) {
            if (notice.type == NoticeType.COMBAT ||
                notice.type == NoticeType.SCOUT ||
                notice.type == NoticeType.GATHERING ||
				notice.type == NoticeType.SCOUTED ||
                notice.type == NoticeType.OFFENSIVE_REINFORCEMENT ||
				notice.type == NoticeType.DEFENSIVE_REINFORCEMENT ||
				notice.type == NoticeType.RESOURCES_RECEIVED ||
				notice.type == NoticeType.RESOURCES_RETURNED ) {
                notices.Add(notice);
            }
        }
        notices.Sort(delegate(Notice n1, Notice n2) {
            // Comparing n2 to n1 gives descending order: timestamps 5 and 9 sort as 9, then 5.
            return n2.timestamp.CompareTo(n1.timestamp);
        });

        tableView.ReloadData();
    }

	#region ITableViewDataSource

	public int GetNumberOfRowsForTableView(TableView tableView) {
        return notices.Count;
	}
	
	public float GetHeightForRowInTableView(TableView tableView, int row) {
        // Every row uses the height of the template cell's RectTransform.
        return (itemController.transform as RectTransform).rect.height;
	}
	
	public TableViewCell GetCellForRowInTableView(TableView tableView, int row) {
        // A reusable cell is taken when one is available. A new copy of the template is made only
        // when none is free.
        CombatDialogItemController cell = tableView.GetReusableCell(itemController.reuseIdentifier) as CombatDialogItemController;
        if (cell == null) {
			cell = Instantiate(itemController) as CombatDialogItemController;
            cell.name = "CombatMenuCell";
        }
        cell.parent = this;
        cell.Setup(notices[row]);
        return cell;
	}

    #endregion

    /// <summary>
    /// Only the trash icon sprite changes here. The table reloads so its cells are redrawn.
    /// </summary>
    public void OnTrashButtonClicked(bool enabled) {
        UIAssetContainer assets = SingletonBehaviour<AssetContainerController>.Instance.uiAsset;
        trashIcon.sprite = enabled ? assets.misc.trashOn : assets.misc.trashOff;
        tableView.ReloadData();
    }
}
