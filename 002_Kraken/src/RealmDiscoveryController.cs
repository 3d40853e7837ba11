/*
 * Keeps on-screen indicators in the realm view for the player's city, visible bookmarks, moving
 * marches and ongoing combat or gathering activities. OnCameraSwitch subscribes the four update
 * handlers to store observables when the realm view opens, runs each once to sync, and
 * unsubscribes and deactivates when it closes. Each handler diffs its dictionary against the
 * store. It returns indicators that no longer apply to a shared pool, takes new ones from that
 * pool, and calls UpdateIndicatorOrdering when it added any. Update moves march indicators every
 * frame.
 */
using UnityEngine;
using System.Collections.Generic;
using JALMELIO.Observation;
using JALMELIO.Extension;
using JALMELIO;
using JALMELIO.UI;

/// <summary>
/// Controller for realm discovery activities including rendering activity, bookmark, and march indicators
/// </summary>
public class RealmDiscoveryController : AbstractViewController
{
    /// <summary>
    /// Holds inactive indicators that have been reset, used last-in first-out by
    /// GetReusedIndicator. An indicator is always removed from its dictionary before it is pooled,
    /// so it is never live and pooled at once.
    /// </summary>
    private readonly List<RealmDiscoveryIndicatorController> indicatorPool =
        new List<RealmDiscoveryIndicatorController>();

    /// <summary>
    /// Maps bookmark ids to live indicators, but only for bookmarks whose visibility preference is
    /// on.
    /// </summary>
    private Dictionary<int, RealmDiscoveryIndicatorController> bookmarkIndicators =
        new Dictionary<int, RealmDiscoveryIndicatorController>();

    private Dictionary<RealmKey, RealmDiscoveryIndicatorController> activityIndicators =
        new Dictionary<RealmKey, RealmDiscoveryIndicatorController>();

    /// <summary>
    /// Holds only non-stationing user marches; stationing marches are pruned and skipped.
    /// </summary>
    private Dictionary<RealmKey, RealmDiscoveryIndicatorController> marchIndicators =
        new Dictionary<RealmKey, RealmDiscoveryIndicatorController>();

    public float leftPadding;
    public float rightPadding;
    public float topPadding;
    public float bottomPadding;

    /// <summary>
    /// Captured in Awake so UpdateTopPadding offsets from a fixed base; two calls with 20 give the
    /// same padding instead of adding 40.
    /// </summary>
    private float originalTopPadding;

    /// <summary>
    /// Taken from the pool once, on the first switch into the realm view, and never returned;
    /// UpdateIndicatorOrdering and OnUserSitesUpdate rely on it existing.
    /// </summary>
    private RealmDiscoveryIndicatorController cityIndicator;

    public RealmDiscoveryIndicatorController indicatorPrefab;

    public Sprite homeIcon;
    public Sprite[] activityIcons;
    public Sprite[] otherIcons;

