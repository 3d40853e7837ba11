using JALMELIO.Observation;
using JALMELIO.Utility;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps notice, global, mail, group chat and realm segment subscriptions alive, and expires
/// segments the player has not needed for a while.
/// </summary>
public class SubscriptionController : SingletonBehaviour<SubscriptionController>
{
    // How often, in seconds, segment expiry is checked.
    private const int SEGMENT_EXPIRY_CHECK_PERIOD_SECONDS = 10;

    /// <summary>
    /// Segment ids last sent to the server as the subscribed set.
    /// </summary>
    private readonly HashSet<int> subscribedSegmentIds = new HashSet<int>();
    /// <summary>
    /// Segments whose expiry passed while irrelevant; they leave the subscribed set on the next
    /// send.
    /// </summary>
    private readonly HashSet<int> pendingExpiredSegmentIds = new HashSet<int>();
    private readonly Dictionary<int, DateTime> segmentsExpiry = new Dictionary<int, DateTime>();

    private int? subscribedGroupId;
    private IEnumerator expireSegmentsCoroutine = null;
    private IEnumerator retrySegmentsSubscriptionsCoroutine = null;
    private ExponentialBackoff subscriptionRetryBackoff = new ExponentialBackoff(1f, 2f, 8f);

    #region Updates

    private void Awake()
    {
        if (SingletonBehaviour<SubscriptionController>._instance != null && SingletonBehaviour<SubscriptionController>._instance != this)
        {
            // Destroy the object if it's already present
            Destroy(gameObject);
            return;
        }
        // Singleton boilerplate
        SingletonBehaviour<SubscriptionController>.Instance = this;
    }

    void Start()
    {
        Singleton<GroupStore>.Instance.groupInfo.Observe(OnGroupInfoUpdate);

        // The first start skips clearing because no state exists yet.
        StartSubscriptions(false);
        KrakenApplication.Instance.OnApplicationResumed += StartSubscriptions;
        // Pause only forgets local state; StartSubscriptions on resume then resends everything.
        KrakenApplication.Instance.OnApplicationPaused += ClearSubscriptionStates;
        Singleton<ConnectivityStore>.Instance.Internet.Observe(() =>
        {
            if (!Singleton<ConnectivityStore>.Instance.InternetConnected)
            {
                // Losing internet drops local state so a reconnect subscribes again from scratch.
                ClearSubscriptionStates();
            }
        });
        Singleton<ConnectivityStore>.Instance.Subscription.Observe(() =>
        {
            if (Singleton<ConnectivityStore>.Instance.SubscriptionConnected)
            {
                StartSubscriptions();
            }
        });
    }

    private void OnEnable()
    {
        if (expireSegmentsCoroutine != null)
        {
            StopCoroutine(expireSegmentsCoroutine);
        }

        expireSegmentsCoroutine = ExpireSegmentSubscriptions();
        StartCoroutine(expireSegmentsCoroutine);
    }

    void OnDisable()
    {
        // expireSegmentsCoroutine is always set by OnEnable before this runs.
        StopCoroutine(expireSegmentsCoroutine);
        expireSegmentsCoroutine = null;
    }

    #endregion Updates

    public void StartSubscriptions()
    {
        StartSubscriptions(true);
    }
    public void StartSubscriptions(bool clearSubscriptionStates)
    {
        if (clearSubscriptionStates)
        {
            ClearSubscriptionStates();
        }

        // Subscribes to the caches for notices and global messages and mails.
        SubscriptionManager.SubscribeNotices();
        SubscriptionManager.SubscribeGlobalMessage(Singleton<RealmStore>.Instance.currentWorldId);
        SubscriptionManager.SubscribeMails();

        GroupInfo groupInfo = Singleton<GroupStore>.Instance.groupInfo.val;
        if (groupInfo != null)
        {
            UpdateGroupSubscription(groupInfo);
        }

        SubscribeSegments(true);
    }

    public void StopSubscriptions()
    {
        SubscriptionManager.UnsubscribeNotices();
        SubscriptionManager.UnsubscribeGlobalMessage(Singleton<RealmStore>.Instance.currentWorldId);
        SubscriptionManager.UnsubscribeMails();

        ClearGroupSubscription();
        ClearSegmentSubscription();
    }

    public void ClearSubscriptionStates()
    {
        subscribedGroupId = null;
        subscribedSegmentIds.Clear();
        segmentsExpiry.Clear();
    }

    #region Groups

    private void UpdateGroupSubscription(GroupInfo groupInfo)
    {
        // Only a change of group id causes an unsubscribe and resubscribe; the same id does
        // nothing.
        int? groupId = groupInfo == null ? null : groupInfo.ActiveGroupId;
        if (groupId != subscribedGroupId)
        {
            // Un-subscribe if already subscribed
            if (subscribedGroupId.HasValue)
            {
                SubscriptionManager.UnsubscribeGroupChat(subscribedGroupId.Value);
            }

            // Subscribe if user is in a group or guild
            if (groupId.HasValue)
            {
                // Request one-time poll only upon subscription.
                PollManager.PollChat(Singleton<ChatStore>.Instance.globalMessagesLastId, Singleton<ChatStore>.Instance.groupChatLastId, Singleton<ChatStore>.Instance.groupCommentLastModifyTime, null, KrakenUtility.GetDefaultFailureCallback(null));
                SubscriptionManager.SubscribeGroupChat(groupId.Value);
            }

            // Update registered group id
            subscribedGroupId = groupId;
        }
    }

