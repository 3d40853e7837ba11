using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Tacticsoft;
using System;

/// <summary>
/// Lists the player's pins sorted by name, with a used/max count in the header.
/// </summary>
public class PinDialogController : KrakenDialogController, ITableViewDataSource {
    public PinDialogItemController itemController;
    public TableView tableView;

    public Text header;
    public Image trashIcon;
    public Toggle trashToggle;

    private List<Bookmark> bookmarks = new List<Bookmark>();

    protected override void Awake() {
        base.Awake();
        tableView.dataSource = this;
    }

    /**
     *  Sets up the dialog when it gets shown.
     *  @param args A dynamic list of arguments. Expects none.
     */
    public override void Setup(params object[] args) {
        // Each opening starts outside trash mode and scrolled to the top.
        trashToggle.isOn = false;
        OnBookmarksUpdate();
        tableView.scrollY = 0;
    }

    /**
     *  Registers an observer that listens for models updates.
     */
    public override void OnShow() {
        base.OnShow();
        RealmStore.Instance.bookmarks.Observe(this.OnBookmarksUpdate);
    }

    /**
     *  Unregisters the model observer.
     */
    public override void OnHide() {
        RealmStore.Instance.bookmarks.RemoveObservation(this.OnBookmarksUpdate);
        base.OnHide();
    }

    /**
     *  Invoked when `bookmark` is updated.
     */
    public void OnBookmarksUpdate() {
        this.bookmarks.Clear();
        this.bookmarks.AddRange(RealmStore.Instance.bookmarks.Values);
        this.bookmarks.Sort((Bookmark b1, Bookmark b2) => {
            // Ordinal-insensitive culture comparison by name; a null name would throw here.
            return b1.name.CompareTo(b2.name);
        });

        // Example: 3 pins with 10 slots shows "3/10".
        var count = RealmStore.Instance.bookmarks.Count;
        var max = ConfigStore.Instance.maxBookmarkSlots;  

        header.text = string.Format("{0}/{1}", count, max);
        tableView.ReloadData();
    }

    #region ITableViewDataSource
    public int GetNumberOfRowsForTableView(TableView tableView) {
        return bookmarks.Count;
    }

    public float GetHeightForRowInTableView(TableView tableView, int row) {
        // Every row has the prefab's fixed height.
        return (this.itemController.transform as RectTransform).rect.height;
    }
	
	public TableViewCell GetCellForRowInTableView(TableView tableView, int row) {
        var cell = tableView.GetReusableCell(itemController.reuseIdentifier) as PinDialogItemController;
        if (cell == null) {
            cell = GameObject.Instantiate(itemController);
            cell.name = "PinsMenuCell";
        }

        // The parent is set before Setup, which reads the parent's trash toggle.
        cell.parent = this;
        cell.Setup(bookmarks[row]);

        return cell;
	}
    #endregion

    /**
	*	Invoked when `trash` is clicked.
	*   Toggles the deletion status in pin cells and updates the trash bin icon.
	*/
    public void OnTrashButtonClicked(bool enabled) {
		var uiAsset = AssetContainerController.Instance.uiAsset;
		trashIcon.sprite = enabled 
				? uiAsset.misc.trashOn
				: uiAsset.misc.trashOff;

		// Reload so each cell re-applies trash mode to its buttons.
		tableView.ReloadData();
	}
}
