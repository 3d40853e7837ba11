/*
 * When shown, this dialog fills the RankDisplay with every rank from TechTreeStore in sorted
 * order. Each rank row is followed by rows for its permissions. OnHide cleans the display.
 */
using System.Collections.Generic;
using JALMELIO.Observation;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ClanRankPermissionDialogController : KrakenDialogController {

	public RankDisplay rankDisplay;

	public override void Setup(params object[] args) {
        rankDisplay.gameObject.SetActive(true);
	}
	
	public override void OnShow() {
		base.OnShow();
        SetupPermissions();
	}

    private void SetupPermissions() {

		List<Role> sortedRoles = Singleton<TechTreeStore>.Instance.GetSortedRoles();

		for (int i = 0; i < sortedRoles.Count; i++)
		{
			Role r1 = sortedRoles[i];
			int role = (int)r1;
			RoleDatum item = new RoleDatum(role);
			rankDisplay.AddData(item);

			List<Permission> permissions = Singleton<TechTreeStore>.Instance.PermissionsForRole(r1);
			// Sorting by the permissions' integer values puts them in ascending numeric order
			// under their rank.
			permissions.Sort(delegate(Permission p1, Permission p2)
			{
				return ((int)p1).CompareTo((int)p2);
			});
			for (int j = 0; j < permissions.Count; j++)
			{
				Permission p1 = permissions[j];
				int permission = (int)p1;
				PermissionDatum item2 = new PermissionDatum(role, permission);
				rankDisplay.AddData(item2);
			}
		}

        // The display is notified once, after every rank and permission row has been added.
        rankDisplay.OnDataSetChanged();

    }


    public override void OnHide() {

        rankDisplay.Clean();
		base.OnHide();
	}

}