    private void ClearGroupSubscription()
    {
        // This also stops listening to group changes; only Start adds the observer again.
        Singleton<GroupStore>.Instance.groupInfo.RemoveObservation(OnGroupInfoUpdate);

        if (subscribedGroupId.HasValue)
        {
            SubscriptionManager.UnsubscribeGroupChat(subscribedGroupId.Value);
            subscribedGroupId = null;
        }
    }

    private void OnGroupInfoUpdate()
    {
        UpdateGroupSubscription(Singleton<GroupStore>.Instance.groupInfo.val);
    }

    #endregion Groups

    #region Segments

    /// <summary>
    /// Subscribes to the segments that are subject to polling. Meant to be used when the user is not
    /// interested in the exact segments to be polled, and wants the server to determine the segments.
    /// The server will determine which segments to subscribe to based on which segments are relevant
    /// for the given zoom level and position of the user's realm camera.
    /// </summary>
    /// <param name="alwaysIncludeUserCity">
    /// Determines if the segments that are relevant to the user's city should always be subscribed to,
    /// even if the said segments are irrelevant according to the position and zoom level of the user's
    /// realm camera.
    /// </param>
    /// <returns>True if there is at least one segment to be subscribed to, false otherwise.</returns>
    public bool SubscribeSegments(bool alwaysIncludeUserCity)
    {
        HashSet<int> segmentIds = WorldService.GetRelevantSegmentIds(alwaysIncludeUserCity);
        int worldId = Singleton<RealmStore>.Instance.currentWorldId;
        return InternalSubscribeSegments(worldId, segmentIds);
    }

    /// <summary>
    /// Subscribes to the segments that are subject to polling. Meant to be used when the user is
    /// interested in the exact segments to be polled, and the exact range of segments to be subscribed
    /// to needs to be specified in the argument.
    /// </summary>
    /// <param name="range">Indices of the lower-left and top-right segments to be subscribed to.</param>
    /// <returns>True if there is at least one segment to be subscribed to, false otherwise.</returns>
    public bool SubscribeSegments(RealmRange range)
    {
        if (!range.IsValid)
        {
            return false;
        }

        World currentWorld = Singleton<RealmStore>.Instance.CurrentWorld;
        var segmentIds = currentWorld.GetSegmentIds(range.Left, range.Bottom, range.Right, range.Top);
        return InternalSubscribeSegments(currentWorld.worldId, segmentIds);
    }

    /// <summary>
    /// Sends the subscribe segments request to the realm server.
    /// <para>
    /// Before sending the request, a check on the segments is performed. Only segments that are not already
    /// subscribed are sent. Furthermore, segments that are subscribed but not requested are removed from the
    /// pending segments for expiration (as their expiry has been refreshed already on this pass).
    /// </para>
    /// <returns>
    /// True if there is at least one segment to be sent that meets the above criteria, false otherwise.
    /// This means that a return value of false indicates that the segments subscribed by the player are the same
    /// set as the previous set.
    /// </returns>
    /// </summary>
    private bool InternalSubscribeSegments(int worldId, HashSet<int> segmentIds)
    {
        bool canSubscribeSegments = false;

        RealmCameraController camController = SingletonBehaviour<NavigationController>.Instance.realmCameraController;
        // The camera counts as following when it is tracking or stopping within two tiles.
        bool isCamFollowing = camController != null && (camController.IsFollowing ||
                                                        camController.IsStoppingWithin(RealmLayoutTileController.TILE_SIZE * 2));
        // While panning freely in realm view, no subscription is sent, so segments do not change
        // mid-pan.
        if (!SingletonBehaviour<NavigationController>.Instance.inRealmView || isCamFollowing)
        {
            // Update the expiry time for the set of segments even when they are already subscribed
            // since we just fetched the data, simply request the segment again and don't bother
            // coming up with logic to see if any data is stale.
            foreach (int segmentId in segmentIds)
            {
                UpdateSegmentExpiry(segmentId);
            }

            // Remove requested segments from list of segments to expire (we just refreshed their expiry).
            pendingExpiredSegmentIds.ExceptWith(segmentIds);

            // Only update subscription if segments have changed
            segmentIds.ExceptWith(subscribedSegmentIds);
            // Nothing is sent when a subscription is active, no new segments are asked for and
            // none are waiting to expire.
            if (KrakenApplication.Instance.remoteClient.IsSubscribing && segmentIds.Count <= 0 && pendingExpiredSegmentIds.Count <= 0)
            {
                return false;
            }
            else
            {
                // Add subscriptions first to avoid losing data
                subscribedSegmentIds.ExceptWith(pendingExpiredSegmentIds);
                pendingExpiredSegmentIds.Clear();

                // Subscribe by sending segments that should be subscribed
                subscribedSegmentIds.UnionWith(segmentIds);
                // The whole set is sent, not a difference, so the server's set matches
                // subscribedSegmentIds.
                SubscriptionManager.SetSubscribedSegements(worldId, subscribedSegmentIds,
                    new RemoteSuccessCallback<SubscriptionResponse>(OnSetSubscribedSegmentsSuccess),
                    new RemoteFailureCallback<JObject>(OnSetSubscribedSegmentsFailure));
                canSubscribeSegments = true;
            }
        }

        return canSubscribeSegments;
    }

