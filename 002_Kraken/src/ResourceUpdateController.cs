/*
 * Runs two resource flows on a singleton component. A coroutine ticks passive production into
 * ResourceStore.serverResources at a rate derived in OnLandUpdate from land buildings and
 * production attributes, notifying per-type passive observers on each change. Taps go through
 * CreateResource, which adds a per-tap amount to ResourceStore.modifiedResourceAmounts, notifies
 * creation observers and schedules a timed sync. SyncCreatedResources sends the accumulated count
 * and amounts to the server, lets only one request run at a time by queueing callers' callbacks,
 * and on success subtracts just what that request carried. Awake must run before any observer
 * call, since it creates a listener set for every ResourceType.
 */
using JALMELIO.Utility;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ResourceUpdateController : SingletonBehaviour<ResourceUpdateController>
{
    // ----------------------------------------------------------
    // Delegates
    // ----------------------------------------------------------

    public delegate void PassiveResourceCallback(ResourceType resourceType, float timeDelta);
    /// <summary>
    /// Invoked once per tap that CreateResource accepts, with the tapped resource type.
    /// </summary>
    public delegate void ResourceCreationCallback(ResourceType resourceType);

    // ----------------------------------------------------------
    // Serialized variables
    // ----------------------------------------------------------

    [Header("Resource Creation Limitations")]

    public int passiveTicksPerSecondMax = 2;


    // ----------------------------------------------------------
    // Private variables
    // ----------------------------------------------------------

    private Dictionary<ResourceType, HashSet<ResourceCreationCallback>> resourceCreationListeners;
    /// <summary>
    /// True from the first accepted tap until a sync resets it, so only one timed sync is scheduled
    /// per batch of taps.
    /// </summary>
    private bool pendingSync;
    /// <summary>
    /// Taps accepted but not yet confirmed by a successful sync; sent as the creation count and
    /// reduced on success.
    /// </summary>
    private int currentCreations;

    private Dictionary<ResourceType, HashSet<PassiveResourceCallback>> passiveResourceListeners;
    /// <summary>
    /// Guards against starting a second copy of ResourceUpdateCoroutine from OnEnable or
    /// OnLandUpdate.
    /// </summary>
    private bool coroutineRunning;
    /// <summary>
    /// Time of the last production tick; zero means the coroutine has never run, and later restarts
    /// keep the old value.
    /// </summary>
    private float previousUpdateTime;
    /// <summary>
    /// True while a create-resource request is in flight; further sync calls are queued instead of
    /// sent.
    /// </summary>
    private bool isSyncingResources;

    /// <summary>
    /// Delay of the tick now waiting, reported to passive observers; nextTickDelay can change
    /// mid-wait through OnLandUpdate.
    /// </summary>
    private float currentTickDelay = 1f;
    private float nextTickDelay = 1f;


    /// <summary>
    /// Success and failure callbacks from sync calls made while a request was in flight, replayed
    /// in order one per finished request.
    /// </summary>
    private Queue<JALMELIO.Tuple<RemoteSuccessCallback<JObject>, RemoteFailureCallback<JObject>>> syncCreatedResourcesQueue = new Queue<JALMELIO.Tuple<RemoteSuccessCallback<JObject>, RemoteFailureCallback<JObject>>>();

    // ----------------------------------------------------------
    // MonoBehaviour Methods
    // ----------------------------------------------------------

    private void Awake()
    {
        // Singleton boilerplate

        if (SingletonBehaviour<ResourceUpdateController>._instance != null && SingletonBehaviour<ResourceUpdateController>._instance != this)
        {
            // Destroy the object if it's already present
            Destroy(gameObject);
            // Returning here keeps a duplicate from subscribing to land updates or replacing the
            // registered instance.
            return;
        }

        // Initialization
        resourceCreationListeners = new Dictionary<ResourceType, HashSet<ResourceCreationCallback>>(new ResourceTypeEqualityComparer());
        passiveResourceListeners = new Dictionary<ResourceType, HashSet<PassiveResourceCallback>>(new ResourceTypeEqualityComparer());

        // Every enum value gets an empty set, so the observe, remove and notify methods can index
        // by type without a missing-key check.
        foreach (ResourceType resourceType in Enum.GetValues(typeof(ResourceType)))
        {
            resourceCreationListeners[resourceType] = new HashSet<ResourceCreationCallback>();
            passiveResourceListeners[resourceType] = new HashSet<PassiveResourceCallback>();
        }

        // Subscribes to the value change event for land building changes
        Singleton<LandStore>.Instance.lands.Observe(OnLandUpdate);
        // Runs once immediately so the tick delay and coroutine state match the current lands
        // before any change arrives.
        OnLandUpdate();

        // Singleton boilerplate
        SingletonBehaviour<ResourceUpdateController>.Instance = this;
    }

    void Start()
    {
        // Pausing flushes unsynced taps through OnApplicationPaused.
        KrakenApplication.Instance.OnApplicationPaused += OnApplicationPaused;
    }

    private void OnEnable()
    {
        // OnEnable can run after OnLandUpdate has already started the coroutine; this avoids
        // running two production loops.
        if (!coroutineRunning)
        {
            StartCoroutine(ResourceUpdateCoroutine());
        }
    }

    void OnDisable()
    {
        // Unity stops coroutines when the component is disabled, so the flag is cleared to let
        // OnEnable restart the loop.
        StopAllCoroutines();
        coroutineRunning = false;
    }

    // ----------------------------------------------------------
    // Public Methods - Passive resource update
    // ----------------------------------------------------------

    public void ObservePassiveResources(ResourceType resourceType, PassiveResourceCallback callback)
    {
        passiveResourceListeners[resourceType].Add(callback);
    }

    public void RemovePassiveResourceObservation(ResourceType resourceType, PassiveResourceCallback callback)
    {
        passiveResourceListeners[resourceType].Remove(callback);
    }

    public void NotifyPassiveResourceObservers(ResourceType resourceType, float timeDelta)
    {
        if (passiveResourceListeners[resourceType].Count > 0)
        {
            // Callbacks run on an array copy, so an observer may add or remove observations during
            // notification without breaking the loop.
            PassiveResourceCallback[] callbacks = new PassiveResourceCallback[passiveResourceListeners[resourceType].Count];
            passiveResourceListeners[resourceType].CopyTo(callbacks, 0);

            for (int i = 0; i < callbacks.Length; i++)
            {
                callbacks[i](resourceType, timeDelta);
            }
        }
    }

    public void ClearPassiveResourceObservation()
    {
        // Sets are emptied rather than removed, keeping a key for every ResourceType.
        foreach (ResourceType resourceType in Enum.GetValues(typeof(ResourceType)))
        {
            passiveResourceListeners[resourceType].Clear();
        }
    }

    // ----------------------------------------------------------
    // Private Methods - Passive resource update
    // ----------------------------------------------------------

    public void OnLandUpdate()
    {
        // Ends up as the largest production attribute queried, and only counts when at least one
        // land has a building whose level stats are found; with none it stays 0 and production
        // stops.
        float maxProduction = 0f;
        foreach (Land land in Singleton<LandStore>.Instance.lands.Values)
        {
            if (land != null && land.userBuilding != null)
            {
                Building building = null;
                BuildingStats buildingStats = null;

                if (!Singleton<TechTreeStore>.Instance.techTree.buildings.TryGetValue(land.userBuilding.levelRegenUnitId, out building))
                {
                    Logging.LogError("ResourceUpdateController: Building id {0} doesn't exist", land.userBuilding.levelRegenUnitId);
                }
                else if (!building.stats.TryGetValue(land.userBuilding.level, out buildingStats))
                {
                    Logging.LogError("ResourceUpdateController: Building id {0} doesn't have stats for level", land.userBuilding.levelRegenUnitId, land.userBuilding.level);
                }
                else if (buildingStats != null)
                {
                    foreach (ResourceType resourceType in Enum.GetValues(typeof(ResourceType)))
                    {
                        AttributeStore attributeStore = Singleton<AttributeStore>.Instance;
                        // Builds the attribute name from the numeric resource type, so each
                        // ResourceType is matched by its integer value.
                        var attributeType = attributeStore.ParseAttributeType("RES{0}_PRODUCTION", (int)resourceType);

                        // Check for changes to resource production
                        float currentProduction = attributeStore.Query(attributeType, 0f);
                        maxProduction = Mathf.Max(maxProduction, currentProduction);
                    }
                }
            }
        }

        // Update the server time delta for passive resources
        if (maxProduction > 0)
        {
            // The tick rate is the production rate capped at passiveTicksPerSecondMax; with the
            // default cap 2, a max production of 5 gives a 0.5 s delay and 0.5 gives 2 s.
            nextTickDelay = 1 / Mathf.Min(maxProduction, passiveTicksPerSecondMax);

            if (!coroutineRunning)
            {
                StartCoroutine(ResourceUpdateCoroutine());
            }
        }
        else
        {
            // Stop updating
            StopAllCoroutines();
            // Clearing the flag lets a later land update with production above 0 start the loop
            // again.
            coroutineRunning = false;
        }
    }

    IEnumerator ResourceUpdateCoroutine()
    {
        coroutineRunning = true;
        ResourceStore resourceStore = Singleton<ResourceStore>.Instance;

        // Only the first start seeds the time; after a stop and restart the first delta also
        // covers the stopped span.
        if (previousUpdateTime == 0f)
        {
            previousUpdateTime = Time.time;
        }

        while (true)
        {
            currentTickDelay = nextTickDelay;
            yield return new WaitForSeconds(nextTickDelay);

            // Don't generate passive resources while production is interrupted
            if (!resourceStore.productionInterrupted)
            {
                // Actual elapsed time since the last productive tick, so amounts track real time
                // even if the tick delay changed.
                float deltaTime = Time.time - previousUpdateTime;
                previousUpdateTime = Time.time;

                resourceStore.displayedResources.BeginTransaction();

                // Keys are copied first because serverResources is assigned into inside the loop.
                List<int> resourceIds = new List<int>(resourceStore.serverResources.Keys);
                for (int i = 0; i < resourceIds.Count; i++)
                {

                    int resourceId = resourceIds[i];

                    // Resources are no longer produced once the player reaches their res cap
                    Resource displayedResource = resourceStore.displayedResources[resourceId];
                    // The cap check reads displayedResources, while the new amount below is
                    // computed from serverResources.
                    if (displayedResource.productionCap != null && displayedResource.amount >= displayedResource.productionCap.Value)
                    {
                        continue;
                    }

                    Resource resource = resourceStore.serverResources[resourceId];
                    // For example, amount 10, rate 2 and deltaTime 0.5 give 11; a productionCap of
                    // 10.5 would clamp it to 10.5, then cap clamps again.
                    float newAmount = resource.amount + resource.rate * deltaTime;

                    // Production cap
                    if (resource.productionCap != null)
                    {
                        newAmount = Mathf.Min(newAmount, resource.productionCap.Value);
                    }

                    // Capacity cap
                    if (resource.cap != null)
                    {
                        newAmount = Mathf.Min(newAmount, resource.cap.Value);
                    }

                    // Observers hear only about resources whose amount actually moved, so capped
                    // resources raise no notification.
                    if (resource.amount != newAmount)
                    {
                        // The stored resource is replaced by an altered deep copy rather than
                        // edited in place.
                        Resource updatedResource = Resource.DeepCopy(resource);
                        updatedResource.amount = newAmount;

                        resourceStore.serverResources[resourceId] = updatedResource;

                        // Observers receive the tick delay, not deltaTime.
                        NotifyPassiveResourceObservers((ResourceType)resourceId, currentTickDelay);
                    }
                }

                resourceStore.displayedResources.CommitTransaction(false);
            }
            else
            {
                // Reset the update time so the passive mana counts don't restart when resuming production
                previousUpdateTime = Time.time;
            }
        }
    }

    // ----------------------------------------------------------
    // Public Methods - Resource Creation
    // ----------------------------------------------------------

    public void ObserveResourceCreations(ResourceType resourceType, ResourceCreationCallback callback)
    {
        resourceCreationListeners[resourceType].Add(callback);
    }

    public void RemoveResourceCreationObservation(ResourceType resourceType, ResourceCreationCallback callback)
    {
        resourceCreationListeners[resourceType].Remove(callback);
    }

    public void NotifyResourceCreationObservers(ResourceType resourceType)
    {
        if (resourceCreationListeners[resourceType].Count > 0)
        {
            ResourceCreationCallback[] callbacks = new ResourceCreationCallback[resourceCreationListeners[resourceType].Count];
            resourceCreationListeners[resourceType].CopyTo(callbacks, 0);
            for (int i = 0; i < callbacks.Length; ++i)
            {
                callbacks[i](resourceType);
            }
        }
    }

    public void ClearResourceCreationObservation()
    {
        foreach (ResourceType resourceType in Enum.GetValues(typeof(ResourceType)))
        {
            resourceCreationListeners[resourceType].Clear();
        }
    }

    public void CreateResource(ResourceType resourceType)
    {
        // Taps are ignored once the unsynced count is above the store's maxCreationsPerSync; the
        // count only drops after a successful sync.
        if (currentCreations > Singleton<ResourceStore>.Instance.maxCreationsPerSync)
        {
            return;
        }

        AttributeStore attributeStore = Singleton<AttributeStore>.Instance;
        var attributeType = attributeStore.ParseAttributeType("RES{0}_PER_TAP", (int)resourceType);

        // Attributes are in %, convert to decimal form
        float resourcePerTap = attributeStore.Query(attributeType, 0f) / 100;

        // The attribute is in percent, so 150 becomes 1.5 per tap; a type with no or zero
        // attribute yields 0 and is ignored here.
        if (resourcePerTap <= 0)
        {
            return;
        }

        if (Singleton<ResourceStore>.Instance.modifiedResourceAmounts.ContainsKey((int) resourceType))
        {
            resourcePerTap += Singleton<ResourceStore>.Instance.modifiedResourceAmounts[(int) resourceType];
        }

        // Amounts accumulate per type until a sync subtracts what it sent, e.g. three taps at 1.5
        // store 4.5.
        Singleton<ResourceStore>.Instance.modifiedResourceAmounts[(int) resourceType] = resourcePerTap;

        currentCreations++;
        NotifyResourceCreationObservers(resourceType);

        // The first tap of a batch starts the timer and later taps ride on it, so a sync fires at
        // most maxCreationSyncPeriod after that first tap.
        if (!pendingSync)
        {
            pendingSync = true;
            Invoke("ScheduledSyncCreatedResources", KrakenConfig.Instance.maxCreationSyncPeriod);
        }
    }

    // Called by Invoke in CreateResource
    private void ScheduledSyncCreatedResources()
    {
        // Invoke and CancelInvoke refer to this method by its name string, so renaming it breaks
        // scheduling.
        SyncCreatedResources();
    }

    // ----------------------------------------------------------
    // Public Methods - Server Sync
    // ----------------------------------------------------------

    public void SyncCreatedResources(RemoteSuccessCallback<JObject> success = null, RemoteFailureCallback<JObject> failure = null, bool resetScheduledSync = true)
    {
        // An explicit sync covers the taps the timer would have sent, so the timer is cancelled
        // and the next tap may schedule a new one.
        if (resetScheduledSync)
        {
            pendingSync = false;
            CancelInvoke("ScheduledSyncCreatedResources");
        }

        if (currentCreations > 0)
        {
            // Queued calls keep only their callbacks; when replayed they send whatever has
            // accumulated by then.
            if (isSyncingResources)
            {
                syncCreatedResourcesQueue.Enqueue(new JALMELIO.Tuple<RemoteSuccessCallback<JObject>, RemoteFailureCallback<JObject>>(success, failure));
                return;
            }

            isSyncingResources = true;

            // Make copies so that only the amounts sent in this request are subtracted on success.
            // Assume that currentCreations won't be changed because of callbacks and don't make a copy of that.
            Dictionary<int, float> modifiedResourceAmountsCopy = new Dictionary<int, float>(Singleton<ResourceStore>.Instance.modifiedResourceAmounts);
            // Snapshots taken before sending, so taps made while the request is in flight stay for
            // the next sync.
            int currentCreationsCopy = currentCreations;

            ResourceManager.CreateResource(currentCreations, Singleton<ResourceStore>.Instance.modifiedResourceAmounts.BackingDictionary(),
                new RemoteSuccessCallback<JObject>((JObject data) =>
                {
                    isSyncingResources = false;
                    // For example, 5 taps sent and 2 made during the request leave
                    // currentCreations at 2.
                    currentCreations -= currentCreationsCopy;

                    foreach (int key in modifiedResourceAmountsCopy.Keys)
                    {
                        // Only positive amounts are subtracted; keys added after the snapshot are
                        // untouched.
                        if (modifiedResourceAmountsCopy[key] > 0)
                        {
                            Singleton<ResourceStore>.Instance.modifiedResourceAmounts[key] -= modifiedResourceAmountsCopy[key];
                            if (Singleton<ResourceStore>.Instance.modifiedResourceAmounts[key] < 0)
                            {
                                Logging.LogError("Modified resource amounts for resource type {0} is less than zero: {1}", key, Singleton<ResourceStore>.Instance.modifiedResourceAmounts[key]);
                            }
                        }
                    }

                    // Call callback last so it sees the updated amounts.
                    if (success != null)
                    {
                        success(data);
                    }

                    // Each finished request pulls at most one queued call, which itself continues
                    // the chain.
                    ProcessNextSyncCreatedResources();
                }),
                KrakenUtility.GetDefaultFailureCallback(null, new Action<JObject, string>((JObject data, string message) =>
                {
                    // Nothing is subtracted on failure, so the count and amounts are sent again
                    // with the next sync.
                    isSyncingResources = false;
                    Logging.LogError("Error when syncing created resources: {0}", message);
                    if (failure != null)
                    {
                        failure(data, message);
                    }
                    ProcessNextSyncCreatedResources();
                })),
                true);
        }
        else
        {
            // With nothing to send, success is reported with null data and no request is made.
            if (success != null)
            {
                success(null);
            }

            ProcessNextSyncCreatedResources();
        }
    }

    private void ProcessNextSyncCreatedResources()
    {
        // A replayed call either sends a request, whose callbacks continue the chain, or finishes
        // at once and recurses here, so the queue drains in order.
        if (syncCreatedResourcesQueue.Count > 0)
        {
            JALMELIO.Tuple<RemoteSuccessCallback<JObject>, RemoteFailureCallback<JObject>> queuedCallbacks = syncCreatedResourcesQueue.Dequeue();
            SyncCreatedResources(queuedCallbacks.First, queuedCallbacks.Second, true);
        }
    }

    private void OnApplicationPaused()
    {
        // Flushes pending taps when the app pauses; with none, nothing is sent and any queued
        // callbacks stay queued.
        if (currentCreations > 0)
        {
            SyncCreatedResources();
        }
    }
}
