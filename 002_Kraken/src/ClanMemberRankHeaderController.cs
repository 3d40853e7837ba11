using UnityEngine;
using DG.Tweening;
using Tacticsoft;
using UnityEngine.UI;
using TMPro;

public class ClanMemberRankHeaderController : TableViewCell {

	public TextMeshProUGUI rankText;
	public Image rankIcon;

	private RoleStringContainer roleContainer;

	/// Roles can change after the fact, so we have to go in and re-label the string
	/// Note: do not store cells for persistance use! 
	public void Setup(int roleKey) {

		// Assets fetched here are tracked against this cell, so Cleanup must run before the cell
		// is reused or destroyed.
		roleContainer = AssetStore.Instance.GetRolePermissionStrings(this);
		RoleInfo info = roleContainer.getRoleInfo(roleKey);
		rankText.text = info.name;
		rankIcon.sprite = info.icon;
		
	}

	public void Cleanup() {
		// Releases what Setup queried under this cell as owner; after this, Setup must run again
		// before the labels are valid.
		AssetStore.Instance.ClearQueriedAssets(this);
		roleContainer = null;
		rankIcon.sprite = null;
	}

}
