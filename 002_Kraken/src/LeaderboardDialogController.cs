/*
 * Shows three leaderboards (user power, group power and user troop kills), each in its own tab
 * whose table view uses this controller as data source. Each push resets the per-tab loaded flags
 * and starts an async fetch of the trophy asset. Showing the dialog or clicking a tab requests
 * data for the selected tab, but only if that tab was not yet requested since the push. The
 * success handler fills that tab's list and own-entry field, reloads the table and scrolls near
 * the player's own row. Row counts and cells read the same lists, adding the player's own entry as
 * an extra last row when it ranks below the listed leaders.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using JALMELIO;
using JALMELIO.Utility;

public class LeaderboardDialogController : KrakenDialogController, Tacticsoft.ITableViewDataSource
{
	public BaseLeaderboardItemController leaderboardItemPrefab;
	
	public Button backButton;
	
	public TableViewTabController userPowerTab;
	
	public TableViewTabController groupPowerTab;
	
	public TableViewTabController userTroopKillTab;
	
	
	/// <summary>
	/// Set as soon as a request for this tab's leaderboard is sent, not when it returns, so a
	/// pending request is not sent again; cleared on every push.
	/// </summary>
	private bool groupPowerLeaderboardLoaded;
	
	private bool userPowerLeaderboardLoaded;
	
	private bool userTroopKillLeaderboardLoaded;
	
	
	private readonly List<LeaderboardUser> powerLeaderboardUsers = new List<LeaderboardUser>();
	
	private readonly List<LeaderboardUser> troopKillLeaderboardUsers = new List<LeaderboardUser>();
	
	private readonly List<LeaderboardGroup> powerLeaderboardGroups = new List<LeaderboardGroup>();
	
	
	/// <summary>
	/// The player's own entry from the packet; shown as an extra final row only when its rank is
	/// beyond the last leader's rank.
	/// </summary>
	private LeaderboardUser ownPowerLeaderboardUser;
	
	private LeaderboardUser ownTroopKillLeaderboardUser;
	
	private LeaderboardGroup ownPowerLeaderboardGroup;
	
	
	/// <summary>
	/// Trophy sprites indexed by rank minus one; null until the async load completes and again
	/// after pop, and while null no trophies are set (and, for groups, no avatars).
	/// </summary>
	private LeaderboardAssetContainer leaderboardAsset;
	
	
	#region Lifecycle
	
	protected override void Awake()
	{
		base.Awake();
		
		// All three table views share this data source, so each data source method tells them
		// apart by comparing against each tab's table view.
		userPowerTab.tableView.dataSource = this;
		groupPowerTab.tableView.dataSource = this;
		userTroopKillTab.tableView.dataSource = this;
	}
	
	public override void Setup(params object[] args)
	{
		// Expects exactly one argument, read as the back button's visibility; with any other count
		// nothing is changed and the tabs keep their previous state.
		if (args.Length != 1)
		{
			Logging.LogError("{0}: 1 parameter expected [bool showBackButton], got {1}", Logging.GetLogPrefix(this), args.Length);
			return;
		}
		
		bool showBackButton = Convert.ToBoolean(args[0]);
		backButton.gameObject.SetActive(showBackButton);
		
		// Each setup opens on the user power tab.
		userPowerTab.isOn = true;
		groupPowerTab.isOn = false;
		userTroopKillTab.isOn = false;
	}
	
	public override void OnPush()
	{
		base.OnPush();
		
		// Clearing the flags makes every push fetch each leaderboard again when its tab is opened.
		userPowerLeaderboardLoaded = false;
		groupPowerLeaderboardLoaded = false;
		userTroopKillLeaderboardLoaded = false;
		
		// Tables are refreshed first with whatever lists remain, then again once the trophy asset
		// arrives so rows pick up trophy icons.
		groupPowerTab.RefreshTableView();
		userPowerTab.RefreshTableView();
		userTroopKillTab.RefreshTableView();
		
		AssetStore.Instance.GetAssetAsync<LeaderboardAssetContainer>(this, AssetStore.GetAssetName(AssetChannel.UI, "LeaderboardAsset"), (obj) => {
			leaderboardAsset = obj;
			
			userPowerTab.RefreshTableView();
			groupPowerTab.RefreshTableView();
			userTroopKillTab.RefreshTableView();
		});
	}
	
	public override void OnPop()
	{
		base.OnPop();
		
		leaderboardAsset = null;
	}
	
	public override void OnShow()
	{
		// Reuses the tab handler so showing the dialog loads the selected tab's data.
		OnTabClicked(true);
	}
	#endregion
	
	
	#region Remote Data
	
	private void OnSuccessUserPower(LeaderboardPacket leaderboardPacket)
	{
		// Clear then AddRange replaces the previous contents instead of appending to them.
		powerLeaderboardUsers.Clear();
		powerLeaderboardUsers.AddRange(leaderboardPacket.userPowerLeaderboardLeaders);
		ownPowerLeaderboardUser = leaderboardPacket.userPowerLeaderboardUserInfo;
		
		ReloadTab(userPowerTab, powerLeaderboardUsers, ownPowerLeaderboardUser);
		
		// Stops the indicator started in OnTabClicked.
		ActivityIndicatorController.StopActivityIndicator(gameObject);
	}
	
	private void OnSuccessUserTroopKill(LeaderboardPacket leaderboardPacket)
	{
		troopKillLeaderboardUsers.Clear();
		troopKillLeaderboardUsers.AddRange(leaderboardPacket.userTroopkillLeaderboardLeaders);
		ownTroopKillLeaderboardUser = leaderboardPacket.userTroopkillLeaderboardUserInfo;
		
		ReloadTab(userTroopKillTab, troopKillLeaderboardUsers, ownTroopKillLeaderboardUser);
		
		ActivityIndicatorController.StopActivityIndicator(gameObject);
	}
	
	private void OnSuccessGroupPower(LeaderboardPacket leaderboardPacket)
	{
		powerLeaderboardGroups.Clear();
		powerLeaderboardGroups.AddRange(leaderboardPacket.groupPowerLeaderboardLeaders);
		ownPowerLeaderboardGroup = leaderboardPacket.groupPowerLeaderboardUserInfo;
		
		ReloadTab(groupPowerTab, powerLeaderboardGroups, ownPowerLeaderboardGroup);
		
		ActivityIndicatorController.StopActivityIndicator(gameObject);
	}
	
	private void ReloadTab(TableViewTabController tab, List<LeaderboardUser> dataSource, LeaderboardUser ownUser)
	{
		tab.RefreshTableView();
		
		// Finds the player's row: either the extra own row after the leaders, or a leader row
		// whose id matches the current user.
		int? ownRow = null;
		// Same test as GetNumberOfRowsForTableView, so ownRow equals the index of the extra row
		// there. Ranks are nullable; if either is null the comparison is false and the search loop
		// runs instead.
		if (ownUser != null && (dataSource.Count == 0 || ownUser.rank > dataSource[dataSource.Count - 1].rank))
		{
			ownRow = dataSource.Count;
		}
		else
		{
			for (int i = 0; i < dataSource.Count; i++)
			{
				if (dataSource[i].userId == UserStore.Instance.gameUser.userId)
				{
					ownRow = i;
					break;
				}
			}
		}
		
		if (ownRow != null)
		{
			// Scrolls so three rows show above the player's row: own row 10 scrolls to row 7,
			// while own row 2 gives -1, clamped to 0.
			int row = Mathf.Max(0, ownRow.Value - 3);
			tab.tableView.scrollY = tab.tableView.GetScrollYForRow(row);
		}
		else
		{
			// Player not in this list: start at the top.
			tab.tableView.scrollY = 0;
		}
	}
	
	/// <summary>
	/// Group version of the user ReloadTab; the loop matches against the player's current group id.
	/// </summary>
	private void ReloadTab(TableViewTabController tab, List<LeaderboardGroup> dataSource, LeaderboardGroup ownGroup)
	{
		tab.RefreshTableView();
		
		int? ownRow = null;
		if (ownGroup != null && (dataSource.Count == 0 || ownGroup.rank > dataSource[dataSource.Count - 1].rank))
		{
			ownRow = dataSource.Count;
		}
		else
		{
			for (int i = 0; i < dataSource.Count; i++)
			{
				if (dataSource[i].groupId == GroupStore.Instance.groupId)
				{
					ownRow = i;
					break;
				}
			}
		}
		
		if (ownRow != null)
		{
			int row = Mathf.Max(0, ownRow.Value - 3);
			tab.tableView.scrollY = tab.tableView.GetScrollYForRow(row);
		}
		else
		{
			tab.tableView.scrollY = 0;
		}
	}
	#endregion
	
	
	#region ITableViewDataSource
	
	/// <summary>
	/// Each branch returns the leader count, plus one when the own entry exists and either there
	/// are no leaders or its rank is greater than the last leader's. For example, 50 leaders ending
	/// at rank 50 with own rank 120 give 51 rows, while own rank 30 gives 50. An unknown table view
	/// gets zero rows.
	/// </summary>
	public int GetNumberOfRowsForTableView(Tacticsoft.TableView tableView)
	{
		if (tableView == userPowerTab.tableView)
		{
			int count = powerLeaderboardUsers.Count;
			if (ownPowerLeaderboardUser != null)
			{
				if (count == 0 || ownPowerLeaderboardUser.rank > powerLeaderboardUsers[count - 1].rank)
				{
					count++;
				}
			}
			
			return count;
		}
		else if (tableView == groupPowerTab.tableView)
		{
			int count = powerLeaderboardGroups.Count;
			if (ownPowerLeaderboardGroup != null)
			{
				if (count == 0 || ownPowerLeaderboardGroup.rank > powerLeaderboardGroups[count - 1].rank)
				{
					count++;
				}
			}
			
			return count;
		}
		else if (tableView == userTroopKillTab.tableView)
		{
			int count = troopKillLeaderboardUsers.Count;
			if (ownTroopKillLeaderboardUser != null)
			{
				if (count == 0 || ownTroopKillLeaderboardUser.rank > troopKillLeaderboardUsers[count - 1].rank)
				{
					count++;
				}
			}
			
			return count;
		}
		
		return 0;
	}
	
	public float GetHeightForRowInTableView(Tacticsoft.TableView tableView, int row)
	{
		// Every row uses the prefab's height.
		return (leaderboardItemPrefab.transform as RectTransform).rect.height;
	}
	
	public Tacticsoft.TableViewCell GetCellForRowInTableView(Tacticsoft.TableView tableView, int row)
	{
		// Reuses a pooled cell with the prefab's identifier, instantiating a new one only when
		// none is free.
		BaseLeaderboardItemController cell = tableView.GetReusableCell(leaderboardItemPrefab.reuseIdentifier) as BaseLeaderboardItemController;
		if (cell == null)
		{
			cell = Instantiate(leaderboardItemPrefab);
		}
		
		if (tableView == userPowerTab.tableView)
		{
			// A row past the leader list maps to the own entry, matching the extra row counted in
			// GetNumberOfRowsForTableView.
			LeaderboardUser leaderboardItem = row < powerLeaderboardUsers.Count ? powerLeaderboardUsers[row] : ownPowerLeaderboardUser;
			cell.UpdateWithInfo(GetLeaderboardViewItem(leaderboardItem, "Might"));
		}
		else if (tableView == groupPowerTab.tableView)
		{
			LeaderboardGroup leaderboardItem = row < powerLeaderboardGroups.Count ? powerLeaderboardGroups[row] : ownPowerLeaderboardGroup;
			cell.UpdateWithInfo(GetLeaderboardViewItem(leaderboardItem));
		}
		else if (tableView == userTroopKillTab.tableView)
		{
			LeaderboardUser leaderboardItem = row < troopKillLeaderboardUsers.Count ? troopKillLeaderboardUsers[row] : ownTroopKillLeaderboardUser;
			cell.UpdateWithInfo(GetLeaderboardViewItem(leaderboardItem, "Troop Kills"));
		}
		
		return cell;
	}
	#endregion
	
	
	#region Helpers
	
	/// <summary>
	/// Builds the display data for one user entry. The subtitle names the metric: "Might" and score
	/// 1234567 give "Might: 1,234,567" under a culture using commas, since "n0" adds group
	/// separators and no decimals.
	/// </summary>
	private BaseLeaderboardItemController.LeaderboardViewItem GetLeaderboardViewItem(LeaderboardUser leaderboardItem, string subtitle)
	{
		BaseLeaderboardItemController.LeaderboardViewItem viewItem = new BaseLeaderboardItemController.LeaderboardViewItem();
		// Marks the row as the player's own so the cell can single it out.
		viewItem.ownItem = leaderboardItem.userId == UserStore.Instance.gameUser.userId;
		viewItem.rank = leaderboardItem.rank;
		viewItem.title = BaseLeaderboardItemController.FormatUserName(leaderboardItem.username, leaderboardItem.groupId, leaderboardItem.groupTag);
		viewItem.subtitle = string.Format("{0}: {1:n0}", subtitle, leaderboardItem.score);
		
		// The avatar id is used only when avatarType is 1; otherwise id 0 is requested, with
		// "Default_Avatar" passed as the fallback asset name.
		int avatarId = leaderboardItem.avatarType == 1 ? leaderboardItem.avatarId : 0;
		// The sprite is assigned when the async load calls back, which may be after this method
		// has returned.
		AssetStore.Instance.GetItemAssetAsync(this, avatarId, (sprite) => { 
			viewItem.leftIcon = sprite;
		}, "Default_Avatar");
		
		if (leaderboardAsset != null)
		{
			// Rank n gets trophies[n - 1], so only ranks up to the trophy count get an icon; a
			// null rank gets none.
			if (leaderboardItem.rank != null && leaderboardItem.rank.Value <= leaderboardAsset.trophies.Length)
			{
				viewItem.rightIcon = leaderboardAsset.trophies[leaderboardItem.rank.Value - 1];
			}
		}
		
		viewItem.detailType = BaseLeaderboardItemController.DetailType.USER;
		viewItem.detailId = leaderboardItem.userId;
		
		return viewItem;
	}
	
	private BaseLeaderboardItemController.LeaderboardViewItem GetLeaderboardViewItem(LeaderboardGroup leaderboardItem)
	{
		BaseLeaderboardItemController.LeaderboardViewItem viewItem = new BaseLeaderboardItemController.LeaderboardViewItem();
		// The own group is found by comparing with the player's current group id.
		viewItem.ownItem = leaderboardItem.groupId == GroupStore.Instance.groupId;
		viewItem.rank = leaderboardItem.rank;
		viewItem.title = BaseLeaderboardItemController.FormatUserName(leaderboardItem.groupName, leaderboardItem.groupId, leaderboardItem.groupTag);
		viewItem.subtitle = string.Format("Might: {0:n0}", leaderboardItem.score);
		
		// Unlike user avatars, group avatars are requested only after the trophy asset has loaded.
		if (leaderboardAsset != null)
		{
			if (leaderboardItem.groupAvatarId != null)
			{
				AssetStore.Instance.GetGroupSpriteAsync(this, leaderboardItem.groupAvatarId.Value, (sprite) => { 
					viewItem.leftIcon = sprite;
				});
			}
			else
			{
				AssetStore.Instance.GetDefaultGroupSprite(this, (sprite) => { 
					viewItem.leftIcon = sprite;
				});
			}
			
			if (leaderboardItem.rank != null && leaderboardItem.rank.Value <= leaderboardAsset.trophies.Length)
			{
				viewItem.rightIcon = leaderboardAsset.trophies[leaderboardItem.rank.Value - 1];
			}
		}
		
		// Entries without a group id get detail type NONE and detail id 0.
		viewItem.detailType = leaderboardItem.groupId != null ? BaseLeaderboardItemController.DetailType.GROUP : BaseLeaderboardItemController.DetailType.NONE;
		viewItem.detailId = leaderboardItem.groupId != null ? leaderboardItem.groupId.Value : 0;
		
		return viewItem;
	}
	#endregion
	
	
	#region Events
	
	/// <summary>
	/// Called with true on show and on tab changes; false does nothing.
	/// </summary>
	public void OnTabClicked(bool active)
	{
		if (active)
		{
			// Refreshes all three tabs before deciding which one to load.
			groupPowerTab.RefreshTab();
			userPowerTab.RefreshTab();
			userTroopKillTab.RefreshTab();
			
			// At most one request per call: only the first tab that is on and not yet requested is
			// fetched.
			if (userPowerTab.isOn && !userPowerLeaderboardLoaded)
			{
				ActivityIndicatorController.StartActivityIndicator(gameObject, false);
				LeaderboardManager.GetUserPowerLeaderboard(OnSuccessUserPower, KrakenUtility.GetDefaultFailureCallback(gameObject));
				// The flag is set right after sending, so clicks while the request is pending do
				// not send it again.
				userPowerLeaderboardLoaded = true;
			}
			else if (groupPowerTab.isOn && !groupPowerLeaderboardLoaded)
			{
				ActivityIndicatorController.StartActivityIndicator(gameObject, false);
				LeaderboardManager.GetGroupPowerLeaderboard(OnSuccessGroupPower, KrakenUtility.GetDefaultFailureCallback(gameObject));
				groupPowerLeaderboardLoaded = true;
			}
			else if (userTroopKillTab.isOn && !userTroopKillLeaderboardLoaded)
			{
				ActivityIndicatorController.StartActivityIndicator(gameObject, false);
				LeaderboardManager.GetUserTroopkillLeaderboard(OnSuccessUserTroopKill, KrakenUtility.GetDefaultFailureCallback(gameObject));
				userTroopKillLeaderboardLoaded = true;
			}
		}
	}
	#endregion
}
