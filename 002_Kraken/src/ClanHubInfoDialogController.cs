/*
 * Builds the own-clan info tab from GroupStore. SetupWithUserGroup subscribes to the store's
 * members, group info and join requests, and fills the table from what is cached. It then fetches
 * the group, the members and, for officers, the join requests; their answers land in the store and
 * come back through OnMembersUpdate. The table rows are a sorted copy of the store's members,
 * behind an optional first row for join requests. Answering requests is a chain: each accept or
 * reject removes that player from the store and then asks about the next, until none are left.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Tacticsoft;
using TMPro;
using UnityEngine;

/// <summary>
/// Info tab of the clan hub for the player's own clan: name, description and the members by rank
/// (from the group store, refreshed from the server when the tab is set up), highest rank first.
/// Officers also get a join requests row, its badge counting the waiting players; going to the
/// requests answers them one by one (accept or reject).
/// </summary>
public class ClanHubInfoDialogController : MonoBehaviour, ITableViewDataSource, IClanMemberViewDelegate, IClanGoToJoinRequestsViewDelegate
{
    public TMP_Text nameText;
    public TMP_Text descriptionText;
    public TMP_Text memberCountText;
    public TableView tableView;
    public ClanGoToJoinRequestsViewController joinRequestsPrefab;
    public ClanMemberViewController memberPrefab;
    /// <summary>
    /// Row 0 uses joinRequestsRowHeight only while the requests row is shown; every other row uses
    /// memberRowHeight.
    /// </summary>
    public float joinRequestsRowHeight = 100f;
    public float memberRowHeight = 120f;

    /// <summary>
    /// Sorted copy of groupStore.members, rebuilt on each store change; the table reads its rows
    /// from here, not from the store.
    /// </summary>
    private readonly List<GroupMember> members = new List<GroupMember>();
    private RoleStringContainer roleStrings;
    /// <summary>
    /// Keeps the three store observations from being added twice when the tab is set up again.
    /// </summary>
    private bool observing;

    private GroupStore groupStore
    {
        get { return Singleton<GroupStore>.Instance; }
    }

    private bool ShowJoinRequestsRow
    {
        // Read on each call, so the row count and row offsets follow the store if the player's
        // admin status changes.
        get { return groupStore.isAdminInGroup; }
    }

    /// <summary>
    /// Shows the player's clan and fetches its details, members and join requests.
    /// </summary>
    public void SetupWithUserGroup()
    {
        if (tableView != null)
        {
            tableView.dataSource = this;
        }
        if (roleStrings == null)
        {
            // Fetched once per controller and released in OnDestroy through ClearQueriedAssets.
            roleStrings = AssetStore.Instance.GetRolePermissionStrings(this);
        }
        StartObserving();
        // Fills the table from the cached members at once, before the server answers.
        OnMembersUpdate();

        int? groupId = groupStore.groupId;
        if (!groupId.HasValue)
        {
            ShowGroupInfo(null);
            return;
        }
        // Until the group arrives, the name comes from the stored group info and the description
        // is blank.
        ShowGroupInfo(null);

        // Held in locals so the callbacks use the object and id of this call.
        GameObject requester = gameObject;
        int id = groupId.Value;
        GroupManager.GetGroup(id, delegate(Group group)
        {
            ShowGroupInfo(group);
        }, KrakenUtility.GetDefaultFailureCallback(requester));
        GroupManager.GetMembers(id, delegate(GroupMembersPacket data)
        {
            if (data != null)
            {
                // The store update reaches OnMembersUpdate through the observation, which sorts
                // again and reloads the table.
                groupStore.HandleMembersUpdate(data.groupMembers);
            }
        }, KrakenUtility.GetDefaultFailureCallback(requester));
        if (ShowJoinRequestsRow)
        {
            // With no follow-up, this only refreshes the stored requests, which updates the badge.
            RefreshJoinRequests(null);
        }
    }

    /// <summary>
    /// Changes made while another dialog covered this one (a rank set, a member dropped) show when it is back.
    /// </summary>
    private void OnEnable()
    {
        // Reloads only when this controller is the table's data source, which SetupWithUserGroup
        // sets.
        if (tableView != null && tableView.dataSource == (ITableViewDataSource)this)
        {
            tableView.ReloadData();
        }
    }

    private void OnDestroy()
    {
        StopObserving();
        if (AssetStore.Instance != null)
        {
            AssetStore.Instance.ClearQueriedAssets(this);
        }
    }

    private void StartObserving()
    {
        if (!observing)
        {
            groupStore.members.Observe(OnMembersUpdate);
            groupStore.groupInfo.Observe(OnMembersUpdate);
            // Join request changes reload the table too, so the badge count on row 0 follows them.
            groupStore.joinRequests.Observe(OnMembersUpdate);
            observing = true;
        }
    }

    private void StopObserving()
    {
        if (observing && groupStore != null)
        {
            groupStore.members.RemoveObservation(OnMembersUpdate);
            groupStore.groupInfo.RemoveObservation(OnMembersUpdate);
            groupStore.joinRequests.RemoveObservation(OnMembersUpdate);
        }
        // Cleared even when the store is gone, so a later StartObserving subscribes again.
        observing = false;
    }

    private void ShowGroupInfo(Group group)
    {
        GroupInfo info = groupStore.groupInfo.val;
        if (nameText != null)
        {
            // A fetched group wins; without one, the stored info gives the tag and name, so tag
            // "AB" and name "Foo" show as "[AB] Foo", and an empty tag shows the name alone.
            string tag = group != null ? group.tag : (info != null ? info.groupTag : null);
            string name = group != null ? group.name : (info != null ? info.groupName : string.Empty);
            nameText.text = string.IsNullOrEmpty(tag) ? name : string.Format("[{0}] {1}", tag, name);
        }
        if (descriptionText != null)
        {
            descriptionText.text = group != null ? group.description : string.Empty;
        }
        // Left as it was until a group is fetched.
        if (memberCountText != null && group != null)
        {
            memberCountText.text = group.memberLimit.HasValue ? string.Format("{0}/{1}", group.memberCount, group.memberLimit.Value) : group.memberCount.ToString();
        }
    }

    private void OnMembersUpdate()
    {
        members.Clear();
        foreach (GroupMember member in groupStore.members.Values)
        {
            members.Add(member);
        }
        // Smaller role value first; within a role the higher power comes first, with a missing
        // power counting as 0, so powers 50 and null order as 50, then null.
        members.Sort((a, b) => a.role != b.role ? a.role.CompareTo(b.role) : (b.power ?? 0).CompareTo(a.power ?? 0));
        // An inactive table is reloaded by OnEnable when it is shown again.
        if (tableView != null && tableView.gameObject.activeInHierarchy)
        {
            tableView.ReloadData();
        }
    }

    #region IClanGoToJoinRequestsViewDelegate

    /// <summary>
    /// Fetches the waiting players, then asks about each in turn.
    /// </summary>
    public void GoToJoinRequests()
    {
        RefreshJoinRequests(AnswerNextJoinRequest);
    }

    private void RefreshJoinRequests(System.Action then)
    {
        // Does nothing without a clan, so the follow-up never runs then.
        int? groupId = groupStore.groupId;
        if (!groupId.HasValue)
        {
            return;
        }
        int id = groupId.Value;
        GameObject requester = gameObject;
        ActivityIndicatorController.StartActivityIndicator(requester);
        GroupManager.GetJoinRequests(id, delegate(UsersPacket data)
        {
            ActivityIndicatorController.StopActivityIndicator(requester);
            // A null packet passes null users to the store.
            groupStore.HandleJoinRequestsUpdate(id, data != null ? data.users : null);
            if (then != null)
            {
                // Runs only after a successful fetch, once the store holds the fresh requests.
                then();
            }
        }, KrakenUtility.GetDefaultFailureCallback(requester));
    }

    private void AnswerNextJoinRequest()
    {
        int? groupId = groupStore.groupId;
        // Ends the chain once no requests are left.
        if (!groupId.HasValue || groupStore.joinRequests.Count == 0)
        {
            return;
        }
        User user = null;
        // Takes whichever request the store enumerates first.
        foreach (User waiting in groupStore.joinRequests.Values)
        {
            user = waiting;
            break;
        }
        int id = groupId.Value;
        GameObject requester = gameObject;
        KrakenScreenController.Instance.ShowConfirmationModal(
            "Join Request",
            string.Format("{0} wants to join your clan!", user.username),
            null,
            delegate
            {
                ActivityIndicatorController.StartActivityIndicator(requester, true);
                GroupManager.AcceptJoin(id, user.userId, delegate(GroupMember member)
                {
                    ActivityIndicatorController.StopActivityIndicator(requester);
                    // The accepted player is added to the store's members before the request is
                    // dropped, so the table shows them right away.
                    groupStore.HandleUpdateMember(member);
                    groupStore.joinRequests.Remove(user.userId);
                    // Only success callbacks continue the chain; the next request is asked about
                    // once this one is gone.
                    AnswerNextJoinRequest();
                }, KrakenUtility.GetDefaultFailureCallback(requester));
            },
            delegate
            {
                ActivityIndicatorController.StartActivityIndicator(requester, true);
                GroupManager.RejectJoin(id, user.userId, delegate(JObject data)
                {
                    ActivityIndicatorController.StopActivityIndicator(requester);
                    groupStore.joinRequests.Remove(user.userId);
                    AnswerNextJoinRequest();
                }, KrakenUtility.GetDefaultFailureCallback(requester));
            },
            "Accept",
            "Reject");
    }

    #endregion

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
        // For example, three members with the requests row shown give four rows.
        return members.Count + (ShowJoinRequestsRow ? 1 : 0);
    }

    public float GetHeightForRowInTableView(TableView tableView, int row)
    {
        return ShowJoinRequestsRow && row == 0 ? joinRequestsRowHeight : memberRowHeight;
    }

    public TableViewCell GetCellForRowInTableView(TableView tableView, int row)
    {
        if (ShowJoinRequestsRow)
        {
            if (row == 0)
            {
                ClanGoToJoinRequestsViewController requestsCell = tableView.GetReusableCell(joinRequestsPrefab.reuseIdentifier) as ClanGoToJoinRequestsViewController;
                if (requestsCell == null)
                {
                    requestsCell = Instantiate(joinRequestsPrefab);
                    requestsCell.name = joinRequestsPrefab.name;
                }
                requestsCell.Setup(this);
                if (requestsCell.badgeController != null)
                {
                    requestsCell.badgeController.BadgeCount = groupStore.joinRequests.Count;
                }
                return requestsCell;
            }
            // Shifts past the requests row, so with it shown, row 2 reads members[1].
            row--;
        }

        ClanMemberViewController cell = tableView.GetReusableCell(memberPrefab.reuseIdentifier) as ClanMemberViewController;
        if (cell == null)
        {
            cell = Instantiate(memberPrefab);
            cell.name = memberPrefab.name;
        }
        GroupMember member = members[row];
        // The role's display info is looked up by the role's integer value; without role strings
        // the cell gets null.
        cell.Setup(this, member, roleStrings != null ? roleStrings.getRoleInfo((int)member.role) : null);
        return cell;
    }

    #endregion
}
