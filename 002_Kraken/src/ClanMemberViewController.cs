/*
 * Fills one table row for a clan member with the member's name, avatar, rank icon, power and, in
 * some cases, map location. Setup keeps the delegate and the member, so a later ViewGroupMember
 * call passes that same member on. The avatar loads asynchronously and falls back to a default
 * asset.
 */
using UnityEngine;
using DG.Tweening;
using Tacticsoft;
using UnityEngine.UI;
using TMPro;

public class ClanMemberViewController : TableViewCell {

    private const string NO_POWER_STRING = "--";

    [Header("Indentifiers")]
    public Image memberIcon;
    public Image rankIcon;
    public TextMeshProUGUI memberName;

    [Header("Stats")]
    public TextMeshProUGUI power;
	public GameObject locationMount; /// Has the "Located" string as a child
	public TextMeshProUGUI location;

	private IClanMemberViewDelegate viewDelegate;
	private GroupMember 			groupMember;

	public void Setup(IClanMemberViewDelegate viewDelegate, GroupMember groupMember, RoleInfo roleInfo){
		
        rankIcon.sprite = roleInfo.icon;
        
        this.viewDelegate = viewDelegate;
        this.groupMember = groupMember;

        SetupInfo(groupMember);

	}

	public void ViewGroupMember() {
		viewDelegate.ViewGroupMember(this.groupMember);
	}

    private void SetupInfo(GroupMember groupMember) {
        
        memberName.text = groupMember.username;

		// The avatar id is the asset key only when avatarType is 1. Any other type uses key 0,
		// which leads to the default avatar.
		int avatarKey = groupMember.avatarType == 1 ? groupMember.avatarId : 0;
		AssetStore.Instance.GetItemAssetAsync(this, avatarKey, delegate(Sprite sprite) {
			memberIcon.sprite = sprite;
		}, "Default_Avatar");

        if (groupMember.power.HasValue) {
            // "N0" adds group separators and drops decimals, so 1234567 shows as "1,234,567" under
            // an English culture.
            power.text = groupMember.power.Value.ToString("N0");
        }
        else
        {
            power.text = NO_POWER_STRING;
        }

        // Coordinates show only for members of the player's own group who have both x and y. Both
        // other branches hide the mount.
        if (Singleton<GroupStore>.Instance.groupId == groupMember.groupId) {
            if (groupMember.x.HasValue && groupMember.y.HasValue)
            {
                locationMount.SetActive(true);
                location.text = string.Format("X:{0}, Y:{1}", groupMember.x, groupMember.y);
            }
            else
            {
                locationMount.SetActive(false);
            }
        }
        else
        {
			locationMount.SetActive(false);
		}

    }

}