    private NavigationController _navigationController;
    private NavigationController navigationController
    {
        get
        {
            // Unity's overloaded null check also re-fetches the singleton if the cached instance
            // has been destroyed.
            if (_navigationController == null)
            {
                _navigationController = SingletonBehaviour<NavigationController>.Instance;
            }
            return _navigationController;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        originalTopPadding = topPadding;
    }

    protected override void Start()
    {
        base.Start();
        navigationController.ObserveCamera(OnCameraSwitch);
    }

    /// <summary>
    /// Runs in three passes. It drops indicators whose bookmark left the store, then walks every
    /// stored bookmark, creating or refreshing indicators for visible ones and pooling hidden ones,
    /// then reorders if anything was added. Existing visible indicators are refreshed each call,
    /// unlike marches and activities.
    /// </summary>
    public void OnBookmarkUpdate()
    {
        // Iterate through all our bookmark data and remove any bookmarks
        // that are no longer valid.
        int[] currentBookmarks = new int[bookmarkIndicators.Count];
        // Keys are copied to an array first because the loop removes entries from the dictionary
        // it would otherwise be enumerating.
        bookmarkIndicators.Keys.CopyTo(currentBookmarks, 0);
        for (int i = 0; i < currentBookmarks.Length; ++i)
        {
            int bookmarkId = currentBookmarks[i];
            if (!Singleton<RealmStore>.Instance.bookmarks.ContainsKey(bookmarkId))
            {
                RealmDiscoveryIndicatorController bookmarkIndicator = bookmarkIndicators[bookmarkId];
                bookmarkIndicators.Remove(bookmarkId);
                bookmarkIndicator.gameObject.SetActive(false);
                bookmarkIndicator.Reset();
                indicatorPool.Add(bookmarkIndicator);
            }
        }

        // Stop updates when we are modifying our set (mark all for removal).
        PreferenceStore.Instance.bookmarkVisibility.RemoveObservation(OnBookmarkUpdate);

        bool addedIndicator = false;

        // And update with new data.
        foreach (Bookmark bookmark in Singleton<RealmStore>.Instance.bookmarks.Values)
        {
            bool bookmarkVisibility = PreferenceStore.Instance.GetBookmarkVisibility(bookmark.bookmarkId);

            RealmDiscoveryIndicatorController bookmarkIndicator = null;
            bookmarkIndicators.TryGetValue(bookmark.bookmarkId, out bookmarkIndicator);

            if (bookmarkVisibility)
            {
                // Grab a new indicator if we don't have one.
                if (bookmarkIndicator == null)
                {
                    bookmarkIndicator = GetReusedIndicator();
                    bookmarkIndicators[bookmark.bookmarkId] = bookmarkIndicator;
                    addedIndicator = true;
                }
                // Update our indicator.
                bookmarkIndicator.Setup(bookmark.x, bookmark.y, otherIcons[0], null);
            }
            else if (bookmarkIndicator != null)
            {
                bookmarkIndicators.Remove(bookmark.bookmarkId);
                bookmarkIndicator.gameObject.SetActive(false);
                bookmarkIndicator.Reset();
                indicatorPool.Add(bookmarkIndicator);
            }
        }
        // Resume updating after we are done updating ourselves.
        PreferenceStore.Instance.bookmarkVisibility.Observe(OnBookmarkUpdate);

        if (addedIndicator)
        {
            UpdateIndicatorOrdering();
        }
    }

    private void OnUserSitesUpdate()
    {
        // No-op until the store has a user city site; otherwise it repositions the city indicator
        // with the home icon.
        Site cityIndicatorModel = Singleton<RealmStore>.Instance.UserCitySite;
        if (cityIndicatorModel != null)
        {
            cityIndicator.Setup(cityIndicatorModel.x, cityIndicatorModel.y, homeIcon, cityIndicatorModel, true, false);
        }
    }

    public void OnUserMarchesUpdate()
    {
        bool addedIndicator = false;

        // Clean up discontinued marches.
        List<RealmKey> potentiallyStaleMarches = new List<RealmKey>(marchIndicators.Keys);
        foreach (RealmKey marchKey in potentiallyStaleMarches)
        {
            March march = null;
            // A march is stale if it is gone from userMarches or has started stationing.
            if (!Singleton<RealmStore>.Instance.userMarches.TryGetValue(marchKey, out march) || march.isStationing)
            {
                RealmDiscoveryIndicatorController unusedMarchTracker = marchIndicators[marchKey];
                marchIndicators.Remove(marchKey);
                unusedMarchTracker.gameObject.SetActive(false);
                unusedMarchTracker.Reset();
                indicatorPool.Add(unusedMarchTracker);
            }
        }

        // Update or create new marches.
        foreach (KeyValuePair<RealmKey, March> pair in Singleton<RealmStore>.Instance.userMarches)
        {
            March march = pair.Value;
            if (march.isStationing)
            {
                continue;
            }
            // Only missing trackers are set up here, at the march's current tile coordinate; later
            // movement is applied by Update.
            RealmDiscoveryIndicatorController marchTracker = marchIndicators.GetValueOrDefault(pair.Key);
            if (marchTracker == null)
            {
                marchTracker = GetReusedIndicator();
                marchIndicators[pair.Key] = marchTracker;

                var coordinate = march.CurrentCoordinate;
                marchTracker.Setup(coordinate.x, coordinate.y, otherIcons[4], march, immediateEnterIfOnScreen: true);

                addedIndicator = true;
            }
        }

        if (addedIndicator)
        {
            UpdateIndicatorOrdering();
        }
    }

    public void OnUserActivitiesUpdate()
    {
        bool addedIndicator = false;
        // Clean up discontinued activities.
        List<RealmKey> potentiallyStaleActivities = new List<RealmKey>(activityIndicators.Keys);
        foreach (RealmKey activityKey in potentiallyStaleActivities)
        {
            Activity activity = Singleton<RealmStore>.Instance.userActivities.GetValueOrDefault(activityKey);
            // An indicator is kept only while its activity exists, has started and has not ended.
            if (activity == null || !activity.IsStarted || activity.IsEnded)
            {
                RealmDiscoveryIndicatorController unusedActivityTracker = activityIndicators[activityKey];
                activityIndicators.Remove(activityKey);
                unusedActivityTracker.gameObject.SetActive(false);
                unusedActivityTracker.Reset();
                indicatorPool.Add(unusedActivityTracker);
            }
        }

        // Update or create new activities.
        foreach (KeyValuePair<RealmKey, Activity> pair in Singleton<RealmStore>.Instance.userActivities)
        {
            if (!pair.Value.IsOngoing)
            {
                continue;
            }
            RealmDiscoveryIndicatorController activityTracker = activityIndicators.GetValueOrDefault(pair.Key);
            if (activityTracker == null)
            {
                Activity activity = pair.Value;
                // Only COMBAT and RESOURCE_GATHERING activities get indicators, using
                // activityIcons[0] and activityIcons[1] respectively; other ongoing types are
                // ignored.
                if (activity.activityType == ActivityType.COMBAT ||
                    activity.activityType == ActivityType.RESOURCE_GATHERING)
                {
                    activityTracker = GetReusedIndicator();

                    Sprite sprite = (activity.activityType == ActivityType.COMBAT
                                    ? activityIcons[0]
                                    : activityIcons[1]);

                    activityTracker.Setup(activity.x, activity.y, sprite, activity);

                    activityIndicators[pair.Key] = activityTracker;
                    addedIndicator = true;
                }
            }
        }

        if (addedIndicator)
        {
            UpdateIndicatorOrdering();
        }
    }

    void Update()
    {

        // Feather marches in realm discovery by querying for current position.
        foreach (KeyValuePair<RealmKey, RealmDiscoveryIndicatorController> keyValuePair in marchIndicators)
        {
            March march;
            // Looks the march up in the store's general marches collection by the same key; an
            // indicator whose march is absent keeps its last position.
            Singleton<RealmStore>.Instance.marches.TryGetValue(keyValuePair.Key, out march);

            if (march != null)
            {
                // Converts world position to tile units. If the realm view has a live
                // MarchController for this key, its transform position replaces the store value.
                Vector2 position = march.CurrentPosition / RealmLayoutTileController.TILE_SIZE;

                // March controller will exist if we are within the realm view. This makes discovery indicators
                // update with more precision. Chances are that we're within sight and when we're not, it'll snap back
                // to real position once the view is loaded.
                MarchController mc = null;
                if (SingletonBehaviour<RealmController>.Instance != null)
                {
                    mc = SingletonBehaviour<RealmController>.Instance.GetMarchController(keyValuePair.Key);
                    if (mc != null)
                        position = mc.transform.localPosition / RealmLayoutTileController.TILE_SIZE;
                }

                // Shifts by half a tile on each axis: a march at (12.5, 7.5) tiles is placed at
                // (12, 7). The indicator's ImmediateEnter value is passed through unchanged.
                keyValuePair.Value.Setup(position.x - 0.5f, position.y - 0.5f, otherIcons[4], march, immediateEnterIfOnScreen: keyValuePair.Value.ImmediateEnter);
            }
        }
    }

    public void OnCameraSwitch()
    {
        // Entering the realm view subscribes all five handlers and then calls each once, so
        // indicators reflect current data without waiting for a change. Leaving removes those
        // subscriptions before hiding this object.
        if (navigationController.inRealmView)
        {
            gameObject.SetActive(true);

            // Prepare our city indicator.
            if (cityIndicator == null)
            {
                cityIndicator = GetReusedIndicator();
            }

            // Display the bookmark indicators.
            Singleton<RealmStore>.Instance.userSites.Observe(OnUserSitesUpdate);
            Singleton<RealmStore>.Instance.bookmarks.Observe(OnBookmarkUpdate);
            PreferenceStore.Instance.bookmarkVisibility.Observe(OnBookmarkUpdate);
            Singleton<RealmStore>.Instance.userMarches.Observe(OnUserMarchesUpdate);
            Singleton<RealmStore>.Instance.userActivities.Observe(OnUserActivitiesUpdate);

            OnBookmarkUpdate();
            OnUserSitesUpdate();
            OnUserMarchesUpdate();
            OnUserActivitiesUpdate();
            UpdateIndicatorOrdering();
            // Other updates are time sensitive.
        }
        else
        {
            Singleton<RealmStore>.Instance.userSites.RemoveObservation(OnUserSitesUpdate);
            Singleton<RealmStore>.Instance.bookmarks.RemoveObservation(OnBookmarkUpdate);
            PreferenceStore.Instance.bookmarkVisibility.RemoveObservation(OnBookmarkUpdate);
            Singleton<RealmStore>.Instance.userMarches.RemoveObservation(OnUserMarchesUpdate);
            Singleton<RealmStore>.Instance.userActivities.RemoveObservation(OnUserActivitiesUpdate);

            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Pops the last pooled indicator and reactivates it. If the pool is empty, it instantiates a
    /// new one under this transform and sets its parent back-reference to this controller.
    /// </summary>
    private RealmDiscoveryIndicatorController GetReusedIndicator()
    {
        RealmDiscoveryIndicatorController reusedIcon = null;
        if (indicatorPool.Count <= 0)
        {
            // Create a whole new one.
            reusedIcon = Instantiate(indicatorPrefab, transform, false) as RealmDiscoveryIndicatorController;
            reusedIcon.name = "RealmIndicator";
            reusedIcon.parent = this;
        }
        else
        {
            int lastIndex = indicatorPool.Count - 1;
            reusedIcon = indicatorPool[lastIndex];
            indicatorPool.RemoveAt(lastIndex);
            reusedIcon.gameObject.SetActive(true);
        }
        return reusedIcon;
    }

    //Should only be used to hide or show activities that are marches
    //For all others something new will need to be devised
    public void ToggleRealmDiscoveryActivityIndicator(RealmKey activityKey, bool active)
    {
        // Reads from the store's activities collection, not userActivities. It acts only when both
        // the activity and its indicator exist, the activity is COMBAT, and its endTime is set.
        Activity activity = null;
        Singleton<RealmStore>.Instance.activities.TryGetValue(activityKey, out activity);

        RealmDiscoveryIndicatorController indicator = null;
        activityIndicators.TryGetValue(activityKey, out indicator);

        if (activity != null && indicator != null)
        {
            if (activity.activityType == ActivityType.COMBAT)
            {
                if (activity.endTime != null)
                {
                    if (active)
                    {
                        indicator.Show();
                    }
                    else
                    {
                        indicator.Hide();
                    }
                }
            }         
        }
    }

    public void UpdateTopPadding(float diffFromOriginal)
    {
        // Example: original 40 and diff 20 give 60. Indicators are refreshed only while in the
        // realm view, and the city indicator is included when it exists.
        topPadding = originalTopPadding + diffFromOriginal;
        if (SingletonBehaviour<NavigationController>.Instance.inRealmView)
        {
            UpdateIndicatorPositions(activityIndicators.Values);
            UpdateIndicatorPositions(bookmarkIndicators.Values);
            UpdateIndicatorPositions(marchIndicators.Values);

            if (cityIndicator != null)
            {
                UpdateIndicatorPositions(new List<RealmDiscoveryIndicatorController>() { cityIndicator });
            }
        }
    }

    public void UpdateIndicatorPositions(System.Collections.Generic.IEnumerable<RealmDiscoveryIndicatorController> indicators)
    {
        foreach (RealmDiscoveryIndicatorController indicatorController in indicators)
        {
            indicatorController.OnCameraViewUpdate();
        }
    }

    public void UpdateIndicatorOrdering()
    {
        // Moves the city indicator after every other child of its parent, so later-created
        // indicators do not end up placed after it.
        cityIndicator.CachedTransform.SetAsLastSibling();
    }
}
