using System.Collections.Generic;
using Tacticsoft;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Finding a clan: lists the recommended clans, or the clans found by name, each with a view and
/// a join (or apply) button. Joining asks the server to join; the clan the player is then in, or
/// has asked to join, comes back into the group store.
/// </summary>
public class ClanJoinDialogController : KrakenDialogController, ITableViewDataSource, IClanSummaryViewDelegate
{
    public TableView tableView;
    public ClanSummaryViewController summaryPrefab;
    public float rowHeight = 140f;
    public TMP_InputField searchInput;
    public GameObject emptyState;

    private readonly List<Group> groups = new List<Group>();

    public override void OnShow()
    {
        base.OnShow();
        if (tableView != null)
        {
            tableView.dataSource = this;
        }
        Singleton<GroupStore>.Instance.groupInfo.Observe(OnGroupInfoUpdate);
        LoadRecommendedGroups();
    }

    public override void OnHide()
    {
        if (Singleton<GroupStore>.Instance != null)
        {
            Singleton<GroupStore>.Instance.groupInfo.RemoveObservation(OnGroupInfoUpdate);
        }
        base.OnHide();
    }

    private void OnGroupInfoUpdate()
    {
        // The join state of every row depends on the player's own clan status.
        ReloadTable();
    }

    private void LoadRecommendedGroups()
    {
        GameObject requester = gameObject;
        ActivityIndicatorController.StartActivityIndicator(requester);
        GroupManager.GetRecommendedGroups(delegate(GroupsPacket data)
        {
            ActivityIndicatorController.StopActivityIndicator(requester);
            SetGroups(data != null ? data.groups : null);
        }, KrakenUtility.GetDefaultFailureCallback(requester));
    }

    /// <summary>
    /// Searches clans by the typed name; an empty name lists the recommended clans again.
    /// </summary>
    public void OnSearchButtonClicked()
    {
        string name = searchInput != null ? searchInput.text.Trim() : string.Empty;
        if (string.IsNullOrEmpty(name))
        {
            LoadRecommendedGroups();
            return;
        }
        GameObject requester = gameObject;
        ActivityIndicatorController.StartActivityIndicator(requester);
        GroupManager.SearchGroups(name, delegate(GroupsPacket data)
        {
            ActivityIndicatorController.StopActivityIndicator(requester);
            SetGroups(data != null ? data.groups : null);
        }, KrakenUtility.GetDefaultFailureCallback(requester));
    }

    private void SetGroups(List<Group> found)
    {
        groups.Clear();
        if (found != null)
        {
            groups.AddRange(found);
        }
        ReloadTable();
    }

    private void ReloadTable()
    {
        if (emptyState != null)
        {
            emptyState.SetActive(groups.Count == 0);
        }
        if (tableView != null)
        {
            tableView.ReloadData();
        }
    }

    #region IClanSummaryViewDelegate

    public void ViewGroup(Group group)
    {
        KrakenScreenController.Instance.ShowDialog<ClanInfoDialogController>(group);
    }

    public void RequestJoinGroup(Group group)
    {
        RequestJoin(gameObject, group);
    }

    /// <summary>
    /// Asks to join the clan; an open clan takes the player in at once, another records the
    /// request.
    /// </summary>
    public static void RequestJoin(GameObject requester, Group group)
    {
        if (group == null)
        {
            return;
        }
        ActivityIndicatorController.StartActivityIndicator(requester, true);
        GroupManager.RequestJoin(group.id, delegate(GroupInfoPacket data)
        {
            ActivityIndicatorController.StopActivityIndicator(requester);
            if (data != null && data.groupInfo != null)
            {
                Singleton<GroupStore>.Instance.HandleGroupUpdate(data.groupInfo);
            }
        }, KrakenUtility.GetDefaultFailureCallback(requester));
    }

    #endregion

    #region ITableViewDataSource

    public int GetNumberOfRowsForTableView(TableView tableView)
    {
        return groups.Count;
    }

    public float GetHeightForRowInTableView(TableView tableView, int row)
    {
        return rowHeight;
    }

    public TableViewCell GetCellForRowInTableView(TableView tableView, int row)
    {
        ClanSummaryViewController cell = tableView.GetReusableCell(summaryPrefab.reuseIdentifier) as ClanSummaryViewController;
        if (cell == null)
        {
            cell = Instantiate(summaryPrefab);
            cell.name = summaryPrefab.name;
        }
        cell.Setup(this, groups[row]);
        return cell;
    }

    #endregion
}
