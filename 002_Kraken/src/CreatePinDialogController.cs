/*
 * Collects a name for a pin at a map coordinate and asks the world manager to create the bookmark.
 * Setup must run with four arguments before OnPinClicked: it stores the coordinates, prefills the
 * name and picks a bookmark type from the site. A click first checks RealmStore for a bookmark at
 * those coordinates and shows an alert if one exists. Otherwise it starts an activity indicator
 * and sends the request; on success it marks every returned bookmark visible in PreferenceStore,
 * stops the indicator and hides the dialog.
 */
using Newtonsoft.Json.Linq;
using UnityEngine.UI;

public class CreatePinDialogController : KrakenDialogController {

    public Text coordinateText;
    public InputField input;

    /// <summary>
    /// Set by Setup and read by OnPinClicked; OnHide resets both to -1.
    /// </summary>
    private int x, y;

    private Bookmark.Type pinType;

    private PreferenceStore preferenceStore;

    protected override void Awake() {
        base.Awake();

        this.preferenceStore = PreferenceStore.Instance;
    }

    /**
	*	Sets up the dialog when it gets shown.
	*	@param args A dynamic list of arguments. Expects (int) x, (int) y, (string) name and (Site) site (can be null.)
	*/
    public override void Setup(params object[] args) {
        // On a wrong count the method returns early, so x, y, the text fields and pinType keep
        // their earlier values.
        if (args.Length != 4) {
            JALMELIO.Utility.Logging.LogError("{0}: 4 parameters expected [(int) x, (int) y, (string) name, (Site) site], got {1}", JALMELIO.Utility.Logging.GetLogPrefix(this), args.Length);
            return;
        }

        // Convert.ToInt32 accepts any convertible boxed value, such as a long or a numeric string,
        // and throws on text that is not a number.
        x = System.Convert.ToInt32(args[0]);
        y = System.Convert.ToInt32(args[1]);

        coordinateText.text = string.Format("X:{0}, Y:{1}", x, y);
        input.text = args[2].ToString();

        this.pinType = Bookmark.Type.DEFAULT;

        // The `as` cast yields null for a missing or non-Site argument, which leaves the type at
        // DEFAULT.
        var site = args[3] as Site;
        if (site != null) {
            if (site.siteType == SiteType.USER_CITY) {
                var groupId = GroupStore.Instance.groupId;
                // A player with no group (groupId without a value) gets OPPONENT for every user
                // city.
                if (groupId.HasValue && groupId == site.ownerGroupId) {
                    this.pinType = Bookmark.Type.CLAN_MATE;
                } else {
                    this.pinType = Bookmark.Type.OPPONENT;
                }
            } else if (site.siteType == SiteType.WORLD_PVE) {
                this.pinType = Bookmark.Type.PVE;
            }
        }
    }

    /**
	*	Resets the dialog.
	*/
    public override void OnHide() {
        x = y = -1;
        base.OnHide();
    }
	
	/**
	*	Invoked when `pin` is clicked.
    *   Adds a bookmark at the given coordinates.
    *   Cleans up the dialog afterwards.
	*/
	public void OnPinClicked() {
        // The duplicate check only looks at bookmarks already held in RealmStore.
        var bookmark = RealmStore.Instance.GetBookmarkAt(x, y);
        if (bookmark != null) {
            KrakenScreenController.Instance.ShowAlertModal("Already Pinned!", string.Format("A pin already exists for X: {0} Y: {1}.", x, y));
            return;
        }

        var indicator = ActivityIndicatorController.StartActivityIndicator(this.gameObject, true);
        WorldManager.CreateBookmark(x, y, input.text, pinType, delegate(BookmarksPacket bookmarksPacket) {
            // Every bookmark in the returned packet is made visible, not only the one just
            // created.
            foreach (var entry in bookmarksPacket.bookmarks) {
                this.preferenceStore.SetBookmarkVisibility(entry.Value.bookmarkId, true);
            }

            ActivityIndicatorController.StopActivityIndicator(this.gameObject);
            KrakenScreenController.Instance.HideDialog<CreatePinDialogController>();	
        }, KrakenUtility.GetDefaultFailureCallback(this.gameObject), false);
	}
}
