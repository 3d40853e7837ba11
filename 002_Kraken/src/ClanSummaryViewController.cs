/*
 * Table cell for one clan in a list. It shows the avatar (loaded async), tag and name coloured by
 * whether the clan is the player's own, and the member count. It also toggles the join, apply,
 * disabled and requested buttons from GroupStore state. The button handlers forward to the
 * delegate passed to Setup, so Setup must run first.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using JALMELIO.Extension;

public class ClanSummaryViewController : Tacticsoft.TableViewCell {
	public Image icon;
	public TextMeshProUGUI title;
	public TextMeshProUGUI memberCount;

	[Header("Actions")]
	public GameObject viewButton;
	public GameObject joinButton;
	public GameObject applyButton;
	public GameObject disabledJoinButton;
	public GameObject requestedButton;

	private IClanSummaryViewDelegate viewDelegate;
	private Group group;

	public void Setup(IClanSummaryViewDelegate viewDelegate, Group group) {
		this.viewDelegate = viewDelegate;
		this.group = group;

		SetupInfo(group);
		SetupActions(group);
	}

	public void ViewGroup() {
		viewDelegate.ViewGroup(group);
	}

	public void RequestJoinGroup() {
        Debug.LogError("RequestJoinGroup");
		viewDelegate.RequestJoinGroup(group);
	}

	private void SetupInfo(Group group) {
		var colorAssetContainer = SingletonBehaviour<AssetContainerController>.Instance.colorAsset;

		if (group.groupAvatarId != null) {
			AssetStore.Instance.GetGroupSpriteAsync(this, (int) group.groupAvatarId, (sprite) => {
				icon.sprite = sprite;
			});
		} else {
			AssetStore.Instance.GetDefaultGroupSprite(this, (sprite) => {
				icon.sprite = sprite;
			});
		}

        Color textClanColor;
        // The null check keeps a group with a null id from matching when the player has no group.
        if (Singleton<GroupStore>.Instance.groupId == group.id && Singleton<GroupStore>.Instance.groupId != null) {
            textClanColor = colorAssetContainer.textClan;
        } else {
            textClanColor = colorAssetContainer.textOther;
        }
        var titleTextColor = textClanColor.ToHex();

        // Only the bracketed tag is wrapped in a rich-text colour tag, for example "[TAG] Name"
        // with the tag coloured.
        title.text = string.Format("<color=#{0}>[{1}]</color> {2}", titleTextColor, group.tag, group.name);

		// Without a member limit only the count is shown.
		if (group.memberLimit != null) {
			memberCount.text = string.Format("{0}/{1}", group.memberCount, group.memberLimit);
		} else {
			memberCount.text = string.Format("{0}", group.memberCount);
		}
	}

	private void SetupActions(Group group) {
		var hasGroup = Singleton<GroupStore>.Instance.isInGroup;
		// The same null guard stops a null group id from matching a missing request.
		var isRequestedGroup = Singleton<GroupStore>.Instance.requestedGroupId == group.id && Singleton<GroupStore>.Instance.requestedGroupId != null;

		// Membership wins over a pending request, and it hides all four buttons. Otherwise, a
		// public auto-accepting group shows join, a public group without auto-accept shows apply,
		// and a non-public group shows the disabled button.
		if (hasGroup) {
			joinButton.SetActive(false);
			applyButton.SetActive(false);
			disabledJoinButton.SetActive(false);
			requestedButton.SetActive(false);
		} else if (!isRequestedGroup) {
			var isPublic = group.allowJoin;
			var canInstantJoin = group.autoAcceptJoin;

			joinButton.SetActive(isPublic && canInstantJoin);
			applyButton.SetActive(isPublic && !canInstantJoin);
			disabledJoinButton.SetActive(!(isPublic));
			requestedButton.SetActive(false);
		} else {
			joinButton.SetActive(false);
			applyButton.SetActive(false);
			disabledJoinButton.SetActive(false);
			requestedButton.SetActive(true);
		}
	}
}
