/*
 * Keeps the realm view's pooled scene objects (marches, sites, site label canvases and activities)
 * in step with the realm store and the camera. Camera, store and connectivity events call the
 * Update methods, which drop controllers that have left view and queue the keys of objects that
 * should appear. Coroutines then build controllers for those queues a few per frame, and the
 * loading indicator stays on until every queue is empty. Entering the realm wires all observers
 * and starts spawning; leaving unwires them, returns every controller and resets the pools. A
 * once-a-second timer also feeds tile mix and march or combat state to the background audio.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JALMELIO.Observation;
using JALMELIO.Extension;
using JALMELIO.Utility;

/// <summary>
/// Only one instance lives at a time; Awake destroys any later copy.
/// </summary>
public class RealmController : SingletonBehaviour<RealmController> {
    public CombatActivityController combatActivityPrefab;
    public GatheringActivityController gatheringActivityPrefab;

    /// <summary>
    /// Camera center, visible range, buffered poll range and stopping state all come from this
    /// controller, and every range calculation below starts from it.
    /// </summary>
    public RealmCameraController cameraController;
    /// <summary>
    /// Raises the range and frustum change events that drive OnCameraCoordinateUpdate, and supplies
    /// the frustum range used to keep or drop sites and activities.
    /// </summary>
    public RealmRangeController rangeController;
    public RealmLayoutController layoutController;
    /// <summary>
    /// Tiles holding a site are marked occupied here while the site controller is active and
    /// released when it is deactivated.
    /// </summary>
    public RealmLayoutPropController propLayoutController;
	public RealmIndicatorsController indicatorsController;

    /// <summary>
    /// Parent of every march, site and activity controller; Start moves it to the camera offset so
    /// realm coordinates line up with the camera's origin.
    /// </summary>
    public GameObject objectsContainer;
    /// <summary>
    /// Parent for components handed back through ReturnRealmComponent while they wait to be reused.
    /// </summary>
    public GameObject poolContainer;

    /// <summary>
    /// Site canvas image layers are reparented here; labelCanvas takes the text layers. Both are
    /// sorted by height in AddSiteCanvasLayer.
    /// </summary>
    public Transform imageCanvas;
    public Transform labelCanvas;

	/// <summary>
	/// Half-width in tiles of the square sampled for ambience, so up to 7 by 7 tiles around the
	/// camera center.
	/// </summary>
	public static readonly int AMBIENCE_RADIUS = 3;

    /// <summary>
    /// Most inactive copies kept per prefab name; a return that finds the queue already full
    /// destroys the object instead.
    /// </summary>
    private static int COMPONENT_POOL_SIZE = 10;

    // Save the RealmRange of the optimal render range
    // One key idea here: changed at the edge of camera margin
    // Keep objects in the instantiated (setup) range to minimize drop in frame rate
	private static readonly RealmRange RENDER_RANGE = new RealmRange(){Left=-4,Right=4,Bottom=-3,Top=8};
    /// <summary>
    /// Tiles added to the camera range on the left and right, below and above before it is clipped
    /// to the map; more is added above than below.
    /// </summary>
    private static readonly int RENDER_RANGE_BUFFER_SIDE = 1;
    private static readonly int RENDER_RANGE_BUFFER_BOTTOM = 0;
    private static readonly int RENDER_RANGE_BUFFER_TOP = 2;
    /// <summary>
    /// A camera stopping within two tiles of its target counts as settled for polling, so
    /// UpdateRealm can poll the destination early.
    /// </summary>
    private static readonly float POLL_CAMERA_STOPPING_DISTANCE = RealmLayoutTileController.TILE_SIZE * 2;
    /// <summary>
    /// Looser four-tile limit used by OnCameraCoordinateUpdate to decide whether to queue new
    /// objects and poll at all.
    /// </summary>
    private static readonly float SPAWN_CAMERA_STOPPING_DISTANCE = RealmLayoutTileController.TILE_SIZE * 4;

    /// <summary>
    /// Most site or site canvas controllers built in one frame by their spawn coroutines.
    /// </summary>
    private const int SITE_PER_FRAME = 5;
    private const int SITE_CANVAS_PER_FRAME = 5;
    /// <summary>
    /// Coordinate of the last poll. UpdateRealm polls only when the target coordinate differs from
    /// it; setting it back to Empty forces the next call to poll.
    /// </summary>
    private RealmCoordinate lastRealmCameraUpdatePollCoordinate = RealmCoordinate.Empty;

    /// <summary>
    /// Live controllers by realm key. Each map is the source of truth for what is on screen, and
    /// the spawn coroutines skip keys already present.
    /// </summary>
    public readonly Dictionary<RealmKey, MarchController> marchControllers = new Dictionary<RealmKey, MarchController>();
    public readonly Dictionary<RealmKey, SiteController> siteControllers = new Dictionary<RealmKey, SiteController>();
    public readonly Dictionary<RealmKey, SiteCanvasController> siteCanvasControllers = new Dictionary<RealmKey, SiteCanvasController>();
    public readonly Dictionary<RealmKey, ActivityController> activityControllers = new Dictionary<RealmKey, ActivityController>();
    /// <summary>
    /// Activity controllers grouped by site key then activity key; ActivateActivityController and
    /// RemoveActivityController keep it in step with activityControllers.
    /// </summary>
    public readonly Dictionary<RealmKey, Dictionary<RealmKey, ActivityController>> activityControllersBySite = new Dictionary<RealmKey, Dictionary<RealmKey, ActivityController>>();

    public ObjectPool marchPool;
    public ObjectPool sitePool;
    public AssetPool siteCanvasPool;
    public ObjectPool combatPool;
    public ObjectPool gatheringPool;
    public ObjectPool goldGatheringAnimationPool;
    public ObjectPool foodGatheringAnimationPool;
    public ObjectPool oreGatheringAnimationPool;
    public ObjectPool jewelGatheringAnimationPool;
    public ObjectPool troopPool;
    public ObjectPool dragonPool;
    public ObjectPool characterPool;

    private readonly int MARCH_PER_FRAME = 3;
    /// <summary>
    /// Keys waiting for a controller. The Update methods fill these, the spawn coroutines drain
    /// them, and isLoading reads their sizes.
    /// </summary>
    private readonly HashSet<RealmKey> pendingMarches = new HashSet<RealmKey>();
    private readonly HashSet<RealmKey> pendingSites = new HashSet<RealmKey>();
    private readonly HashSet<RealmKey> pendingSiteCanvases = new HashSet<RealmKey>();
    /// <summary>
    /// One activity controller per frame, the slowest of the four spawn rates.
    /// </summary>
    private readonly int ACTIVITY_PER_FRAME = 1;
    private readonly HashSet<RealmKey> pendingActivities = new HashSet<RealmKey>();

    /// <summary>
    /// Newest timestamp among arrived marches already queued; only arrived marches with a later
    /// timestamp are queued in UpdateMarches.
    /// </summary>
    private double lastLastObjectTimestamp;

    /// <summary>
    /// Time of the last ambience update; -1 stands for none yet, and the throttle measures elapsed
    /// time from it.
    /// </summary>
    private float lastAmbienceUpdateTime = -1;

    /// <summary>
    /// Inactive scene components keyed by prefab name, shared by GetRealmComponent and
    /// ReturnRealmComponent.
    /// </summary>
    private Dictionary<string, Queue<GameObject>> realmComponentPool = new Dictionary<string, Queue<GameObject>>();

    /// <summary>
    /// Hands out a pooled copy of the prefab, or a new one when the queue is empty. The queue is
    /// found by prefab name, so prefabs sharing a name share one pool.
    /// </summary>
    public GameObject GetRealmComponent(GameObject prefab) {
        Queue<GameObject> components = null;
        if (!realmComponentPool.TryGetValue(prefab.name, out components)) {
            components = new Queue<GameObject>();
            realmComponentPool[prefab.name] = components;
        }

        GameObject obj = null;
        if (components.Count > 0) {
            obj = components.Dequeue();
        }

        // Unity's equality also treats a destroyed object as null, so a queued copy destroyed
        // elsewhere is replaced with a fresh instance.
        if (obj == null) {
            obj = Instantiate(prefab);
            // Instantiate adds a clone suffix to the name; renaming back to the prefab name lets
            // ReturnRealmComponent find the right queue from obj.name.
            obj.name = prefab.name;
        }

        obj.SetActive(true);
        return obj;
    }

    /// <summary>
    /// The key defaults to the object's name, which GetRealmComponent set to the prefab name. A
    /// queue must already exist under that key, made by an earlier GetRealmComponent, because the
    /// indexer below throws for a missing key.
    /// </summary>
    public void ReturnRealmComponent(GameObject obj, string key=null) {
        if (key == null) {
            key = obj.name;
        }

        // The object is parked under the pool container with its rotation reset and deactivated,
        // whether it ends up queued or destroyed.
        obj.transform.SetParent(poolContainer.transform);
        obj.transform.localRotation = Quaternion.identity;
        obj.SetActive(false);

        Queue<GameObject> components = realmComponentPool[key];
        if (components.Count >= COMPONENT_POOL_SIZE) {
            Destroy(obj);
        } else {
            components.Enqueue(obj);
        }
    }

    /// <summary>
    /// The tile range that objects must be in to be spawned, recomputed by RefreshRenderRange
    /// before each round of updates.
    /// </summary>
    private RealmRange renderRange;
    /// <summary>
    /// Set at the end of OnEnterRealm and cleared at the end of OnLeaveRealm, so repeated camera
    /// events neither subscribe twice nor tear down twice.
    /// </summary>
    private bool initialized = false;

    void Awake() {
        if (_instance != null && _instance != this) {
            Destroy(this.gameObject);

        } else {
            Instance = this;
            // Every camera change from navigation goes to OnCameraUpdate, which enters or leaves
            // the realm depending on the current view.
            NavigationController.Instance.ObserveCamera(OnCameraUpdate);
        }
    }

    /// <summary>
    /// Unsubscribes from the navigation and application singletons only when they still exist,
    /// since they may already be gone during teardown.
    /// </summary>
    protected override void OnDestroy() {
        if (NavigationController.Instance != null) {
            NavigationController.Instance.RemoveCameraObservation(OnCameraUpdate);
        }

        if (KrakenApplication.Instance != null) {
            KrakenApplication.Instance.OnApplicationPaused -= OnKrakenApplicationPaused;
            KrakenApplication.Instance.OnApplicationResumed -= OnKrakenApplicationResumed;
        }

        base.OnDestroy();
    }

    void Start() {
        objectsContainer.transform.position = cameraController.offset;

		KrakenApplication.Instance.OnApplicationPaused += OnKrakenApplicationPaused;
		KrakenApplication.Instance.OnApplicationResumed += OnKrakenApplicationResumed;
    }

	/// <summary>
	/// Stops the poll indicator and forgets the last poll coordinate, so the first camera update
	/// after resume polls again even if the camera did not move.
	/// </summary>
	private void OnKrakenApplicationPaused() {
		if (KrakenScreenController.Instance != null) {
			RealmLoadingIndicatorController realmLoadingIndicator = KrakenScreenController.Instance.realmLoadingIndicator;
			realmLoadingIndicator.isPolling = false;
			lastRealmCameraUpdatePollCoordinate = RealmCoordinate.Empty;
		}
	}

	/// <summary>
	/// On resume while the realm is showing, runs the full camera update to recompute the range,
	/// refresh objects and poll.
	/// </summary>
	private void OnKrakenApplicationResumed() {
		if (NavigationController.Instance != null && NavigationController.Instance.inRealmView) {
			OnCameraCoordinateUpdate();
		}
	}

    /// <summary>
    /// Render range is the smaller of two ranges: the camera range with its buffer, clipped to the
    /// map, and the fixed RENDER_RANGE moved to the camera center. With the center at (36, 42), the
    /// fixed range spans x 32 to 40 and y 39 to 50, so a zoomed-out camera still renders only that
    /// window.
    /// </summary>
    private void RefreshRenderRange() {
        // You will see a lot of coordinates being shifted here, that's because in game unit,
        // the camera's center is at (0, 0), but coordinate in realm is (36, 42) etc.
        RealmMap worldMap = Singleton<RealmStore>.Instance.currentWorldMap;
        RealmCoordinate center = cameraController.currentCenter;
        RealmRange extendedCurrentRange = RealmRange.Extend(cameraController.currentRange,
                RENDER_RANGE_BUFFER_SIDE, RENDER_RANGE_BUFFER_SIDE, RENDER_RANGE_BUFFER_BOTTOM, RENDER_RANGE_BUFFER_TOP);
        // Make sure it doesn't go beyond the map bounds
        extendedCurrentRange.Bound(0, worldMap.width - 1, 0, worldMap.height - 1);
        RealmRange setupRangeAroundCenter = RealmRange.Shift(RENDER_RANGE, center.x, center.y);
        // Now find the smallest one of both
        renderRange = RealmRange.Min(extendedCurrentRange, setupRangeAroundCenter);
    }

    /// <summary>
    /// Single entry point for camera changes from navigation; the initialized flag makes both
    /// branches safe to call repeatedly.
    /// </summary>
    public void OnCameraUpdate() {
        if (NavigationController.Instance.inRealmView) {
            OnEnterRealm();
        } else {
            OnLeaveRealm();
        }
    }

    /// <summary>
    /// Order matters here: the render range must be computed before the Update calls read it, and
    /// the observers are added only after the first pass has queued what is already in the store.
    /// </summary>
    private void OnEnterRealm() {
        if (initialized) {
            return;
        }

		gameObject.SetActive(true);
        cameraController.gameObject.SetActive(true);

		RefreshRenderRange();

        rangeController.OnRealmRangeChanged += OnCameraCoordinateUpdate;
        rangeController.OnRealmFrustumChanged += OnCameraCoordinateUpdate;
        cameraController.OnZoomCompleted += OnCameraZoomComplete;

		// Starting from the current server time means only arrived marches stamped after entering
		// the realm are queued from lastMarches.
		lastLastObjectTimestamp = Singleton<TimeSyncStore>.Instance.CurrentServerTimestamp;

        UpdateMarches();
        UpdateSites();
        UpdateSiteCanvases();
        UpdateActivities();

		var connectivityStore = Singleton<ConnectivityStore>.Instance;
		connectivityStore.Internet.Observe(OnInternetConnectivityUpdate);
		connectivityStore.Subscription.Observe(OnSubscriptionConnectivityUpdate);

		var realmStore = Singleton<RealmStore>.Instance;
		realmStore.OnResumed += OnRealmStoreResumed;
		realmStore.marches.Observe(OnMarchesUpdate);
		realmStore.sites.Observe(OnSitesUpdate);
		realmStore.activities.Observe(OnActivityUpdate);

		// Turned on before the coroutines start; each coroutine sets it back from isLoading when
		// its own queue empties.
		KrakenScreenController.Instance.realmLoadingIndicator.IsSpawning = true;

        CoroutineRunner.Instance.StartCoroutine(SpawnMarches, this);
        CoroutineRunner.Instance.StartCoroutine(SpawnSites, this);
        CoroutineRunner.Instance.StartCoroutine(SpawnSiteCanvases, this);
        CoroutineRunner.Instance.StartCoroutine(SpawnActivities, this);

		// Runs every second after a one-second delay; UpdateRealmAmbienceParams also throttles
		// itself, so the extra direct calls from store and camera events do not flood the audio
		// controller.
		InvokeRepeating("UpdateRealmAmbienceParams", 1f, 1f);

		UpdateRealm();

        initialized = true;
    }

    /// <summary>
    /// Undoes OnEnterRealm in reverse: stop the timer, drop observers, stop spawning, empty the
    /// queues, then return every controller and reset the pools.
    /// </summary>
    private void OnLeaveRealm() {
        if (!initialized) {
            return;
        }

        CancelInvoke("UpdateRealmAmbienceParams");

        rangeController.OnRealmRangeChanged -= OnCameraCoordinateUpdate;
        rangeController.OnRealmFrustumChanged -= OnCameraCoordinateUpdate;
        cameraController.OnZoomCompleted -= OnCameraZoomComplete;

		var connectivityStore = Singleton<ConnectivityStore>.Instance;
		connectivityStore.Internet.RemoveObservation(OnInternetConnectivityUpdate);
		connectivityStore.Subscription.RemoveObservation(OnSubscriptionConnectivityUpdate);

		var realmStore = Singleton<RealmStore>.Instance;
		realmStore.OnResumed -= OnRealmStoreResumed;
		realmStore.marches.RemoveObservation(OnMarchesUpdate);
		realmStore.sites.RemoveObservation(OnSitesUpdate);
		realmStore.activities.RemoveObservation(OnActivityUpdate);

        CoroutineRunner.Instance.StopCoroutine(SpawnMarches, this);
        CoroutineRunner.Instance.StopCoroutine(SpawnSites, this);
        CoroutineRunner.Instance.StopCoroutine(SpawnSiteCanvases, this);
        CoroutineRunner.Instance.StopCoroutine(SpawnActivities, this);

		KrakenScreenController.Instance.realmLoadingIndicator.IsSpawning = false;

        pendingMarches.Clear();
        pendingSites.Clear();
        pendingSiteCanvases.Clear();
        pendingActivities.Clear();

        // The predicate accepts every entry, so the whole map is emptied at once; the entries that
        // come back are deactivated with doNotRemove because they are no longer in the map, and
        // with force set.
        var marchEntries = marchControllers.Remove((entry) => { return true; });
        foreach (KeyValuePair<RealmKey, MarchController> entry in marchEntries) {
            DeactivateMarchController(entry.Key, entry.Value, doNotRemove: true, force: true);
        }

        var siteEntries = siteControllers.Remove((entry)  => { return true; });
        foreach (KeyValuePair<RealmKey, SiteController> entry in siteEntries) {
            DeactivateSiteController(entry.Key, entry.Value, doNotRemove: true, force: true);
        }

        var siteCanvasEntries = siteCanvasControllers.Remove((entry)  => { return true; });
        foreach (KeyValuePair<RealmKey, SiteCanvasController> entry in siteCanvasEntries) {
            DeactivateSiteCanvasController(entry.Key, entry.Value, doNotRemove: true, force: true);
        }

        var activityEntries = activityControllers.Remove((entry)  => { return true; });
        foreach (KeyValuePair<RealmKey, ActivityController> entry in activityEntries) {
            DeactivateActivityController(entry.Key, entry.Value, doNotRemove: true, force: true);
        }
        // Emptied separately because the deactivations above skip the per-site removal when
        // doNotRemove is set.
        activityControllersBySite.Clear();

		realmStore.ClearLastObjects();
        sitePool.Reset();
        siteCanvasPool.Reset();
        troopPool.Reset();
        cameraController.gameObject.SetActive(false);
        gameObject.SetActive(false);
        initialized = false;
    }

	/// <summary>
	/// After a store resume, all four passes run with forceRemoveNull, so controllers whose object
	/// is no longer in the store are also dropped, not only those out of range.
	/// </summary>
	private void OnRealmStoreResumed() {
		// Update controllers on realm store resume events in case we missed some
		// events.
		if (NavigationController.Instance != null && NavigationController.Instance.inRealmView) {
			UpdateMarches(true, true);
			UpdateSites(true, true);
			UpdateSiteCanvases(true, true);
			UpdateActivities(true, true);
		}
	}

    /// <summary>
    /// Runs on range or frustum change. The render range is refreshed even mid-animation so later
    /// reads use it, but objects are not touched until the translation animation ends.
    /// </summary>
    private void OnCameraCoordinateUpdate () {
		RefreshRenderRange();

        if (cameraController.IsTranslationAnimating) {
            return;
        }

		// Trigger world poll if the camera is following or it stopped withing the specified distance of a
		// camera reset position.
        bool shouldPoll = cameraController.gameObject.activeSelf && (
                cameraController.IsFollowing || cameraController.IsStoppingWithin(SPAWN_CAMERA_STOPPING_DISTANCE));

		// Split the spawning and updating calls to avoid extra propLayout computes
		UpdateMarches(shouldPoll);
		// With shouldPoll false these calls only drop controllers that left view; nothing new is
		// queued until the camera is following or nearly stopped.
		UpdateSites(shouldPoll);
		UpdateSiteCanvases(shouldPoll);
        UpdateActivities(shouldPoll);

		if (shouldPoll) {
            UpdateRealm();
        }

		// Called directly as well as by the timer; the throttle inside decides whether it does any
		// work.
		UpdateRealmAmbienceParams();
    }

	/// <summary>
	/// Same as OnCameraCoordinateUpdate but it does not wait for animation, does not check the
	/// stopping distance, and never polls.
	/// </summary>
	private void OnCameraFieldOfViewUpdate () {
		RefreshRenderRange();

        bool shouldPoll = cameraController.gameObject.activeSelf;

		UpdateMarches(shouldPoll);
		UpdateSites(shouldPoll);
		UpdateSiteCanvases(shouldPoll);
        UpdateActivities(shouldPoll);

		UpdateRealmAmbienceParams();
    }

    /// <summary>
    /// After a zoom the visible range itself is polled and subscribed, without the buffer and
    /// without comparing against the last poll coordinate.
    /// </summary>
    private void OnCameraZoomComplete() {
        var range = cameraController.currentRange;
        SingletonBehaviour<PollController>.Instance.PerformWorldPoll(range, true, false);
        SingletonBehaviour<SubscriptionController>.Instance.SubscribeSegments(range);
    }

	/// <summary>
	/// Polls and subscribes the buffered camera range once per new target coordinate. The
	/// coordinate is the current center while following, the stopping coordinate when the camera is
	/// within two tiles of stopping, and otherwise the last one, so that case never polls.
	/// </summary>
	private void UpdateRealm(bool bypassPolledSegments = true) {
        // Respond to camera movements only when it has stopped at its final destination
        // So we don't end up polling for a bunch of segments that we don't really need
        var pollCoordinate = lastRealmCameraUpdatePollCoordinate;
        if (cameraController.IsFollowing) {
            pollCoordinate = cameraController.currentCenter;
        } else if (cameraController.IsStoppingWithin(POLL_CAMERA_STOPPING_DISTANCE)) {
            pollCoordinate = cameraController.StoppingCoordinate;
        }

        var realmLoadingIdcator = KrakenScreenController.Instance.realmLoadingIndicator;
        // Skips polling when the loading indicator is missing, the camera is hidden, or the target
        // equals the last polled coordinate; the last coordinate is stored before polling so
        // nested calls do not repeat it.
        if (realmLoadingIdcator != null && cameraController.gameObject.activeSelf && pollCoordinate != lastRealmCameraUpdatePollCoordinate) {
            lastRealmCameraUpdatePollCoordinate = pollCoordinate;

			var pollRange = cameraController.bufferRange;
			if (cameraController.IsStoppingWithin(POLL_CAMERA_STOPPING_DISTANCE)) {
				var currentCenter = cameraController.currentCenter;
	            // The buffer range is centred on the current position, so it is moved by the gap
	            // to the stopping point. With the center at (36, 42) and the stop at (38, 45) it
	            // moves 2 right and 3 up to cover the destination.
	            pollRange = RealmRange.Shift(pollRange, pollCoordinate.x - currentCenter.x, pollCoordinate.y - currentCenter.y);
	        }

			SingletonBehaviour<PollController>.Instance.PerformWorldPoll(pollRange, true, false);
			SingletonBehaviour<SubscriptionController>.Instance.SubscribeSegments(pollRange);
		}
	}

	/// <summary>
	/// Once internet access comes back, UpdateRealm runs again; it still polls only when the target
	/// coordinate differs from the last polled one.
	/// </summary>
	private void OnInternetConnectivityUpdate() {
		if (Singleton<ConnectivityStore>.Instance.InternetConnected) {
			UpdateRealm(false);
		}
	}

	private void OnSubscriptionConnectivityUpdate() {
		if (Singleton<ConnectivityStore>.Instance.SubscriptionConnected) {
			UpdateRealm(false);
		}
	}

	/// <summary>
	/// Store observers: each reruns the matching pass and, through its throttle, the ambience
	/// update. Site changes refresh both sites and their canvases.
	/// </summary>
	private void OnMarchesUpdate() {
		UpdateMarches();
		UpdateRealmAmbienceParams();
	}

	private void OnSitesUpdate() {
		UpdateSites();
		UpdateSiteCanvases();
		UpdateRealmAmbienceParams();
	}

	private void OnActivityUpdate() {
		UpdateActivities();
		UpdateRealmAmbienceParams();
	}

    /// <summary>
    /// Builds march controllers from the pending set, up to three per frame, waiting for the end of
    /// each frame. Keys are collected and removed after the loop, because a HashSet cannot change
    /// while it is being enumerated.
    /// </summary>
    private IEnumerator SpawnMarches() {
        yield return new WaitForEndOfFrame();

        while (pendingMarches.Count > 0) {
            var count = 0;
            var invalidKeys = new List<RealmKey>();
            var range = renderRange;
            foreach (var key in pendingMarches) {
				var forFutureSpawn = false;
				var arrived = false;
                var march = Singleton<RealmStore>.Instance.marches.GetValueOrDefault(key);
                if (march == null) {
                    // A key missing from the live marches is looked up in lastMarches and set up
                    // as arrived.
                    march = Singleton<RealmStore>.Instance.lastMarches.GetValueOrDefault(key);
					arrived = true;
				}
                if (march != null) {
					if (march.IsInRange(range)) {
						ActivateMarchController(march, arrived);
						count++;
					} else if (march.WillPassRange(range)) {
						// A march that will cross the range but is not in it yet stays pending, so
						// the coroutine keeps checking it every frame until it enters range or is
						// dropped by UpdateMarches.
						forFutureSpawn = true;
					}
                }
                if (!forFutureSpawn) {
                    invalidKeys.Add(key);
                }
                // After the third activation the rest of the set waits for the next frame; keys
                // not reached this frame stay pending.
                if (count >= MARCH_PER_FRAME) {
                    break;
                }
            }
            foreach (var key in invalidKeys) {
                pendingMarches.Remove(key);
            }
            yield return new WaitForEndOfFrame();
        }

		// Clears the indicator only when all four queues are empty, since the other coroutines may
		// still be running.
		KrakenScreenController.Instance.realmLoadingIndicator.IsSpawning = isLoading;
    }

    /// <summary>
    /// Builds site controllers five per frame. Every key it visits is removed, whether or not it
    /// was spawned, so out-of-range or missing sites fall out of the queue.
    /// </summary>
    private IEnumerator SpawnSites() {
		var sites = Singleton<RealmStore>.Instance.sites;

        yield return new WaitForEndOfFrame();

        while (pendingSites.Count > 0) {
            var count = 0;
            var invalidKeys = new List<RealmKey>();
            var range = renderRange;
            foreach (var key in pendingSites) {
                invalidKeys.Add(key);

                Site site = null;
                if (sites.TryGetValue(key, out site)) {
                    if (site.IsInRange(range)) {
                        ActivateSiteController(site);
                        count++;
                    }
                }

                if (count >= SITE_PER_FRAME) {
                    break;
                }
            }

            foreach (var key in invalidKeys) {
                pendingSites.Remove(key);
            }

            yield return new WaitForEndOfFrame();
        }

		KrakenScreenController.Instance.realmLoadingIndicator.IsSpawning = isLoading;
    }

    /// <summary>
    /// Builds site canvases five per frame. A canvas needs its site controller, so an in-range site
    /// without one keeps its key pending until SpawnSites has built the controller.
    /// </summary>
    private IEnumerator SpawnSiteCanvases() {
		var sites = Singleton<RealmStore>.Instance.sites;

        yield return new WaitForEndOfFrame();

        while (pendingSiteCanvases.Count > 0) {
            var count = 0;
            var invalidKeys = new List<RealmKey>();
            var range = renderRange;
            foreach (var key in pendingSiteCanvases) {
				var forFutureSpawn = false;
                Site site = null;
                if (sites.TryGetValue(key, out site)) {
                    if (site.IsInRange(range)) {
                        if (siteControllers.GetValueOrNull(key) != null) {
                            ActivateSiteCanvasController(site);
                            count++;

						} else {
							forFutureSpawn = true;
						}
                    }
                }

                // Keys for missing or out-of-range sites, and for canvases just built, leave the
                // queue.
                if (!forFutureSpawn) {
                    invalidKeys.Add(key);
                }

                if (count >= SITE_CANVAS_PER_FRAME) {
                    break;
                }
            }

            foreach (var key in invalidKeys) {
                pendingSiteCanvases.Remove(key);
            }

            yield return new WaitForEndOfFrame();
        }
		
		KrakenScreenController.Instance.realmLoadingIndicator.IsSpawning = isLoading;
    }

    /// <summary>
    /// Builds activity controllers one per frame; like SpawnSites it removes every visited key.
    /// </summary>
    private IEnumerator SpawnActivities() {
		var activities = Singleton<RealmStore>.Instance.activities;

        yield return new WaitForEndOfFrame();

        while (pendingActivities.Count > 0) {
            var count = 0;
            var invalidKeys = new List<RealmKey>();
            var range = renderRange;
            foreach (var key in pendingActivities) {
                invalidKeys.Add(key);

                Activity activity = null;
                if (activities.TryGetValue(key, out activity)) {
                    if (activity.IsInRange(range)) {
                        ActivateActivityController(activity);
                        count++;
                    }
                }

                if (count >= ACTIVITY_PER_FRAME) {
                    break;
                }
            }
            foreach (var key in invalidKeys) {
                pendingActivities.Remove(key);
            }
            yield return new WaitForEndOfFrame();
        }

		KrakenScreenController.Instance.realmLoadingIndicator.IsSpawning = isLoading;
    }

    /// <summary>
    /// First drops controllers whose march will not pass the render range, except the player's own
    /// marches; marches absent from the store are kept unless forceRemoveNull is set. Then, when
    /// spawn is true, it queues live marches crossing the range and recently arrived marches inside
    /// it.
    /// </summary>
    private void UpdateMarches(bool spawn=true, bool forceRemoveNull=false) {
        var userId = UserStore.Instance.gameUser.userId;
        var marches = Singleton<RealmStore>.Instance.marches;
        var range = renderRange;

        // Now deactivate all invalid controllers
        var invalidControllers = new Dictionary<RealmKey, MarchController>();
        foreach (var entry in marchControllers) {
            var march = marches.GetValueOrDefault(entry.Key);
            var isInvalid = (march != null && !march.WillPassRange(range)
                    && march.ownerUserId != userId);
            if (forceRemoveNull) {
                isInvalid = isInvalid || (march == null);
            }
            if (isInvalid) {
                invalidControllers[entry.Key] = entry.Value;
            }
        }
        foreach (var entry in invalidControllers) {
            // force follows forceRemoveNull, so only resume-driven cleanup forces the
            // deactivation. The key also leaves the pending queue so the coroutine does not
            // rebuild it.
            DeactivateMarchController(entry.Key, entry.Value, force: forceRemoveNull);
            pendingMarches.Remove(entry.Key);
        }


        if (spawn) {
            // Add any marches that are in range but out of controllers
            foreach (var march in marches) {
                if (march.Value.WillPassRange(range) && !marchControllers.ContainsKey(march.Key)) {
                    pendingMarches.Add(march.Key);
                }
            }

            // Picks up arrived marches newer than the last seen timestamp and moves the mark
            // forward. With the mark at 100 and arrived timestamps 90, 120 and 150, the 90 entry
            // is skipped, the other two are checked against the range, and the mark becomes 150.
            var largestTimestamp = lastLastObjectTimestamp;
            foreach (var march in Singleton<RealmStore>.Instance.lastMarches) {
                if (march.Value.timestamp > lastLastObjectTimestamp) {
                    if (march.Value.timestamp > largestTimestamp) {
                        largestTimestamp = march.Value.timestamp;
                    }
                    if (march.Value.IsInRange(range) && !marchControllers.ContainsKey(march.Key)) {
                        pendingMarches.Add(march.Key);
                    }
                }
            }
            lastLastObjectTimestamp = largestTimestamp;

            // Spawn controllers for the pending marches until everything is done
            if (pendingMarches.Count > 0) {
                // The coroutine is started again whenever there is work; what CoroutineRunner does
                // if it is already running is not decided here.
                CoroutineRunner.Instance.StartCoroutine(SpawnMarches, this);
            }
        }

        // March lines are redrawn on every pass, including deactivation-only ones; spawn is passed
        // along.
        if (indicatorsController != null && indicatorsController.isActiveAndEnabled) {
            indicatorsController.UpdateMarchLines(range, objectsContainer.transform, spawn);
        }
    }

    /// <summary>
    /// Reuses the controller already mapped to this key, or takes one from the march pool and
    /// parents it with its world position kept. Setup runs in both cases, so a repeat call just
    /// refreshes it with the latest march data.
    /// </summary>
    private void ActivateMarchController(March march, bool arrived) {
        var key = march.key;

        MarchController marchController = null;
        if (!marchControllers.TryGetValue(key, out marchController)) {
            marchController = marchPool.GetObject<MarchController>();
            marchController.transform.SetParent(objectsContainer.transform, true);

            marchControllers[key] = marchController;
        }

        marchController.Setup(march, arrived);
    }

    /// <summary>
    /// The map entry is removed before the null check, so a key mapped to a null controller is
    /// still cleared. doNotRemove is for callers that already emptied the map.
    /// </summary>
    private void DeactivateMarchController(RealmKey marchKey, MarchController marchController, bool force=false, bool doNotRemove=false) {
        if (!doNotRemove) {
            RemoveMarchController(marchKey);
        }

        if (marchController == null) {
            return;
        }

        marchController.Deactivate(force);
    }

    public void RemoveMarchController(RealmKey marchKey) {
        marchControllers.Remove(marchKey);
    }

    /// <summary>
    /// Same two steps as UpdateMarches, but sites are dropped by the camera frustum rather than the
    /// render range, and new ones come from the store's sites within the render range that are also
    /// inside the frustum.
    /// </summary>
    private void UpdateSites(bool spawn=true, bool forceRemoveNull=false) {
        var userId = UserStore.Instance.gameUser.userId;
        var sites = Singleton<RealmStore>.Instance.sites;
        var range = renderRange;
        var frustum = rangeController.frustumRange;

        // Now deactivate all invalid controllers
        var invalidControllers = new Dictionary<RealmKey, SiteController>();
        foreach (var entry in siteControllers) {
            var site = sites.GetValueOrDefault(entry.Key);
            var isInvalid = (site != null && !site.IsInFrustumRange(frustum)
                    && site.ownerUserId != userId);
            if (forceRemoveNull) {
                isInvalid = isInvalid || site == null;
            }
            if (isInvalid) {
                invalidControllers[entry.Key] = entry.Value;
            }
        }
        foreach (var entry in invalidControllers) {
			DeactivateSiteController(entry.Key, entry.Value, force: forceRemoveNull);
			pendingSites.Remove(entry.Key);
        }

        if (spawn) {
            // Add any sites that are in range but out of controllers
			foreach (var site in Singleton<RealmStore>.Instance.GetSitesInRange(range)) {
                var key = site.key;
                if (site.IsInFrustumRange(frustum) && !siteControllers.ContainsKey(key)) {
                    pendingSites.Add(key);
                }
            }

            // Spawn controllers for the pending sites until everything is done
            if (pendingSites.Count > 0) {
                CoroutineRunner.Instance.StartCoroutine(SpawnSites, this);
            }
        }
    }

    /// <summary>
    /// Marks the site's tile occupied each time, so repeat setups of the same site keep the tile
    /// flagged; DeactivateSiteController clears it.
    /// </summary>
    private void ActivateSiteController(Site site) {
        var key = site.key;

        SiteController siteController = null;
        if (!siteControllers.TryGetValue(key, out siteController)) {
            siteController = sitePool.GetObject<SiteController>();
            siteController.transform.SetParent(objectsContainer.transform, true);

            siteControllers[key] = siteController;
        }

        propLayoutController.SetTileOccupied(site.x, site.y, true);

        siteController.Setup(site);
    }

    private void DeactivateSiteController(RealmKey siteKey, SiteController siteController, bool force=false, bool doNotRemove=false) {
        if (!doNotRemove) {
            RemoveSiteController(siteKey);
        }

        if (siteController == null) {
            return;
        }

        // The tile is read before Deactivate and released after it, so the prop layout always gets
        // the position of the site this controller showed.
        var siteX = siteController.site.x;
        var siteY = siteController.site.y;

        siteController.Deactivate(force);

        propLayoutController.SetTileOccupied(siteX, siteY, false);
    }

    public void RemoveSiteController(RealmKey siteKey) {
        siteControllers.Remove(siteKey);
    }

    /// <summary>
    /// Same rules as UpdateSites, with the frustum deciding which canvases are dropped, but against
    /// the canvas map, so a canvas can be queued before its site controller exists;
    /// SpawnSiteCanvases holds it until then.
    /// </summary>
    private void UpdateSiteCanvases(bool spawn=true, bool forceRemoveNull=false) {
        var userId = UserStore.Instance.gameUser.userId;
        var sites = Singleton<RealmStore>.Instance.sites;
        var range = renderRange;
        var frustum = rangeController.frustumRange;

        var invalidControllers = new Dictionary<RealmKey, SiteCanvasController>();
        foreach (var entry in siteCanvasControllers) {
            var site = sites.GetValueOrDefault(entry.Key);
            var isInvalid = (site != null && !site.IsInFrustumRange(frustum)
                    && site.ownerUserId != userId);
            if (forceRemoveNull) {
                isInvalid = isInvalid || site == null;
            }
            if (isInvalid) {
                invalidControllers[entry.Key] = entry.Value;
            }
        }
        foreach (var entry in invalidControllers) {
            DeactivateSiteCanvasController(entry.Key, entry.Value, force: forceRemoveNull);
            pendingSiteCanvases.Remove(entry.Key);
        }

        if (spawn) {
            // Add any sites that are in range but out of controllers
            foreach (var site in Singleton<RealmStore>.Instance.GetSitesInRange(range)) {
                var key = site.key;
                if (site.IsInFrustumRange(frustum) && !siteCanvasControllers.ContainsKey(key)) {
                    pendingSiteCanvases.Add(key);
                }
            }

            // Spawn controllers for the pending sites until everything is done
            if (pendingSiteCanvases.Count > 0) {
                CoroutineRunner.Instance.StartCoroutine(SpawnSiteCanvases, this);
            }
        }

    }

    /// <summary>
    /// Re-places both canvas layers over the site controller's current position. It does nothing
    /// when the site is null or when either controller is missing.
    /// </summary>
    public void UpdateSiteCanvas(Site site) {
        if (site == null) {
            return;
        }

        var key = site.key;

        SiteCanvasController siteCanvasController = null;
        SiteController siteController = null;

        if (siteControllers.TryGetValue(key, out siteController) && siteController != null &&
                siteCanvasControllers.TryGetValue(key, out siteCanvasController) && siteCanvasController != null) {
            var siteControllerTransform = siteController.transform;
            AddSiteCanvasLayer(siteControllerTransform, siteCanvasController.imageLayer.transform, imageCanvas);
            AddSiteCanvasLayer(siteControllerTransform, siteCanvasController.textLayer.transform, labelCanvas);
        }
    }

    /// <summary>
    /// Needs the site controller, because the layers copy its position. Without one it logs an
    /// error and destroys any canvas already mapped to the key.
    /// </summary>
    private void ActivateSiteCanvasController(Site site) {
        var key = site.key;

        SiteCanvasController siteCanvasController = null;
        SiteController siteController = null;

        if (!siteControllers.TryGetValue(key, out siteController)) {
            Logging.LogError("Tried to active site canvas without corresponding site controller.");
            if (siteCanvasControllers.TryGetValue(key, out siteCanvasController) && siteCanvasController != null) {
                siteCanvasController.Destroy();
            }
            return;
        }

        if (!siteCanvasControllers.TryGetValue(key, out siteCanvasController)) {
            siteCanvasController = siteCanvasPool.GetObject<SiteCanvasController>();

            // Canvases from the pool are not parented here; AddSiteCanvasLayer moves their two
            // layers into the shared canvases instead.
            siteCanvasControllers[key] = siteCanvasController;
        }

        var siteControllerTransform = siteController.transform;
        AddSiteCanvasLayer(siteControllerTransform, siteCanvasController.imageLayer.transform, imageCanvas);
        AddSiteCanvasLayer(siteControllerTransform, siteCanvasController.textLayer.transform, labelCanvas);

        siteCanvasController.Site = site;
    }

	/// <summary>
	/// Moves one layer into a shared canvas at the site's local position, turned to the camera's
	/// rotation and scaled down, then sorts it among its siblings so a later sibling, drawn on top,
	/// is lower on screen.
	/// </summary>
	private void AddSiteCanvasLayer(Transform siteTransform, Transform layerTransform, Transform canvasTransform) {
		var cameraTransform = cameraController.transform;
        layerTransform.SetParent(canvasTransform, false);
        layerTransform.localPosition = siteTransform.localPosition;
        layerTransform.localEulerAngles = cameraTransform.localEulerAngles;
        layerTransform.localScale = Vector3.one * 0.012f;

		var y = layerTransform.localPosition.y;
        // Use negative sibling index for rendering priority
        layerTransform.SetSiblingIndex(Mathf.FloorToInt(-y));

		// Takes the index of the first child lower than this layer, or the last slot when none is.
		// With siblings at y 5, 3 and 1, a layer at y 2 takes the slot of the y 1 sibling and so
		// sits just before it.
		var index = canvasTransform.childCount - 1;
		foreach (Transform child in canvasTransform) {
			var childY = child.localPosition.y;
			if (childY < y) {
				index = child.GetSiblingIndex();
				break;
			}
		}
		layerTransform.SetSiblingIndex(index);
    }

    /// <summary>
    /// Destroys the canvas controller directly; the map entry is removed first unless doNotRemove
    /// is set.
    /// </summary>
    private void DeactivateSiteCanvasController(RealmKey siteKey, SiteCanvasController siteCanvasController, bool force=false, bool doNotRemove=false) {
        if (!doNotRemove) {
            RemoveSiteCanvasController(siteKey);
        }

        if (siteCanvasController == null) {
            return;
        }

        siteCanvasController.Destroy();
    }

    public void RemoveSiteCanvasController(RealmKey siteKey) {
        siteCanvasControllers.Remove(siteKey);
    }

    /// <summary>
    /// Same two steps as UpdateSites, but the candidates come from every activity in the store,
    /// filtered only by the frustum.
    /// </summary>
    private void UpdateActivities(bool spawn=true, bool forceRemoveNull=false) {
        var userId = UserStore.Instance.gameUser.userId;
        var activities = Singleton<RealmStore>.Instance.activities;
        var range = renderRange;
        var frustum = rangeController.frustumRange;

        // Now deactivate all invalid controllers
        var invalidControllers = new Dictionary<RealmKey, ActivityController>();
        foreach (var entry in activityControllers) {
            var activity = activities.GetValueOrDefault(entry.Key);
            var isInvalid = (activity != null && !activity.IsInFrustumRange(frustum)
                    && activity.ownerUserId != userId);
            if (forceRemoveNull) {
                isInvalid = isInvalid || activity == null;
            }
            if (isInvalid) {
                invalidControllers[entry.Key] = entry.Value;
            }
        }
        foreach (var entry in invalidControllers) {
            DeactivateActivityController(entry.Key, entry.Value, force: forceRemoveNull);
            pendingActivities.Remove(entry.Key);
        }

        if (spawn) {
            // Add any activities that are in range but out of controllers
            foreach (var activity in activities) {
                if (activity.Value.IsInFrustumRange(frustum) && !activityControllers.ContainsKey(activity.Key)) {
                    pendingActivities.Add(activity.Key);
                }
            }

            // Spawn controllers for the pending activities until everything is done
            if (pendingActivities.Count > 0) {
                CoroutineRunner.Instance.StartCoroutine(SpawnActivities, this);
            }
        }
    }

    /// <summary>
    /// Only combat and resource-gathering activities get a controller, each from its own pool; any
    /// other type gets none, and the call does nothing. New controllers go into both the flat map
    /// and the per-site map.
    /// </summary>
    private void ActivateActivityController(Activity activity) {
        var key = activity.key;

        ActivityController activityController = null;
        if (!activityControllers.TryGetValue(key, out activityController)) {
            if (activity.activityType == ActivityType.COMBAT) {
                activityController = combatPool.GetObject<ActivityController>();

            } else if (activity.activityType == ActivityType.RESOURCE_GATHERING) {
                activityController = gatheringPool.GetObject<ActivityController>();
            }

            if (activityController != null) {
                activityController.transform.SetParent(objectsContainer.transform, true);

                var siteKey = activity.siteKey;

                activityControllers[key] = activityController;

                Dictionary<RealmKey, ActivityController> siteActivityControllers = null;
                if (!activityControllersBySite.TryGetValue(siteKey, out siteActivityControllers)) {
                    siteActivityControllers = new Dictionary<RealmKey, ActivityController>();
                    activityControllersBySite[siteKey] = siteActivityControllers;
                }
                siteActivityControllers[key] = activityController;
            }
        }

        if (activityController != null) {
            activityController.Setup(activity);
        }
    }

    /// <summary>
    /// The site key is read from the controller's activity so the per-site map entry goes too; with
    /// a null controller only the flat entry is removed.
    /// </summary>
    private void DeactivateActivityController(RealmKey activityKey, ActivityController activityController, bool force=false, bool doNotRemove=false) {
        if (!doNotRemove) {
            RealmKey siteKey = null;
            if (activityController != null) {
                siteKey = activityController.activity.siteKey;
            }
            RemoveActivityController(activityKey, siteKey);
        }

        if (activityController == null) {
            return;
        }

        activityController.Deactivate(force);
    }

    /// <summary>
    /// A null site key clears only the flat map. The per-site dictionary stays even when it becomes
    /// empty.
    /// </summary>
    public void RemoveActivityController(RealmKey activityKey, RealmKey activitySiteKey) {
        activityControllers.Remove(activityKey);

        Dictionary<RealmKey, ActivityController> siteActivityControllers = null;
        if (activitySiteKey != null && activityControllersBySite.TryGetValue(activitySiteKey, out siteActivityControllers)) {
            siteActivityControllers.Remove(activityKey);
        }
    }

    // Getter methods
    public MarchController GetMarchController(int objectType, int objectId) {
        return GetMarchController(RealmObject.GetObjectKey(objectType, objectId));
    }

    /// <summary>
    /// Runs a full march pass first, which may queue new marches, but those are built later by the
    /// coroutine, so a march just queued still returns null here.
    /// </summary>
    public MarchController GetMarchController(RealmKey key) {
        UpdateMarches();
        return marchControllers.GetValueOrDefault(key);
    }

    public SiteController GetSiteController(int objectType, int objectId) {
        return GetSiteController(RealmObject.GetObjectKey(objectType, objectId));
    }

    public SiteController GetSiteController(RealmKey key) {
        return siteControllers.GetValueOrDefault(key);
    }

    public SiteCanvasController GetSiteCanvasController(int objectType, int objectId) {
        return GetSiteCanvasController(RealmObject.GetObjectKey(objectType, objectId));
    }

    public SiteCanvasController GetSiteCanvasController(RealmKey key) {
        return siteCanvasControllers.GetValueOrDefault(key);
    }

    public ActivityController GetActivityController(int objectType, int objectId) {
        return GetActivityController(RealmObject.GetObjectKey(objectType, objectId));
    }

    public ActivityController GetActivityController(RealmKey key) {
        return activityControllers.GetValueOrDefault(key);
    }

    public Dictionary<RealmKey, ActivityController> GetSiteActivityControllers(int objectType, int objectId) {
        return GetSiteActivityControllers(RealmObject.GetObjectKey(objectType, objectId));
    }

    /// <summary>
    /// Returns the per-site map as stored, not a copy, so callers see later changes and must not
    /// change it.
    /// </summary>
    public Dictionary<RealmKey, ActivityController> GetSiteActivityControllers(RealmKey key) {
        return activityControllersBySite.GetValueOrDefault(key);
    }

    // Get the appropriate obect pool to spawn the gathering animation component for the given reward
    // This method will return null for non gatherable/supported rewards
    public ObjectPool GetObjectPoolForReward(Reward.Type rewardType, int rewardId) {
        ObjectPool pool = null;
        switch (rewardType) {
            case Reward.Type.JEWEL:
                pool = jewelGatheringAnimationPool;
                break;
            case Reward.Type.RESOURCE:
                if (rewardId == 1) {
                    pool = goldGatheringAnimationPool;
                } else if (rewardId == 2) {
                    pool = foodGatheringAnimationPool;
                } else if (rewardId == 3) {
                    pool = oreGatheringAnimationPool;
                }
                break;
            default:
                break;
        }
        return pool;
    }

	/// <summary>
	/// Reused each ambience update to count tiles per biome name in the sampled square.
	/// </summary>
	private Dictionary<string, int> realmTileCounts = new Dictionary<string, int>();
	/// <summary>
	/// Tile names listed here are counted under their replacement name.
	/// </summary>
	private Dictionary<string, string> legacyRealmTileNameMapping = new Dictionary<string, string>() {
		{"badlands", "desert"},
	};
	/// <summary>
	/// Throttled ambience update. It skips while the store menu is open or the interval has not
	/// passed, counts tile types in a square around the camera, checks the player's marches and
	/// combats in the render range, and sends shares and flags to the audio controller.
	/// </summary>
	private void UpdateRealmAmbienceParams() {
        if (KrakenScreenController.Instance.IsMenuActive<StoreMenuController>() ||
            Time.time - lastAmbienceUpdateTime < BackgroundAudioSequenceController.PARAMETER_UPDATE_INTERVAL) {
            return;
        }
        lastAmbienceUpdateTime = Time.time;

		var map = Singleton<RealmStore>.Instance.currentWorldMap;

		// Count tile types within rectangular bounds around camera center, not using
		// renderRange which is specific to rendering
		var cameraCoord = cameraController.currentCenter;
		// The square is clipped to the map. At center (1, 10) on a map 50 wide, x runs 0 to 4 and
		// y 7 to 13, giving 35 tiles and not 49, and every share below is divided by 35.
		int minX = Mathf.Max(cameraCoord.x - AMBIENCE_RADIUS, 0);
		int maxX = Mathf.Min(cameraCoord.x + AMBIENCE_RADIUS, map.width - 1);
		int minY = Mathf.Max(cameraCoord.y - AMBIENCE_RADIUS, 0);
		int maxY = Mathf.Min(cameraCoord.y + AMBIENCE_RADIUS, map.height - 1);

		realmTileCounts.Clear();
		// Every biome of the current world starts at zero so the increment below has an entry; a
		// tile name, after renaming, must be one of these keys.
		foreach (var biomeKey in Singleton<RealmStore>.Instance.CurrentWorld.biomes.Keys) {
			realmTileCounts[biomeKey] = 0;
		}

		for (int y = minY; y <= maxY; y++) {
			for (int x = minX; x <= maxX; x++) {
				var key = map.GetTileData(x, y).tileType.name;
				string newKey;
				if (legacyRealmTileNameMapping.TryGetValue(key, out newKey)) {
					key = newKey;
				}
				realmTileCounts[key]++;
			}
		}

		float realmTileTotalCount = 0;
		foreach (var count in realmTileCounts.Values) {
			realmTileTotalCount += count;
		}

		var userId = UserStore.Instance.gameUser.userId;
		var serverTime = Singleton<TimeSyncStore>.Instance.CurrentServerTime;
		var marchAttackToWorld = false;
		var marchReinforceToWorld = false;
		// Only the player's offensive-static and defensive marches in the render range count. One
		// that has not yet reached its destination and targets a wilderness object whose id equals
		// the user id sets the reinforce flag and skips the attack check; otherwise one whose
		// source time has passed sets the attack flag.
		foreach (var march in Singleton<RealmStore>.Instance.marches.Values) {
			if (march.OwnedByMe && march.IsInRange(renderRange) &&
					(march.marchType == MarchType.USER_OFFENSIVE_STATIC ||
					march.marchType == MarchType.USER_DEFENSIVE)) {
				if (serverTime <= march.DestinationDateTime &&
						march.destinationSiteObjectType == (int)ObjectType.WILDERNESS &&
						march.destinationSiteObjectId == userId) {
					marchReinforceToWorld = true;
					continue;
				}
				if (march.SourceDateTime <= serverTime) {
					marchAttackToWorld = true;
				}
			}
		}

		var combatInProgress = false;
		// A combat counts only while server time is between its scheduled or start time and its
		// end time, both ends included; the first match ends the search.
		foreach (var activity in Singleton<RealmStore>.Instance.activities.Values) {
			if (activity.activityType == ActivityType.COMBAT &&
					activity.OwnedByMe && activity.IsInRange(renderRange)) {
				if (activity.ScheduledOrStartDateTime <= serverTime && serverTime <= activity.EndDateTime) {
					combatInProgress = true;
					break;
				}
			}
		}

		// Each biome is passed as its share of the counted tiles, each between 0 and 1, read by
		// fixed biome names.
		SingletonBehaviour<BackgroundAudioStateController>.Instance.SetAmbienceRealmParams(
			realmTileCounts["water"] / realmTileTotalCount,
			realmTileCounts["beach"] / realmTileTotalCount,
			realmTileCounts["lava"] / realmTileTotalCount,
			realmTileCounts["Badlands"] / realmTileTotalCount,
			realmTileCounts["Grasslands"] / realmTileTotalCount,
			realmTileCounts["Swamp"] / realmTileTotalCount,
			realmTileCounts["Ice"] / realmTileTotalCount,
			marchAttackToWorld,
			marchReinforceToWorld,
			combatInProgress);

		SingletonBehaviour<BackgroundAudioStateController>.Instance.UpdateRealmState(
			combatInProgress,
			marchAttackToWorld,
			marchReinforceToWorld);
    }

    /// <summary>
    /// These three draw straight from their pools; how callers return the objects is not handled in
    /// this class.
    /// </summary>
    public RealmCharacterController InstantiateRealmCharacter() {
        return characterPool.GetObject<RealmCharacterController>();
    }

    public RealmDragonController InstantiateRealmDragon() {
        return dragonPool.GetObject<RealmDragonController>();
    }

    public RealmTroopController InstantiateRealmTroop() {
        return troopPool.GetObject<RealmTroopController>();
    }

    /// <summary>
    /// True while any of the four queues still holds a key; each spawn coroutine writes it to the
    /// loading indicator when it finishes.
    /// </summary>
    private bool isLoading {
        get {
            return pendingMarches.Count + pendingSites.Count + pendingSiteCanvases.Count + pendingActivities.Count > 0;
        }
    }
}
