/*
 * Reacts to newly arrived notices: when any of them is a clan alert ending in the join-request
 * text, it refetches the current clan's join requests and passes them to GroupStore.
 */
using JALMELIO.Extension;
using System;
using System.Collections.Generic;

public class JoinRequestObserver : AbstractNoticeObserver
{
    protected override void OnNoticeUpdate(List<Notice> notices)
    {
        bool requestsUpdated = false;
        foreach (Notice notice in notices)
        {
            if (IsJoinRequestNotice(notice))
            {
                requestsUpdated = true;
                // One match is enough, so the requests are fetched at most once per batch.
                break;
            }
        }

        if (requestsUpdated)
        {
            GroupStore groupStore = Singleton<GroupStore>.Instance;
            // Skipped when the user has no clan info.
            if (groupStore.groupInfo.val != null)
            {
                // groupId is captured, so the response is stored for the clan that was asked about
                // even if the user's clan changes before it arrives.
                int groupId = groupStore.groupInfo.val.groupId;
                GroupManager.GetJoinRequests(groupId, delegate(UsersPacket data)
                {
                    groupStore.HandleJoinRequestsUpdate(groupId, data.users);
                },
                KrakenUtility.GetDefaultFailureCallback());
            }
        }
    }

    private bool IsJoinRequestNotice(Notice notice)
    {
        if (notice.type == NoticeType.GROUP_ALERT)
        {
            // A missing message becomes an empty string, which never matches; the suffix test
            // ignores case.
            string content = notice.data.GetValueOrDefault<string, object>("message", string.Empty) as string;
            return content.ToLowerInvariant().EndsWith("wants to join your clan!");
        }
        return false;
    }
}
