/*
 * Each time the dialog is enabled, it builds a new clan chest table source from the table view and
 * cell prefabs, and starts it observing the reward store. On disable, it stops that observation.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Tacticsoft;

public class ClanChestDialogController : MonoBehaviour {
	[Header("Clan Chest List")]
    public TableView tableView;
	public Transform viewMount;
	public GameObject scrollRectParent;
	public ClanChestStatsViewController statsControllerPrefab;
	public ClanChestHeaderController monsterSlayerHeaderPrefab;
	public ClanChestViewController chestControllerPrefab;

	private ClanChestTableViewSource tableViewSource;

	private void OnEnable() {
		// Catches an issue on timed parents where this object is destroyed before Unity calls OnEnable()
		if (this != null) {
			// A new source is built on every enable. Its constructor makes itself the table's
			// dataSource, so the latest source replaces any earlier one.
			tableViewSource = new ClanChestTableViewSource(this, tableView, viewMount, statsControllerPrefab, monsterSlayerHeaderPrefab, chestControllerPrefab);
			tableViewSource.StartObservation();
		}
	}

	private void OnDisable() {
		// The implicit bool check on `this` is false for a destroyed component, so StopObservation
		// is skipped then.
		if (this && tableViewSource != null) {
			tableViewSource.StopObservation();
		}
	}
}
