/*
 * Supplies rows to the clan chest TableView. Row 0 is the stats cell, then the regular clan
 * chests, then a header row and the monster chests if any exist. StartObservation subscribes to
 * the reward store's stats and chests, fills the cached state without reloading, then reloads
 * once. Each later store change refreshes that state and reloads the table. StopObservation
 * removes the same two handlers. CollectChest records the collected chest's id, so the next
 * rebuilt cell for that monster chest is marked opened.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Tacticsoft;
using UnityEngine.UI;
using JALMELIO;

class ClanChestTableViewSource : ITableViewDataSource, IClanChestViewDelegate
{
	private ClanChestDialogController controller;
	private TableView tableView;
	private Transform mount;

	public ClanChestStatsViewController statsControllerPrefab;
	public ClanChestHeaderController monsterSlayerHeaderPrefab;
	public ClanChestViewController chestPrefab;
	private float statsPrefabPreferredHeight;
	private float headerPrefabPreferredHeight;
	private float chestPrefabPreferredHeight;

	private ClanChestRewardStats rewardStats;
	private List<UserClanChest> sortedClanChests = new List<UserClanChest>();
	private List<UserClanChest> sortedMonsterChests = new List<UserClanChest>();
	private int headerRow = -1;
	private int? openedClanChestInstanceId;
	private int? backupOpenedClanChestInstanceId;

	public ClanChestTableViewSource(ClanChestDialogController controller, TableView tableView, Transform mount, ClanChestStatsViewController statsControllerPrefab, ClanChestHeaderController monsterSlayerHeaderPrefab, ClanChestViewController chestPrefab)
	{
		this.controller = controller;
		this.tableView = tableView;
		this.mount = mount;
		this.statsControllerPrefab = statsControllerPrefab;
		this.monsterSlayerHeaderPrefab = monsterSlayerHeaderPrefab;
		this.chestPrefab = chestPrefab;

		// Heights are read once from each prefab's LayoutElement, so every prefab must carry one.
		statsPrefabPreferredHeight = statsControllerPrefab.GetComponent<LayoutElement>().preferredHeight;
		headerPrefabPreferredHeight = monsterSlayerHeaderPrefab.GetComponent<LayoutElement>().preferredHeight;
		chestPrefabPreferredHeight = chestPrefab.GetComponent<LayoutElement>().preferredHeight;

		tableView.dataSource = this;
	}

	void IClanChestViewDelegate.CollectChest(UserClanChest userClanChest) {
		ClanRewardService.CollectClanChest(controller.gameObject, userClanChest);
		// The id is stored after the collect call, and it is used when the matching monster chest
		// cell is next built.
		this.openedClanChestInstanceId = userClanChest.instanceId;
	}

	/// <summary>
	/// For example, 2 clan chests and 3 monster chests give 1 + 2 + 1 + 3 = 7 rows. With no monster
	/// chests there is no header row.
	/// </summary>
	int ITableViewDataSource.GetNumberOfRowsForTableView(TableView tableView) {
		int rows = 1;
		rows += sortedClanChests.Count;
		if (sortedMonsterChests.Count > 0) {
			rows += 1;
		}
		rows += sortedMonsterChests.Count;
		return rows;
	}

	/// <summary>
	/// Any row that is neither row 0 nor the header is a chest row and uses the chest height.
	/// </summary>
	float ITableViewDataSource.GetHeightForRowInTableView(TableView tableView, int row) {
		if (row == 0) {
			return statsPrefabPreferredHeight;
		} else if (row == headerRow) {
			return headerPrefabPreferredHeight;
		} else {
			return chestPrefabPreferredHeight;
		}
	}

	TableViewCell ITableViewDataSource.GetCellForRowInTableView(TableView tableView, int row) {
		TableViewCell cell = null;

		if (row == 0) {
			ClanChestStatsViewController viewController;
			cell = tableView.GetOrCreateCell(statsControllerPrefab, mount, statsControllerPrefab.reuseIdentifier, out viewController);
			if (rewardStats == null) {
				Debug.LogError("ClanChestDialogController.Setup: rewardStats is null");
			}
			viewController.Setup(rewardStats);
		} else if (row == headerRow) {
			ClanChestHeaderController viewController;
			cell = tableView.GetOrCreateCell(monsterSlayerHeaderPrefab, mount, monsterSlayerHeaderPrefab.reuseIdentifier, out viewController);
			// isMonsterChest is always true here; this source only builds the monster section
			// header.
			viewController.Setup(
				true,
				sortedMonsterChests.Count,
				sortedClanChests.Count
			);
		} else {
			ClanChestViewController viewController;
			cell = tableView.GetOrCreateCell(chestPrefab, mount, chestPrefab.reuseIdentifier, out viewController);
			// With 2 clan chests, headerRow is 3: rows 1 and 2 map to clan indices 0 and 1. Rows 4
			// to 6 map to monster indices 4-1-2-1=0 up to 2.
			if (row < headerRow) {
				var index = row - 1;
				viewController.Setup(this, sortedClanChests[index], false, false, null, ClanChestViewController.StyleEnum.DEFAULT);
			} else {
				var index = row - 1 - sortedClanChests.Count - 1;
				int instanceId = sortedMonsterChests[index].instanceId;
				// Only monster chests get the opened flag and the scroll rect parent; regular
				// chests always get false and null.
				viewController.Setup(this, sortedMonsterChests[index], true, instanceId == openedClanChestInstanceId, controller.scrollRectParent, ClanChestViewController.StyleEnum.DEFAULT);
			}
		}

		return cell;
	}

	public void StartObservation() {
		var store = Singleton<ClanRewardStore>.Instance;
		store.rewardStats.Observe(OnClanStatsUpdate);
		store.chests.Observe(OnClanChestsUpdate);

		// Both refreshes skip their own reload so the table is reloaded just once here.
		OnClanStatsUpdate(false);
		OnClanChestsUpdate(false);
		tableView.ReloadData();
	}

	public void StopObservation() {
		var store = Singleton<ClanRewardStore>.Instance;
		store.chests.RemoveObservation(OnClanChestsUpdate);
		store.rewardStats.RemoveObservation(OnClanStatsUpdate);
	}

	private void BackupOpenedClanChestId() {
		backupOpenedClanChestInstanceId = openedClanChestInstanceId;
		openedClanChestInstanceId = null;
	}

	private void RestoreOpenedClanChestId() {
		openedClanChestInstanceId = backupOpenedClanChestInstanceId;
	}

	private void OnClanStatsUpdate() {
		OnClanStatsUpdate(true);
	}

	private void OnClanStatsUpdate(bool reloadData) {
		rewardStats = Singleton<ClanRewardStore>.Instance.rewardStats.val;
		if (rewardStats == null) {
			Debug.LogError("ClanChestDialogController.OnClanStatsUpdate: rewardStats is null, reloadData: " + reloadData);
		}

		if (reloadData) {
			// Clearing the opened id around this reload means a stats-driven rebuild never shows a
			// chest as opened, and the id is then put back.
			BackupOpenedClanChestId();
			tableView.ReloadData();
			RestoreOpenedClanChestId();
		}
	}

	private void OnClanChestsUpdate() {
		OnClanChestsUpdate(true);
	}

	private void OnClanChestsUpdate(bool reloadData) {
		var values = Singleton<ClanRewardStore>.Instance.chests.Values;
		sortedClanChests.Clear();
		sortedMonsterChests.Clear();
		if (values != null) {
			foreach (UserClanChest userClanChest in values) {
				// Inactive chests are skipped. Chests whose ClanChest drops from world PvE go to
				// the monster list, and a missing ClanChest counts as a regular chest.
				var active = userClanChest.active;
				if (!active) {
					continue;
				}

				var isClanLootChest = false;
				var clanChest = userClanChest.ClanChest;
				if (clanChest != null) {
					isClanLootChest = clanChest.DropsFromWorldPve;
				}

				if (isClanLootChest) {
					sortedMonsterChests.Add(userClanChest);
				} else {
					sortedClanChests.Add(userClanChest);
				}
			}
			// Each list is sorted on its own with the same comparer, so monster chests never mix
			// into the regular order.
			sortedClanChests.Sort(new UserClanChestComparer());
			sortedMonsterChests.Sort(new UserClanChestComparer());
		}

		// This runs even when values is null; the lists are then empty and headerRow becomes 1,
		// which equals the row count, so no row ever matches it.
		headerRow = CalculateHeaderRow();

		if (reloadData) {
			tableView.ReloadData();
			// The reload after a chest change still sees the opened id, then it is cleared, so the
			// flag lasts for one rebuild.
			openedClanChestInstanceId = null;
		}
	}

	private int CalculateHeaderRow() {
		// The header follows the stats row and all regular chests. With no monster chests, this
		// index is one past the last row.
		int row = 1 + sortedClanChests.Count;
		return row;
	}
}
