/*
 * Receives realm data from four response hooks and from the full game state, and merges it into
 * the observable maps. A world state packet goes through ApplyObjects, then RemoveEnded, then
 * CopyLast, and only then are the march and activity indexes rebuilt, because the rebuild reads
 * the merged live maps. All of this runs inside one transaction over the observable maps. When the
 * world id changes, the cached map and every world object are dropped before the new world is
 * stored. The last* maps only grow until ClearLastObjects or a world change empties them.
 * Connectivity changes flip Paused and raise OnPaused or OnResumed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALMELIO.Observation;
using UnityEngine;

/// <summary>
/// Holds what the player knows of the realm: the world ("world") and its map, the sites, marches
/// and activities of the polled segments ("world_state", keyed by their realm keys, with the
/// previous instances of objects that just ended in the last* maps), the player's own share of
/// them, the player's cities ("user_city") and bookmarks ("bookmarks"). Indexes marches by source,
/// destination and stationing place and activities by site, and answers the realm views'
/// lookups. While the connection is down the store counts as paused.
/// </summary>
public class RealmStore : KrakenBaseStore<RealmStore> {

    /// <summary>
    /// Every known object of each kind, keyed by realm key. The user* maps below hold the subset
    /// whose OwnedByMe was true on its last update; ApplyObjects writes both so they stay in step.
    /// </summary>
    public readonly ObservableDictionary<RealmKey, Site> sites;
    public readonly ObservableDictionary<RealmKey, March> marches;
    public readonly ObservableDictionary<RealmKey, Activity> activities;

    public readonly ObservableDictionary<RealmKey, Site> userSites;
    public readonly ObservableDictionary<RealmKey, March> userMarches;
    public readonly ObservableDictionary<RealmKey, Activity> userActivities;

    /// <summary>
    /// Cities are keyed by their siteObjectId, and bookmarks by the int key of the bookmarks
    /// payload.
    /// </summary>
    public readonly ObservableDictionary<int, UserCity> userCities;
    public readonly ObservableDictionary<int, Bookmark> bookmarks;

    /// <summary>
    /// Only the destination index is observable, and its inner dictionaries are replaced, never
    /// edited in place. The source and stationing indexes are plain dictionaries, cleared and
    /// refilled on every packet without notifications.
    /// </summary>
    public readonly ObservableDictionary<RealmKey, Dictionary<RealmKey, March>> marchesByDestination;
    public readonly Dictionary<RealmKey, Dictionary<RealmKey, March>> marchesBySource = new Dictionary<RealmKey, Dictionary<RealmKey, March>>();
    /// <summary>
    /// Per stationing model type, keyed by activity object key. If two marches share an activity
    /// key, the one enumerated later wins.
    /// </summary>
    public readonly Dictionary<WorldModelType, Dictionary<RealmKey, March>> marchesByWorldModelType = new Dictionary<WorldModelType, Dictionary<RealmKey, March>>();
    public readonly Dictionary<RealmKey, Dictionary<RealmKey, Activity>> activitiesBySite = new Dictionary<RealmKey, Dictionary<RealmKey, Activity>>();
    /// <summary>
    /// Where an activity's tent stands inside its tile.
    /// </summary>
    public readonly Dictionary<RealmKey, Vector2> activityPositions = new Dictionary<RealmKey, Vector2>();

    /// <summary>
    /// Previous instances from the packet's last* sections, under the same keys as the live maps.
    /// </summary>
    public readonly Dictionary<RealmKey, Site> lastSites = new Dictionary<RealmKey, Site>();
    public readonly Dictionary<RealmKey, March> lastMarches = new Dictionary<RealmKey, March>();
    public readonly Dictionary<RealmKey, Activity> lastActivities = new Dictionary<RealmKey, Activity>();

    /// <summary>
    /// Raised only from SetPaused, and only when the value really changes.
    /// </summary>
    public event Action OnPaused;
    public event Action OnResumed;

    public bool Paused { get; private set; }
    /// <summary>
    /// True while the observers are told that Paused changed.
    /// </summary>
    public bool PausedValueChanged { get; private set; }

    /// <summary>
    /// Keeps the connectivity subscription to a single one.
    /// </summary>
    private bool observingConnectivity;
    private World currentWorld;
    /// <summary>
    /// Cache for currentWorldMap, set to null when the world id changes.
    /// </summary>
    private RealmMap worldMap;

    /// <summary>
    /// Each observable map is added to storeTrx, the base store's transaction group. Each hook ties
    /// a response name to its handler.
    /// </summary>
    public RealmStore() {
        storeTrx.Add(sites = new ObservableDictionary<RealmKey, Site>());
        storeTrx.Add(marches = new ObservableDictionary<RealmKey, March>());
        storeTrx.Add(activities = new ObservableDictionary<RealmKey, Activity>());
        storeTrx.Add(userSites = new ObservableDictionary<RealmKey, Site>());
        storeTrx.Add(userMarches = new ObservableDictionary<RealmKey, March>());
        storeTrx.Add(userActivities = new ObservableDictionary<RealmKey, Activity>());
        storeTrx.Add(userCities = new ObservableDictionary<int, UserCity>());
        storeTrx.Add(bookmarks = new ObservableDictionary<int, Bookmark>());
        storeTrx.Add(marchesByDestination = new ObservableDictionary<RealmKey, Dictionary<RealmKey, March>>());

        RemoteClient remote = KrakenApplication.Instance.remoteClient;
        remote.AddResponseHook<World>("world", this, OnWorldUpdate);
        remote.AddResponseHook<WorldStatePacket>("world_state", this, OnWorldStateUpdate);
        remote.AddResponseHook<UserCity>("user_city", this, OnUserCityUpdate);
        remote.AddResponseHook<Dictionary<int, Bookmark>>("bookmarks", this, OnBookmarksUpdate);
    }

    /// <summary>
    /// The connectivity store is built after this one, so it is watched from the first screen on.
    /// </summary>
    public override void OnScreenStarted(JALMELIO.UI.BaseScreenController screen) {
        base.OnScreenStarted(screen);
        // If the connectivity store does not exist yet, the next screen start tries again.
        if (!observingConnectivity && Singleton<ConnectivityStore>.Instance != null) {
            observingConnectivity = true;
            Singleton<ConnectivityStore>.Instance.Internet.Observe(OnConnectivityChanged);
        }
    }

    /// <summary>
    /// The world goes first so that a world change clears old objects, and the world state goes
    /// last so that its segment sweep uses the new world's GetSegmentId.
    /// </summary>
    public void OnGameStateUpdate(GameState gameState) {
        OnWorldUpdate(gameState.world);
        OnUserCityUpdate(gameState.userCity);
        OnBookmarksUpdate(gameState.bookmarks);
        OnWorldStateUpdate(gameState.worldState);
    }

    // ------------ World ------------

    public World CurrentWorld {
        get { return currentWorld; }
    }

    public int currentWorldId {
        // 0 while no world has arrived.
        get { return currentWorld != null ? currentWorld.worldId : 0; }
    }

    /// <summary>
    /// The tile map of the current world, loaded from the asset its meta names.
    /// </summary>
    public RealmMap currentWorldMap {
        get {
            // Loaded on the first read that has a world, a meta filename and an AssetStore. Until
            // then, or while the asset lookup gives null, every read tries again.
            if (worldMap == null && currentWorld != null && currentWorld.meta != null && !string.IsNullOrEmpty(currentWorld.meta.filename)
                && AssetStore.Instance != null) {
                worldMap = AssetStore.Instance.GetAsset<RealmMap>(this, currentWorld.meta.filename);
            }
            return worldMap;
        }
    }

    public void OnWorldUpdate(World world) {
        if (world == null) {
            return;
        }
        // An update with the same id replaces the World instance but keeps the loaded map and all
        // stored objects.
        if (currentWorld == null || currentWorld.worldId != world.worldId) {
            worldMap = null;
            ClearWorldObjects();
        }
        currentWorld = world;
    }

    // ------------ World state ------------

    /// <summary>
    /// Objects in the packet replace the stored ones with the same key; a key with a null value
    /// is removed. For each segment the packet covers, stored objects of that segment the packet
    /// does not hold are removed.
    /// </summary>
    public void OnWorldStateUpdate(WorldStatePacket packet) {
        if (packet == null) {
            return;
        }
        // Bookmarks and cities are not in this transaction. Only a caller whose BeginTransaction
        // returned true commits.
        var trx = new AggregatedTransactional(sites, marches, activities, userSites, userMarches, userActivities, marchesByDestination);
        var hasTrx = trx.BeginTransaction();

        // The packet's segment keys are the segments it covers; a packet without segments removes
        // nothing by segment.
        var polledSegments = packet.segments != null ? new HashSet<int>(packet.segments.Keys) : new HashSet<int>();

        ApplyObjects(packet.sites, sites, userSites, polledSegments, site => site.x, site => site.y);
        ApplyObjects(packet.activities, activities, userActivities, polledSegments, activity => activity.x, activity => activity.y);
        // Marches get no segment set, so they are never swept by segment. They leave only by a
        // null entry or through the lastMarches section.
        ApplyObjects(packet.marches, marches, userMarches, null, march => march.destinationX, march => march.destinationY);

        // Objects that ended come only as their last instance: they leave the live maps.
        RemoveEnded(packet.lastSites, packet.sites, sites, userSites);
        RemoveEnded(packet.lastActivities, packet.activities, activities, userActivities);
        RemoveEnded(packet.lastMarches, packet.marches, marches, userMarches);

        CopyLast(packet.lastSites, lastSites);
        CopyLast(packet.lastMarches, lastMarches);
        CopyLast(packet.lastActivities, lastActivities);

        // Rebuilt after every removal so the indexes never keep objects that have left the live
        // maps.
        RebuildMarchIndexes();
        RebuildActivityIndexes();

        if (hasTrx) {
            trx.CommitTransaction();
        }
    }

    /// <summary>
    /// A key is read from the packet's string key, else from the object's own key, and entries with
    /// neither are skipped. A null value deletes from both maps. When an object stops being
    /// OwnedByMe, it leaves the own map but stays in all.
    /// </summary>
    private void ApplyObjects<T>(Dictionary<string, T> incoming, ObservableDictionary<RealmKey, T> all, ObservableDictionary<RealmKey, T> own,
        HashSet<int> polledSegments, Func<T, int> getX, Func<T, int> getY) where T : RealmObject {
        var received = new HashSet<RealmKey>();
        if (incoming != null) {
            foreach (var kv in incoming) {
                RealmKey key = RealmObject.GetObjectKey(kv.Key) ?? (kv.Value != null ? kv.Value.key : null);
                if (key == null) {
                    continue;
                }
                received.Add(key);
                if (kv.Value == null) {
                    all.Remove(key);
                    own.Remove(key);
                    continue;
                }
                all[key] = kv.Value;
                if (kv.Value.OwnedByMe) {
                    own[key] = kv.Value;
                } else {
                    own.Remove(key);
                }
            }
        }
        // Sweep example: the packet covers segment 3 and holds no site A. If A's x, y fall in
        // segment 3, A is removed; a site in segment 5 is kept. This needs currentWorld to compute
        // segment ids.
        if (polledSegments != null && polledSegments.Count > 0 && currentWorld != null) {
            // The keys are copied because entries are removed during the loop.
            foreach (var key in all.Keys.ToList()) {
                T item = all[key];
                if (!received.Contains(key) && polledSegments.Contains(currentWorld.GetSegmentId(getX(item), getY(item), true))) {
                    all.Remove(key);
                    own.Remove(key);
                }
            }
        }
    }

    /// <summary>
    /// An ended object whose string key also appears in the packet's current section is left alone,
    /// since that section already wrote its live entry.
    /// </summary>
    private static void RemoveEnded<T>(Dictionary<string, T> last, Dictionary<string, T> current,
        ObservableDictionary<RealmKey, T> all, ObservableDictionary<RealmKey, T> own) where T : RealmObject {
        if (last == null) {
            return;
        }
        foreach (var kv in last) {
            if (current != null && current.ContainsKey(kv.Key)) {
                continue;
            }
            RealmKey key = RealmObject.GetObjectKey(kv.Key) ?? (kv.Value != null ? kv.Value.key : null);
            if (key != null) {
                all.Remove(key);
                own.Remove(key);
            }
        }
    }

    /// <summary>
    /// Null values are skipped. A newer instance under the same key overwrites the stored one.
    /// </summary>
    private static void CopyLast<T>(Dictionary<string, T> incoming, Dictionary<RealmKey, T> last) where T : RealmObject {
        if (incoming == null) {
            return;
        }
        foreach (var kv in incoming) {
            if (kv.Value != null) {
                last[RealmObject.GetObjectKey(kv.Key) ?? kv.Value.key] = kv.Value;
            }
        }
    }

    /// <summary>
    /// Forgets the previous instances of ended objects once the views have replayed them.
    /// </summary>
    public void ClearLastObjects() {
        lastSites.Clear();
        lastMarches.Clear();
        lastActivities.Clear();
    }

    /// <summary>
    /// Cities and bookmarks are not cleared, so they survive a world change.
    /// </summary>
    private void ClearWorldObjects() {
        sites.Clear();
        marches.Clear();
        activities.Clear();
        userSites.Clear();
        userMarches.Clear();
        userActivities.Clear();
        marchesByDestination.Clear();
        marchesBySource.Clear();
        marchesByWorldModelType.Clear();
        activitiesBySite.Clear();
        activityPositions.Clear();
        ClearLastObjects();
    }

    /// <summary>
    /// The destination index is built fresh so it can be compared with the observable one.
    /// AddToIndex skips marches whose source or destination key is null.
    /// </summary>
    private void RebuildMarchIndexes() {
        var byDestination = new Dictionary<RealmKey, Dictionary<RealmKey, March>>();
        marchesBySource.Clear();
        marchesByWorldModelType.Clear();
        foreach (var kv in marches) {
            March march = kv.Value;
            AddToIndex(byDestination, march.DestinationSiteKey, kv.Key, march);
            AddToIndex(marchesBySource, march.SourceSiteKey, kv.Key, march);
            // Only marches with both a stationing model type and an activity key are indexed by
            // place.
            if (march.stationingModelType.HasValue && march.ActivityObjectKey != null) {
                Dictionary<RealmKey, March> byPlace;
                if (!marchesByWorldModelType.TryGetValue(march.stationingModelType.Value, out byPlace)) {
                    marchesByWorldModelType[march.stationingModelType.Value] = byPlace = new Dictionary<RealmKey, March>();
                }
                byPlace[march.ActivityObjectKey] = march;
            }
        }
        // Only destinations whose marches changed are written, so key observers hear only those.
        foreach (var key in marchesByDestination.Keys.ToList()) {
            // Destinations that no longer have any march are removed.
            if (!byDestination.ContainsKey(key)) {
                marchesByDestination.Remove(key);
            }
        }
        foreach (var kv in byDestination) {
            Dictionary<RealmKey, March> current;
            // Example: a destination keeps the same two keys, but one march is a new instance from
            // this packet. SameMarches is then false, so the entry is replaced and its observers
            // are told.
            if (!marchesByDestination.TryGetValue(kv.Key, out current) || !SameMarches(current, kv.Value)) {
                marchesByDestination[kv.Key] = kv.Value;
            }
        }
    }

    /// <summary>
    /// Equal only when a exists, has the same count, and holds the very same instance under every
    /// key of b.
    /// </summary>
    private static bool SameMarches(Dictionary<RealmKey, March> a, Dictionary<RealmKey, March> b) {
        if (a == null || a.Count != b.Count) {
            return false;
        }
        foreach (var kv in b) {
            March other;
            if (!a.TryGetValue(kv.Key, out other) || !ReferenceEquals(other, kv.Value)) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// A null place adds nothing. Otherwise the inner dictionary is created on first use, and a
    /// repeated key overwrites.
    /// </summary>
    private static void AddToIndex<T>(Dictionary<RealmKey, Dictionary<RealmKey, T>> index, RealmKey place, RealmKey key, T value) {
        if (place == null) {
            return;
        }
        Dictionary<RealmKey, T> entries;
        if (!index.TryGetValue(place, out entries)) {
            index[place] = entries = new Dictionary<RealmKey, T>();
        }
        entries[key] = value;
    }

    /// <summary>
    /// Groups activities by site and gives each a tent place: the first at the tile's lower centre,
    /// the next ones alternately to its left and right.
    /// </summary>
    private void RebuildActivityIndexes() {
        // Tent places survive across packets for activities that still exist, so tents do not
        // move. Places of vanished activities are dropped first so they become free.
        activitiesBySite.Clear();
        foreach (var kv in activities) {
            AddToIndex(activitiesBySite, kv.Value.siteKey, kv.Key, kv.Value);
        }
        foreach (var key in activityPositions.Keys.ToList()) {
            if (!activities.ContainsKey(key)) {
                activityPositions.Remove(key);
            }
        }
        foreach (var entry in activitiesBySite.Values) {
            var taken = new HashSet<Vector2>();
            foreach (var key in entry.Keys) {
                Vector2 position;
                if (activityPositions.TryGetValue(key, out position)) {
                    taken.Add(position);
                }
            }
            foreach (var key in entry.Keys) {
                if (activityPositions.ContainsKey(key)) {
                    continue;
                }
                // Each slot recomputes from the centre. With TS as TILE_SIZE: slot 1 gives x
                // -0.25·TS, slot 2 +0.25·TS, slot 3 -0.5·TS, slot 4 +0.5·TS. The first free one is
                // used, and taken is per site, with exact Vector2 equality.
                Vector2 position = RealmLayoutTileController.TILE_LOWER_CENTER;
                for (int slot = 1; taken.Contains(position); slot++) {
                    float side = (slot % 2 == 1) ? -1f : 1f;
                    position = RealmLayoutTileController.TILE_LOWER_CENTER + Vector2.right * side * RealmLayoutTileController.TILE_SIZE * 0.25f * ((slot + 1) / 2);
                }
                taken.Add(position);
                activityPositions[key] = position;
            }
        }
    }

    // ------------ Cities and bookmarks ------------

    public void OnUserCityUpdate(UserCity userCity) {
        if (userCity == null) {
            return;
        }
        // Stamped with the current server time on arrival. It replaces any entry with the same
        // siteObjectId.
        userCity.lastUpdateTime = Singleton<TimeSyncStore>.Instance.CurrentServerTime;
        userCities[userCity.siteObjectId] = userCity;
    }

    /// <summary>
    /// The site of the player's city, when it is among the known sites.
    /// </summary>
    public Site UserCitySite {
        // Returns the first city, in dictionary order, whose USER_CITY site key is among the known
        // sites.
        get {
            foreach (var city in userCities.Values) {
                Site site;
                if (sites.TryGetValue(RealmObject.GetObjectKey((int)SiteType.USER_CITY, city.siteObjectId), out site)) {
                    return site;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// The payload is the player's whole bookmark list.
    /// </summary>
    public void OnBookmarksUpdate(Dictionary<int, Bookmark> newBookmarks) {
        if (newBookmarks == null) {
            return;
        }
        // The map is cleared and refilled in one transaction, so observers see the swap once. Null
        // entries are dropped.
        var hasTrx = bookmarks.BeginTransaction();
        bookmarks.Clear();
        foreach (var kv in newBookmarks) {
            if (kv.Value != null) {
                bookmarks[kv.Key] = kv.Value;
            }
        }
        if (hasTrx) {
            bookmarks.CommitTransaction();
        }
    }

    public Bookmark GetBookmarkAt(int x, int y) {
        // Linear scan that returns the first bookmark with exactly this x and y.
        foreach (var bookmark in bookmarks.Values) {
            if (bookmark.x == x && bookmark.y == y) {
                return bookmark;
            }
        }
        return null;
    }

    // ------------ Lookups ------------

    /// <summary>
    /// The site whose tile is at x, y.
    /// </summary>
    public Site GetSiteAt(int x, int y) {
        // Linear scan comparing only each site's own x and y, returning the first match.
        foreach (var site in sites.Values) {
            if (site.x == x && site.y == y) {
                return site;
            }
        }
        return null;
    }

    public List<Site> GetSitesInRange(RealmRange range) {
        var result = new List<Site>();
        foreach (var site in sites.Values) {
            if (site.IsInRange(range)) {
                result.Add(site);
            }
        }
        return result;
    }

    /// <summary>
    /// Marches heading to the site, of the given types (all types when the filter is null).
    /// </summary>
    public List<March> GetMarchesToSite(int objectType, int objectId, HashSet<MarchType> marchTypes) {
        var result = new List<March>();
        Dictionary<RealmKey, March> toSite;
        // A destination with no marches gives an empty list rather than null.
        if (marchesByDestination.TryGetValue(RealmObject.GetObjectKey(objectType, objectId), out toSite) && toSite != null) {
            foreach (var march in toSite.Values) {
                if (marchTypes == null || marchTypes.Contains(march.marchType)) {
                    result.Add(march);
                }
            }
        }
        return result;
    }

    public March GetUserMarchToSite(int objectType, int objectId, HashSet<MarchType> marchTypes) {
        // Scans the player's marches instead of the destination index and returns the first match,
        // in dictionary order.
        RealmKey siteKey = RealmObject.GetObjectKey(objectType, objectId);
        foreach (var march in userMarches.Values) {
            if (siteKey.Equals(march.DestinationSiteKey) && (marchTypes == null || marchTypes.Contains(march.marchType))) {
                return march;
            }
        }
        return null;
    }

    public March GetUserMarchToSite(SiteType siteType, int objectId, HashSet<MarchType> marchTypes) {
        return GetUserMarchToSite((int)siteType, objectId, marchTypes);
    }

    /// <summary>
    /// Marches stationed at or aiming for the activity.
    /// </summary>
    public List<March> GetMarchesWithTargetActivity(RealmKey activityKey) {
        var result = new List<March>();
        foreach (var march in marches.Values) {
            if (TargetsActivity(march, activityKey)) {
                result.Add(march);
            }
        }
        return result;
    }

    public March GetUserMarchWithTargetActivity(MarchType marchType, int activityObjectId) {
        foreach (var march in userMarches.Values) {
            if (march.marchType != marchType) {
                continue;
            }
            // A march matches by its activity key's object id or by targetActivityId.
            if ((march.ActivityObjectKey != null && march.ActivityObjectKey.ObjectId == activityObjectId)
                || march.targetActivityId == activityObjectId) {
                return march;
            }
        }
        return null;
    }

    private static bool TargetsActivity(March march, RealmKey activityKey) {
        if (activityKey == null) {
            return false;
        }
        if (activityKey.Equals(march.ActivityObjectKey)) {
            return true;
        }
        // This fallback compares only the object id of activityKey, not its type.
        return march.targetActivityId.HasValue && march.targetActivityId.Value == activityKey.ObjectId;
    }

    /// <summary>
    /// Combat activities on the site that are running (or, with includeScheduled, about to).
    /// </summary>
    public List<Activity> GetOngoingCombatActivities(bool includeScheduled, RealmKey siteKey) {
        var result = new List<Activity>();
        Dictionary<RealmKey, Activity> onSite;
        // A null site key or a site without activities gives an empty list.
        if (siteKey != null && activitiesBySite.TryGetValue(siteKey, out onSite)) {
            foreach (var activity in onSite.Values) {
                if (activity.activityType == ActivityType.COMBAT && (activity.IsOngoing || (includeScheduled && activity.IsScheduled))) {
                    result.Add(activity);
                }
            }
        }
        return result;
    }

    public Activity GetOngoingGatheringActivity(RealmKey siteKey, bool includeScheduled) {
        Dictionary<RealmKey, Activity> onSite;
        if (siteKey != null && activitiesBySite.TryGetValue(siteKey, out onSite)) {
            // Returns the first match, in dictionary order, or null.
            foreach (var activity in onSite.Values) {
                if (activity.activityType == ActivityType.RESOURCE_GATHERING && (activity.IsOngoing || (includeScheduled && activity.IsScheduled))) {
                    return activity;
                }
            }
        }
        return null;
    }

    public List<Activity> GetOngoingUserGatheringActivities(bool includeScheduled) {
        var result = new List<Activity>();
        // Goes through the player's own activities across all sites.
        foreach (var activity in userActivities.Values) {
            if (activity.activityType == ActivityType.RESOURCE_GATHERING && (activity.IsOngoing || (includeScheduled && activity.IsScheduled))) {
                result.Add(activity);
            }
        }
        return result;
    }

    /// <summary>
    /// The timer of a march. containsMarch tells whether the store holds the march; an unknown
    /// march gets a tracker only when createIfUnknown is set.
    /// </summary>
    public AbstractTimerTracker GetMarchTracker(March march, bool createIfUnknown, out bool containsMarch) {
        // containsMarch is decided by key lookup in marches, and it is set before any early
        // return.
        containsMarch = march != null && marches.ContainsKey(march.key);
        if (march == null || (!containsMarch && !createIfUnknown)) {
            return null;
        }
        TimerType timerType;
        // Null when the march type has no timer type or no TimerTrackingController exists.
        // Otherwise the tracker is looked up by timer type and march objectId.
        if (!TimerTrackingController.marchToTimer.TryGetValue(march.marchType, out timerType) || TimerTrackingController.Instance == null) {
            return null;
        }
        return TimerTrackingController.Instance.GetTracker(timerType, march.objectId);
    }

    // ------------ Pause ------------

    private void OnConnectivityChanged() {
        // Paused is true exactly while the internet is reported disconnected.
        SetPaused(!Singleton<ConnectivityStore>.Instance.InternetConnected);
    }

    private void SetPaused(bool paused) {
        if (Paused == paused) {
            return;
        }
        Paused = paused;
        // The finally block resets the flag even if a handler throws; the exception still
        // propagates.
        PausedValueChanged = true;
        try {
            if (paused) {
                if (OnPaused != null) OnPaused();
            } else {
                if (OnResumed != null) OnResumed();
            }
        } finally {
            PausedValueChanged = false;
        }
    }
}
