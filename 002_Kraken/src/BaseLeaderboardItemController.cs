/*
 * Drives one leaderboard row in a table view. UpdateWithInfo copies a LeaderboardViewItem into the
 * frame, labels and icons. It also stores the detail type and id, which OnDetailButtonClicked
 * later uses to fetch a group and open its dialog or to open a user profile link. The static
 * helpers colour names with the shared colour assets.
 */
using UnityEngine;
using UnityEngine.UI;
using Tacticsoft;
using TMPro;

public class BaseLeaderboardItemController : TableViewCell {
    public enum DetailType {
        NONE,       // No profile shown or link shown
        USER,       // User profile is shown
        GROUP       // Group information is shown
    }

    /// <summary>
    /// Plain data handed to UpdateWithInfo. A null rank is displayed as "N/A".
    /// </summary>
    public class LeaderboardViewItem {
        public bool ownItem;
        public int? rank;
        public string title;
        public string subtitle;
        public Sprite leftIcon;
        public Sprite rightIcon;
        public DetailType detailType;
        public int detailId;
    }

	[Header ("Background and Frame")]
	public GameObject ownItemView;
	public GameObject otherItemView;

	[Header ("Content")]
    public TMP_Text rank;
    public TMP_Text title;
    public TMP_Text subtitle;

	[Header ("Icons")]
    public Image leftIcon;
    public Image rightIcon;
    public float userIconScaleSize;
    public float groupIconScaleSize;

	[Header ("Detail Button")]
    public Image detailArrow;
	public Button detailButton;

	/// <summary>
	/// Kept from the last UpdateWithInfo so the click handler knows what to open.
	/// </summary>
	protected DetailType detailType;
	protected int detailId;

    public void UpdateWithInfo(LeaderboardViewItem viewItem){

		ownItemView.SetActive (viewItem.ownItem);
		otherItemView.SetActive (!viewItem.ownItem);

		if (viewItem.rank != null) {
			// Formats the rank with group separators and a trailing dot. Example: 1234 becomes
			// "1,234." in a culture that uses commas.
			this.rank.text = string.Format ("{0:n0}.", viewItem.rank);
		} else{
			this.rank.text = "N/A";
		}
		this.title.text = viewItem.title;
		this.subtitle.text = viewItem.subtitle;
        
	    // Group rows and user rows scale the left icon by different factors.
	    if (viewItem.detailType == DetailType.GROUP)
	    {
	        leftIcon.gameObject.transform.localScale = new Vector3(groupIconScaleSize, groupIconScaleSize, groupIconScaleSize);
	    }
	    else
	    {
	        leftIcon.gameObject.transform.localScale = new Vector3(userIconScaleSize, userIconScaleSize, userIconScaleSize);
	    }
        
		if (viewItem.leftIcon != null) {
			// A null overrideSprite makes the Image fall back to its own assigned sprite.
			leftIcon.overrideSprite = viewItem.leftIcon;
		} else {
			leftIcon.overrideSprite = null;
		}

		if (viewItem.rightIcon != null) {
			rightIcon.gameObject.SetActive(true);
			rightIcon.sprite = viewItem.rightIcon;
		} else {
			rightIcon.gameObject.SetActive(false);
		}

        detailType = viewItem.detailType;
		detailId = viewItem.detailId;

		// The arrow and the detail button are hidden when the type is NONE.
		detailArrow.gameObject.SetActive(detailType != DetailType.NONE);
        detailButton.gameObject.SetActive(detailType != DetailType.NONE);
    }



    public virtual void OnDetailButtonClicked()
	{
		switch (detailType) {
		case DetailType.GROUP: {
				// The activity indicator is stopped in the success callback. Failures go to
				// KrakenUtility's default failure callback for this object.
				ActivityIndicatorController.StartActivityIndicator (gameObject);
				GroupManager.GetGroup (detailId, group => {
					ActivityIndicatorController.StopActivityIndicator (gameObject);
					KrakenScreenController.Instance.ShowDialog<ClanInfoDialogController>(group);
				}, KrakenUtility.GetDefaultFailureCallback(gameObject));
				break;
			}
		case DetailType.USER: {
				ProfileService.ProfileLink (detailId);
				break;
			}
		}
	}

    /// <summary>
    /// Uses the same colour assets as FormatUserName and only passes the group name in place of a
    /// username.
    /// </summary>
    public static string FormatGroupName (string groupName, int? groupId, string groupTag) {
        ColorAssetContainer colorAsset = AssetContainerController.Instance.colorAsset;
		return KrakenUtility.FormatUsernameWithColor (groupName, groupId, groupTag, colorAsset.leaderboardUsername, colorAsset.textClan, colorAsset.textOther);
	}

	public static string FormatUserName (string username, int? groupId, string groupTag) {
        ColorAssetContainer colorAsset = AssetContainerController.Instance.colorAsset;
		return KrakenUtility.FormatUsernameWithColor (username, groupId, groupTag, colorAsset.leaderboardUsername, colorAsset.textClan, colorAsset.textOther);
	}
}