    private void OnSetSubscribedSegmentsFailure(JObject data, string message)
    {
        if (retrySegmentsSubscriptionsCoroutine != null)
        {
            // Only one retry waits at a time; a new failure restarts its wait.
            StopCoroutine(retrySegmentsSubscriptionsCoroutine);
        }

        Logging.LogError("Failed to subscribe to segments: {0}", message);
        retrySegmentsSubscriptionsCoroutine = RetrySetSubscribedSegments();
        StartCoroutine(retrySegmentsSubscriptionsCoroutine);
    }

    private void OnSetSubscribedSegmentsSuccess(SubscriptionResponse response)
    {
        if (!response.success)
        {
            // A reply that arrives but is marked unsuccessful is retried the same way as a failed
            // request.
            OnSetSubscribedSegmentsFailure(null, "Internal Server Error");
        }
        else
        {
            subscriptionRetryBackoff.Reset();
        }
    }

    private IEnumerator RetrySetSubscribedSegments()
    {
        // The wait grows on each failure and is reset only by a success.
        yield return new WaitForSeconds(subscriptionRetryBackoff.Current);
        subscriptionRetryBackoff.MoveNext();

        // Retries send the current set, including changes made since the failure.
        SubscriptionManager.SetSubscribedSegements(Singleton<RealmStore>.Instance.CurrentWorld.worldId, subscribedSegmentIds,
            new RemoteSuccessCallback<SubscriptionResponse>(OnSetSubscribedSegmentsSuccess),
            new RemoteFailureCallback<JObject>(OnSetSubscribedSegmentsFailure));
    }

    private void ClearSegmentSubscription()
    {
        World currentWorld = Singleton<RealmStore>.Instance.CurrentWorld;
        segmentsExpiry.Clear();
        subscribedSegmentIds.Clear();
        SubscriptionManager.SetSubscribedSegements(currentWorld.worldId, subscribedSegmentIds, null);
    }

    private void UpdateSegmentExpiry(int segmentId)
    {
        // Expiry is stamped in UTC, so local clock changes do not shift it.
        segmentsExpiry[segmentId] = DateTime.UtcNow + TimeSpan.FromSeconds(Singleton<ConfigStore>.Instance.worldSegmentSubscriptionExpiryPeriod);
    }

    private IEnumerator ExpireSegmentSubscriptions()
    {
        var segmentIdsToRemove = new HashSet<int>();
        var segmentIdsToUpdate = new HashSet<int>();

        while (true)
        {
            // Same value as SEGMENT_EXPIRY_CHECK_PERIOD_SECONDS.
            yield return new WaitForSeconds(10);

            // Check expiry only every X seconds
            segmentIdsToUpdate.Clear();
            segmentIdsToRemove.Clear();

            // Determine which segments to update/expire
            var relevantSegmentIds = WorldService.GetRelevantSegmentIds(true);

            var now = DateTime.UtcNow;
            foreach (var segmentExpiryPair in segmentsExpiry)
            {
                int segmentId = segmentExpiryPair.Key;
                if (now >= segmentExpiryPair.Value)
                {
                    // Expired but still relevant segments are renewed rather than dropped.
                    if (relevantSegmentIds.Contains(segmentId))
                    {
                        segmentIdsToUpdate.Add(segmentId);
                    }
                    else
                    {
                        segmentIdsToRemove.Add(segmentId);
                    }
                }
            }

            // Update expiry for relevant segments
            foreach (int segmentId in segmentIdsToUpdate)
            {
                UpdateSegmentExpiry(segmentId);
            }

            // Expire all placed segments
            pendingExpiredSegmentIds.UnionWith(segmentIdsToRemove);
            foreach (int segmentId in segmentIdsToRemove)
            {
                // Removed after the loop because segmentsExpiry cannot change while it is being
                // enumerated.
                segmentsExpiry.Remove(segmentId);
            }

            if (pendingExpiredSegmentIds.Count > 0)
            {
                try
                {
                    // Errors are caught so one failure does not end the coroutine and stop future
                    // expiry checks.
                    var expiredSegmentIds = new HashSet<int>(pendingExpiredSegmentIds);
                    SubscribeSegments(true);
                    SingletonBehaviour<PollController>.Instance.ExpirePolledSegments(expiredSegmentIds);
                }
                catch (Exception e)
                {
                    Logging.LogError("Failed to update subscribed segments: {0}", e);
                }
            }
        }
    }

    #endregion Segments
}
