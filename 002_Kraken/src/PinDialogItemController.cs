using UnityEngine;
using UnityEngine.UI;
using Tacticsoft;
using Newtonsoft.Json.Linq;

/// <summary>
/// One pin row with visibility toggle, view and delete actions.
/// </summary>
public class PinDialogItemController : TableViewCell {

    public Button deleteButton;
    public Button viewButton;

    public Text coordinateText;
    public Image icon;
    public Text nameText;

    public ToggleController toggle;

    public GameObject linkContainer;

    [HideInInspector]
    public PinDialogController parent;

    private Bookmark bookmark;

    private PreferenceStore preferenceStore;

    private void Awake() {
        this.preferenceStore = PreferenceStore.Instance;
    }

    /**
    *   Populates a dialog cell with data.
    *   @param bookmark The bookmark to load data from.
    */
    public void Setup(Bookmark bookmark) {
        this.bookmark = bookmark;
        coordinateText.text = string.Format("X: {0} Y: {1}", bookmark.x, bookmark.y);
        nameText.text = bookmark.name;

        // Visibility is a local preference keyed by bookmark id, not part of the bookmark itself.
        toggle.isOn = this.preferenceStore.GetBookmarkVisibility(bookmark.bookmarkId);
        deleteButton.gameObject.SetActive(parent.trashToggle.isOn);
        linkContainer.SetActive(!parent.trashToggle.isOn);
        // Only the component is disabled, so the button stays visible but stops receiving clicks.
        viewButton.enabled = !parent.trashToggle.isOn;

        // Icon is looked up by bookmark type; the array must have an entry for every type.
        icon.sprite = KrakenScreenController.Instance.realmDiscovery.otherIcons[bookmark.bookmarkType];
    }

    /**
    *   Invoked when `viewbutton` is clicked.
    *   Flies to the coordinates of the bookmarks.
    */
    public void OnViewButtonClicked() {
        // A cell that was never set up has no bookmark, so clicks are ignored.
        if (this.bookmark == null) return;
        NavigationController.Instance.ViewTargetInRealm(this.bookmark.x, this.bookmark.y, null, null);
    }

    /**
    *   Invoked when `deletebutton` is clicked.
    *   Removes the corresponding bookmark.
    */
    public void OnDeleteButtonClicked() {
        if (this.bookmark == null) return;

        // Copied so the callback clears the right preference even if the cell is reused for
        // another bookmark meanwhile.
        var deletedBookmarkId = this.bookmark.bookmarkId;
        ActivityIndicatorController.StartActivityIndicator(this.parent.gameObject, true);
        WorldManager.DeleteBookmark(
            deletedBookmarkId,
            delegate (JObject data) {
                // The stored visibility is reset so the id leaves no visible flag behind.
                this.preferenceStore.SetBookmarkVisibility(deletedBookmarkId, false);
                ActivityIndicatorController.StopActivityIndicator(this.parent.gameObject);
            },
            KrakenUtility.GetDefaultFailureCallback(this.gameObject),
            true
        );
    }

    /**
    *   Invoked when `togglebutton` is clicked.
    *   Toggles the display of a pin.
    *   @param visible Whether the pin should get displayed.
    */
    public void OnToggleValueChange(bool visible) {
        this.preferenceStore.SetBookmarkVisibility(this.bookmark.bookmarkId, visible);
    }
}
