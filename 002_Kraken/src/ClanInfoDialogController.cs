/*
 * Shows one other clan. Setup takes the Group and fills its header fields, OnShow hooks up the
 * table and fetches the members, and the response replaces the member list, sorted, unless the
 * dialog has moved to another group by then. Joining goes through
 * ClanJoinDialogController.RequestJoin and hides the button at once.
 */
using System.Collections.Generic;
using Tacticsoft;
using TMPro;
using UnityEngine;

/// <summary>
/// Another clan's page: name, tag, description, member count and its members by rank, fetched
/// from the server. A member opens their profile; the join button asks to join.
/// Args: the Group to show.
/// </summary>
public class ClanInfoDialogController : KrakenDialogController, ITableViewDataSource, IClanMemberViewDelegate
{
    public TMP_Text nameText;
    public TMP_Text descriptionText;
    public TMP_Text memberCountText;
    public GameObject joinButton;
    public TableView tableView;
    public ClanMemberViewController memberPrefab;
    public float rowHeight = 120f;

    /// <summary>
    /// Taken from the first Setup argument; anything that is not a Group leaves it null, and then
    /// the header and members stay unfilled.
    /// </summary>
    private Group group;
    private readonly List<GroupMember> members = new List<GroupMember>();
    private RoleStringContainer roleStrings;

    public override void Setup(params object[] args)
    {
        group = args.Length > 0 ? args[0] as Group : null;
        // Cleared so a reused dialog does not show the previous clan's members while the new ones
        // load.
        members.Clear();
        ShowGroup();
    }

    public override void OnShow()
    {
        base.OnShow();
        // Fetched on each show and released in OnHide.
        roleStrings = AssetStore.Instance.GetRolePermissionStrings(this);
        if (tableView != null)
        {
            tableView.dataSource = this;
            // Shows the cleared list until the fetch returns.
            tableView.ReloadData();
        }
        LoadMembers();
    }

    public override void OnHide()
    {
        AssetStore.Instance.ClearQueriedAssets(this);
        base.OnHide();
    }

    private void ShowGroup()
    {
        if (group == null)
        {
            return;
        }
        if (nameText != null)
        {
            // An empty tag shows the name alone, otherwise "[tag] name".
            nameText.text = string.IsNullOrEmpty(group.tag) ? group.name : string.Format("[{0}] {1}", group.tag, group.name);
        }
        if (descriptionText != null)
        {
            descriptionText.text = group.description;
        }
        if (memberCountText != null)
        {
            memberCountText.text = group.memberLimit.HasValue ? string.Format("{0}/{1}", group.memberCount, group.memberLimit.Value) : group.memberCount.ToString();
        }
        if (joinButton != null)
        {
            GroupStore store = Singleton<GroupStore>.Instance;
            // Shown only while the player is in no clan, has not already asked to join this one,
            // and the clan allows joining.
            joinButton.SetActive(!store.isInGroup && store.requestedGroupId != group.id && group.allowJoin);
        }
    }

    private void LoadMembers()
    {
        if (group == null)
        {
            return;
        }
        GameObject requester = gameObject;
        int groupId = group.id;
        ActivityIndicatorController.StartActivityIndicator(requester);
        GroupManager.GetMembers(groupId, delegate(GroupMembersPacket data)
        {
            ActivityIndicatorController.StopActivityIndicator(requester);
            // A response for a clan no longer shown is dropped, so a slow fetch cannot fill the
            // list of the next one.
            if (group == null || group.id != groupId)
            {
                return;
            }
            members.Clear();
            if (data != null && data.groupMembers != null)
            {
                members.AddRange(data.groupMembers);
            }
            // Highest rank first, then by power.
            members.Sort((a, b) => a.role != b.role ? a.role.CompareTo(b.role) : (b.power ?? 0).CompareTo(a.power ?? 0));
            if (tableView != null)
            {
                tableView.ReloadData();
            }
        }, KrakenUtility.GetDefaultFailureCallback(requester));
    }

    public void OnJoinButtonClicked()
    {
        ClanJoinDialogController.RequestJoin(gameObject, group);
        if (joinButton != null)
        {
            // Hidden before the server answers, so the player cannot send a second request from
            // this dialog.
            joinButton.SetActive(false);
        }
    }

    #region IClanMemberViewDelegate

    public void ViewGroupMember(GroupMember groupMember)
    {
        if (groupMember != null)
        {
            ProfileService.ProfileLink(groupMember.userId);
        }
    }

    #endregion

    #region ITableViewDataSource

    public int GetNumberOfRowsForTableView(TableView tableView)
    {
        return members.Count;
    }

    public float GetHeightForRowInTableView(TableView tableView, int row)
    {
        return rowHeight;
    }

    public TableViewCell GetCellForRowInTableView(TableView tableView, int row)
    {
        ClanMemberViewController cell = tableView.GetReusableCell(memberPrefab.reuseIdentifier) as ClanMemberViewController;
        if (cell == null)
        {
            cell = Instantiate(memberPrefab);
            cell.name = memberPrefab.name;
        }
        GroupMember member = members[row];
        // The role's display info is looked up by its integer value; without role strings the cell
        // gets null.
        cell.Setup(this, member, roleStrings != null ? roleStrings.getRoleInfo((int)member.role) : null);
        return cell;
    }

    #endregion
}
