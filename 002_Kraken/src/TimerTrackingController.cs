/*
 * Keeps one tracker object per timed game entity, grouped by timer type and keyed by an integer
 * id, in observable dictionaries that other code can watch. On wake it subscribes to the data
 * stores, and their changes run handlers that drop trackers whose entity is gone, update or create
 * trackers from the current models, and wrap the work in a transaction that is committed at the
 * end. Realm marches and activities arrive as diffs; their trackers are pruned when the realm
 * store pauses and rebuilt when it resumes. LateUpdate, at most once per second of client time,
 * notifies tick observers and runs callbacks scheduled for a time. Application pause disables the
 * component, and resume rechecks every tracker's state before enabling it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALMELIO.Extension;
using JALMELIO.Observation;
using JALMELIO.Utility;
using Kraken;
using Kraken.Timer;
using UnityEngine;

/// <summary>
/// Singleton for managing arbitrary timer
/// instances pulled from model data.
/// 
/// Example:
/// TimerTrackingController.Instance.GetTracker(TimerType.TRAINING, trooptrainingId)
/// </summary>
public class TimerTrackingController : SingletonBehaviour<TimerTrackingController>
{
    /// <summary>
    /// Pairs a callback with the exact DateTime used as its bucket key in scheduledCallbacks;
    /// CancelScheduledCallback finds the bucket through callbackExecuteDateTime, so that field must
    /// not change while the callback is scheduled.
    /// </summary>
    public class ScheduledCallback
    {
        public TimerScheduledCallback callback;
        public DateTime callbackExecuteDateTime;

        public ScheduledCallback(TimerScheduledCallback callback, DateTime callbackExecuteDateTime)
        {
            this.callback = callback;
            this.callbackExecuteDateTime = callbackExecuteDateTime;
        }
    }

    #region Encoding

    /// <summary>
    /// Maps timer types to the unfolding step that gates them; IsTrackerUnfolded treats any type
    /// absent from this table as unfolded. Several timer types can share one step, as the quest and
    /// hero entries do.
    /// </summary>
    public static readonly Dictionary<TimerType, UnfoldingStep> timerUnfolding = new Dictionary<TimerType, UnfoldingStep>(new TimerTypeEqualityComparer())
    {
        { TimerType.RESEARCH, UnfoldingStep.RESEARCH },
        { TimerType.TRAINING, UnfoldingStep.TRAINING },
        { TimerType.HEALING, UnfoldingStep.HEALING },
        { TimerType.CHEST_UNLOCKING, UnfoldingStep.CHEST },
        { TimerType.QUESTING_CLAN_TIMER_QUEST_ACTIVE, UnfoldingStep.GROUP },
        { TimerType.QUESTING_CITY_TIMER_QUEST_REFRESH, UnfoldingStep.TIMER_QUEST },
        { TimerType.QUESTING_CLAN_DURATION_QUEST_ACTIVE, UnfoldingStep.GROUP },
        { TimerType.QUESTING_CITY_DURATION_QUEST_REFRESH, UnfoldingStep.TIMER_QUEST },
        { TimerType.CRAFTING, UnfoldingStep.HERO },
        { TimerType.HERO_TIER, UnfoldingStep.HERO },
        { TimerType.HERO_RANK, UnfoldingStep.HERO },
    };

    /// <summary>
    /// Each march type maps to a distinct timer type, so the inverse built in Awake (timerToMarch)
    /// is exact. A march whose type is not listed here gets no march tracker.
    /// </summary>
    public static readonly Dictionary<MarchType, TimerType> marchToTimer = new Dictionary<MarchType, TimerType>(new MarchTypeEqualityComparer())
    {
        { MarchType.USER_OFFENSIVE_STATIC, TimerType.REALM_MARCH_OFFENSIVE },
        { MarchType.USER_DEFENSIVE, TimerType.REALM_MARCH_DEFENSIVE },
        { MarchType.USER_SCOUTING, TimerType.REALM_MARCH_SCOUTING },
        { MarchType.USER_CASTING, TimerType.REALM_MARCH_CASTING },
        { MarchType.USER_RESOURCE, TimerType.REALM_MARCH_RESOURCE },
        { MarchType.USER_GATHERING, TimerType.REALM_MARCH_GATHERING },
        { MarchType.USER_RALLY_JOIN, TimerType.REALM_MARCH_RALLY_JOIN },
    };
    /// <summary>
    /// Each activity type maps to a distinct timer type; Awake builds the exact inverse in
    /// timerToActivity, and unlisted activity types get no tracker.
    /// </summary>
    public static readonly Dictionary<ActivityType, TimerType> activityToTimer = new Dictionary<ActivityType, TimerType>(new ActivityTypeEqualityComparer())
    {
        { ActivityType.COMBAT, TimerType.REALM_ACTIVITY_COMBAT },
        { ActivityType.RESOURCE_GATHERING, TimerType.REALM_ACTIVITY_RESOURCE_GATHERING },
        { ActivityType.OFFENSIVE_REINFORCE, TimerType.REALM_ACTIVITY_OFFENSIVE_REINFORCE },
        { ActivityType.DEFENSIVE_REINFORCE, TimerType.REALM_ACTIVITY_DEFENSIVE_REINFORCE },
    };

    /// <summary>
    /// One observable dictionary per timer type, from tracker id to tracker. Awake adds an entry
    /// for every TimerType value, so indexing timers[type] with any defined type does not throw.
    /// </summary>
    public readonly Dictionary<TimerType, ObservableDictionary<int, AbstractTimerTracker>> timers =
        new Dictionary<TimerType, ObservableDictionary<int, AbstractTimerTracker>>(new TimerTypeEqualityComparer());
    /// <summary>
    /// Last availability seen per type; a missing entry means UpdateTrackerAvailability has not run
    /// for that type yet.
    /// </summary>
    private readonly Dictionary<TimerType, bool> timerAvailability =
        new Dictionary<TimerType, bool>(new TimerTypeEqualityComparer());
    public readonly Dictionary<TimerType, MarchType> timerToMarch = new Dictionary<TimerType, MarchType>(new TimerTypeEqualityComparer());
    public readonly Dictionary<TimerType, ActivityType> timerToActivity = new Dictionary<TimerType, ActivityType>(new TimerTypeEqualityComparer());
    /// <summary>
    /// Hold every march and every activity timer dictionary respectively, so one begin/commit pair
    /// spans all of them during diff handling and realm pause/resume.
    /// </summary>
    private readonly AggregatedTransactional marchTrx = new AggregatedTransactional();
    private readonly AggregatedTransactional activityTrx = new AggregatedTransactional();

    /// <summary>
    /// Reusable scratch buffers for ExecuteScheduledCallbacks; iterating copies lets callbacks
    /// schedule or cancel entries without modifying the collections being enumerated, which would
    /// throw.
    /// </summary>
    private static readonly SortedDictionary<DateTime, HashSet<ScheduledCallback>> _scheduledCallbacksCopy = new SortedDictionary<DateTime, HashSet<ScheduledCallback>>();
    private static readonly HashSet<ScheduledCallback> _callbacksCopy = new HashSet<ScheduledCallback>();
    /// <summary>
    /// Sorted by execute time so First() is the earliest bucket; callbacks due at the same instant
    /// share one HashSet.
    /// </summary>
    private readonly SortedDictionary<DateTime, HashSet<ScheduledCallback>> scheduledCallbacks = new SortedDictionary<DateTime, HashSet<ScheduledCallback>>();

    /// <summary>
    /// Starting at MinValue makes the first LateUpdate tick at once, because the difference from
    /// any real time exceeds one second.
    /// </summary>
    private DateTime lastTickTime = DateTime.MinValue;
    private SimpleObservable tickObservable = new SimpleObservable();
    #endregion

    #region Singleton

    private void Awake()
    {
        // A second instance destroys its own GameObject and returns before touching Instance or
        // subscribing to any store.
        if (_instance != null && _instance != this)
        {
            Logging.LogError(String.Format("{0}: Second instance awoken - destroying", Logging.GetLogPrefix(this)));
            Destroy(gameObject);
            return;
        }

        Instance = this;

        // Filling every type first is required: the mapping loops below and every handler index
        // timers[type] directly.
        foreach (TimerType timerType in Enum.GetValues(typeof(TimerType)))
        {
            timers.Add(timerType, new ObservableDictionary<int, AbstractTimerTracker>());
        }

        // Builds the reverse lookup and registers each march dictionary with marchTrx; the
        // activity loop below does the same for activityTrx.
        foreach (KeyValuePair<MarchType, TimerType> mapping in marchToTimer)
        {
            timerToMarch[mapping.Value] = mapping.Key;
            marchTrx.Add(timers[mapping.Value]);
        }
        foreach (KeyValuePair<ActivityType, TimerType> mapping in activityToTimer)
        {
            timerToActivity[mapping.Value] = mapping.Key;
            activityTrx.Add(timers[mapping.Value]);
        }

        // Both the research list and the user requirements run the research handler, so a change
        // in either rebuilds research trackers.
        Singleton<RequirementStore>.Instance.researches.Observe(OnResearchUpdate);
        Singleton<RequirementStore>.Instance.userRequirements.Observe(OnResearchUpdate);

        Singleton<LandStore>.Instance.lands.Observe(OnLandUpdate);

        // cityTroops is observed by both the training and the healing handler, so a change to it
        // refreshes both timer types.
        Singleton<TroopStore>.Instance.troopTrainings.Observe(OnTrainingUpdate);
        Singleton<TroopStore>.Instance.cityTroops.Observe(OnTrainingUpdate);

        Singleton<TroopStore>.Instance.troopHealings.Observe(OnHealingUpdate);
        Singleton<TroopStore>.Instance.cityTroops.Observe(OnHealingUpdate);

        // userHeroes feeds both hero handlers, alongside each handler's own timer collection.
        Singleton<HeroStore>.Instance.heroTierTimers.Observe(OnHeroTierTimerUpdate);
        Singleton<HeroStore>.Instance.heroRankTimers.Observe(OnHeroRankTimerUpdate);
        Singleton<HeroStore>.Instance.userHeroes.Observe(OnHeroTierTimerUpdate);
        Singleton<HeroStore>.Instance.userHeroes.Observe(OnHeroRankTimerUpdate);

        Singleton<EquipmentStore>.Instance.crafts.Observe(OnCraftingUpdate);

        Singleton<CompetitionStore>.Instance.competitionInstances.Observe(OnCompetitionUpdate);
        Singleton<CompetitionStore>.Instance.competitionProgresses.Observe(OnCompetitionUpdate);

        Singleton<DurationQuestStore>.Instance.observableQuestInfo.Observe(OnDurationQuestUpdate);
        Singleton<QuestStore>.Instance.observableQuestInfo.Observe(OnQuestUpdate);

        Singleton<ChestStore>.Instance.unlockings.Observe(OnChestUnlockingUpdate);
        Singleton<ChestStore>.Instance.lockedChests.Observe(OnChestUnlockingUpdate);

        Singleton<ResourceStore>.Instance.userEnergy.Observe(OnEnergyUpdate);

        Singleton<RealmStore>.Instance.userCities.Observe(OnUserCityUpdate);

        // Marches and activities use diff observation: the handlers receive only the changed keys,
        // with the event instance as value.
        Singleton<RealmStore>.Instance.marches.ObserveDiff(OnMarchUpdate);
        Singleton<RealmStore>.Instance.activities.ObserveDiff(OnActivityUpdate);
    }

    private void Start()
    {
        // Start runs after every Awake, so the stores observed above are set up before these
        // handlers are first called.
        KrakenApplication.Instance.OnApplicationPaused += OnApplicationPaused;
        KrakenApplication.Instance.OnApplicationResumed += OnApplicationResumed;

        Singleton<RealmStore>.Instance.OnPaused += OnRealmStorePaused;
        Singleton<RealmStore>.Instance.OnResumed += OnRealmStoreResumed;

        // Each handler runs once to build trackers from data that was already loaded before the
        // observations began.
        OnResearchUpdate();
        OnLandUpdate();
        OnTrainingUpdate();
        OnHealingUpdate();
        OnCraftingUpdate();
        OnCompetitionUpdate();
        OnQuestUpdate();
        OnHeroTierTimerUpdate();
        OnHeroRankTimerUpdate();
        OnChestUnlockingUpdate();
        OnEnergyUpdate();
        OnUserCityUpdate();

        // The whole backing dictionary is passed as the diff, so every existing march and activity
        // goes through the normal create path.
        OnMarchUpdate(Singleton<RealmStore>.Instance.marches.BackingDictionary());
        OnActivityUpdate(Singleton<RealmStore>.Instance.activities.BackingDictionary());
    }

    private void LateUpdate()
    {
        // Compared against CurrentClientTime, the same clock that ScheduleCallback adds
        // ClientServerTimeDifference to reach.
        DateTime now = Singleton<TimeSyncStore>.Instance.CurrentClientTime;
        if ((now - lastTickTime).TotalSeconds >= 1) // Notify tick observers & check for scheduled callbacks once per second
        {
            NotifyTickObservers();
            ExecuteScheduledCallbacks(now);
            // lastTickTime takes the frame time rather than advancing by exactly one second, so
            // ticks drift with frame timing: frames at 0.0, 0.6 and 1.2 seconds tick at 0.0 and
            // 1.2 only.
            lastTickTime = now;
        }
    }

    /// <summary>
    /// Runs every bucket whose time is at or before currentDateTime, in time order, then removes
    /// each callback it ran. The first line returns cheaply when nothing is scheduled or the
    /// earliest bucket is still in the future.
    /// </summary>
    private void ExecuteScheduledCallbacks(DateTime currentDateTime)
    {
        if (scheduledCallbacks.Count == 0 || scheduledCallbacks.First().Key > currentDateTime) return;

        _scheduledCallbacksCopy.Clear();
        foreach (var kvp in scheduledCallbacks) { _scheduledCallbacksCopy.Add(kvp.Key, kvp.Value); }
        // Buckets are sorted, so the first future key ends the pass. With buckets at 10:00:00 and
        // 10:00:05 and a current time of 10:00:03, only the first bucket runs.
        foreach (var kvp in _scheduledCallbacksCopy)
        {
            if (kvp.Key > currentDateTime) break;
            _callbacksCopy.Clear();
            foreach (var s in kvp.Value) { _callbacksCopy.Add(s); }
            // A callback added during this pass, even to the bucket being run, is missing from the
            // copy and waits for the next tick.
            foreach (var s in _callbacksCopy)
            {
                try
                {
                    s.callback();
                }
                catch (Exception e)
                {
                    // A throwing callback is logged and the loop goes on, so one failure does not
                    // block the rest of the bucket.
                    Logging.LogError("Failed to invoke scheduled callback ({0}): {1}", s.callback, e);
                }
                // Runs whether or not the callback threw, so every executed callback is dropped
                // from the schedule and never repeats.
                CancelScheduledCallback(s);
            }
        }
    }

    /// <summary>
    /// Turns a relative delay into the absolute timestamp ScheduleCallback expects by subtracting
    /// the client/server difference that ScheduleCallback adds back. With timestamp 1000, offset
    /// 2.5 and a difference of 10 seconds, (int)(1000 + 2.5 - 10) = 992, and 992 plus 10 seconds
    /// gives the time for 1002; the cast drops the half second.
    /// </summary>
    public ScheduledCallback ScheduleCallbackFromNow(TimerScheduledCallback callback, float offsetSeconds, ScheduledCallback existingCallback = null)
    {
        return ScheduleCallback(callback, (int)(Singleton<TimeSyncStore>.Instance.CurrentClientTimestamp + offsetSeconds - Singleton<TimeSyncStore>.Instance.ClientServerTimeDifference.TotalSeconds), existingCallback);
    }

    /// <summary>
    /// Passing the previously returned handle as existingCallback replaces it: the old entry is
    /// cancelled first, and the new handle must be kept for later cancels. The same callback
    /// delegate may be scheduled many times, each call giving a separate handle.
    /// </summary>
    public ScheduledCallback ScheduleCallback(TimerScheduledCallback callback, int executeTime, ScheduledCallback existingCallback = null)
    {
        CancelScheduledCallback(existingCallback);

        // executeTime is shifted by ClientServerTimeDifference so the key lives on the client
        // clock that LateUpdate compares with.
        DateTime executeDateTime = KrakenUtility.TimestampToDateTime(executeTime) + Singleton<TimeSyncStore>.Instance.ClientServerTimeDifference;
        ScheduledCallback newCallback = new ScheduledCallback(callback, executeDateTime);
        if (scheduledCallbacks.ContainsKey(executeDateTime))
        {
            scheduledCallbacks[executeDateTime].Add(newCallback);
        }
        else
        {
            var set = new HashSet<ScheduledCallback> { newCallback };
            scheduledCallbacks[executeDateTime] = set;
        }
        return newCallback;
    }

    /// <summary>
    /// A null handle returns false. The result is true whenever a bucket exists at the handle's
    /// time, and an emptied bucket is deleted so First() in ExecuteScheduledCallbacks never sees an
    /// empty set.
    /// </summary>
    public bool CancelScheduledCallback(ScheduledCallback callback)
    {
        if (callback == null) return false;
        HashSet<ScheduledCallback> callbacks = null;

        if (scheduledCallbacks.TryGetValue(callback.callbackExecuteDateTime, out callbacks))
        {
            callbacks.Remove(callback);
            if (callbacks.Count == 0)
            {
                scheduledCallbacks.Remove(callback.callbackExecuteDateTime);
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// While paused, LateUpdate did not run, so each tracker is asked to re-evaluate its state; a
    /// type's dictionary notifies its observers when any of its trackers changed state.
    /// </summary>
    private void OnApplicationResumed()
    {
        foreach (ObservableDictionary<int, AbstractTimerTracker> trackers in timers.Values)
        {
            // Only a call that gets true from BeginTransaction commits below, matching the pattern
            // used by every handler here.
            bool beganTransaction = trackers.BeginTransaction();

            foreach (AbstractTimerTracker tracker in trackers.Values)
            {
                TimerState prevState = tracker.State;
                tracker.CheckStateCallback();
                if (prevState != tracker.State)
                {
                    trackers.NotifyObservers();
                }
            }
            if (beganTransaction)
            {
                trackers.CommitTransaction();
            }
        }
        // Re-enabling lets Unity call LateUpdate again, which resumes ticks and runs any scheduled
        // callbacks that came due during the pause on the first tick.
        enabled = true;
    }

    private void OnApplicationPaused()
    {
        // A disabled MonoBehaviour gets no LateUpdate calls, so ticks and scheduled callbacks stop
        // until resume.
        enabled = false;
    }
    #endregion

    #region Tracker Interactions
    /// <summary>
    /// Returns a tracker for the given TimerType and ID.
    /// If no such tracker is found, a tracker without a
    /// model is created and stored. Returns null for
    /// timer types that have no tracker.
    /// </summary>
    /// <param name="timerType">The type of timer being tracked. See TimerType.</param>
    /// <param name="timerId">The ID of the timer being tracked.</param>
    public AbstractTimerTracker GetTracker(TimerType timerType, int timerId = 0)
    {
        // Model-less trackers made here are stored so later calls return the same instance; when
        // the store later delivers a model with this id, UpdateTimerType finds it and calls
        // UpdateModel on it.
        AbstractTimerTracker tracker = null;
        if (!timers[timerType].TryGetValue(timerId, out tracker))
        {
            switch (timerType)
            {
                case TimerType.RESEARCH:
                    tracker = ResearchTimerExtension.CreateTracker(null, timerId);
                    break;
                case TimerType.CONSTRUCTION:
                    tracker = ConstructionTimerExtension.CreateTracker(null, timerId);
                    break;
                case TimerType.EXPLORATION:
                    tracker = ExplorationTimerExtension.CreateTracker(null, timerId);
                    break;
                case TimerType.CITY_COMBAT:
                    tracker = CityCombatTimerExtension.CreateTracker(null, timerId);
                    break;
                case TimerType.TRAINING:
                    tracker = TrainingTimerExtension.CreateTracker(null, timerId);
                    break;
                case TimerType.HEALING:
                    tracker = HealingTimerExtension.CreateTracker(null, timerId);
                    break;
                case TimerType.SHIELD_EXPIRY:
                    tracker = ShieldExpiryTimerExtension.CreateTracker(null, timerId);
                    break;
                case TimerType.COMPETITION:
                    tracker = CompetitionTimerExtension.CreateTracker(null, timerId);
                    break;
                case TimerType.COMPETITION_COOLDOWN:
                    tracker = CompetitionTimerExtension.CreateCooldownTracker(null, timerId);
                    break;
                case TimerType.QUESTING_CITY_TIMER_QUEST_ACTIVE:
                case TimerType.QUESTING_STORY_QUEST_ACTIVE:
                case TimerType.QUESTING_REALM_QUEST_ACTIVE:
                case TimerType.QUESTING_CLAN_TIMER_QUEST_ACTIVE:
                    tracker = QuestTimerExtension.CreateTracker(null, timerType, timerId);
                    break;
                case TimerType.QUESTING_CITY_TIMER_QUEST_REFRESH:
                case TimerType.QUESTING_REALM_QUEST_REFRESH:
                case TimerType.QUESTING_CLAN_TIMER_QUEST_REFRESH:
                    tracker = QuestRefreshTimerExtension.CreateTracker(null, timerType, timerId);
                    break;
                case TimerType.QUESTING_CITY_DURATION_QUEST_ACTIVE:
                case TimerType.QUESTING_CLAN_DURATION_QUEST_ACTIVE:
                    tracker = DurationQuestTimerExtension.CreateTracker(null, timerType, timerId);
                    break;
                case TimerType.QUESTING_CITY_DURATION_QUEST_REFRESH:
                case TimerType.QUESTING_CLAN_DURATION_QUEST_REFRESH:
                    tracker = DurationQuestRefreshTimerExtension.CreateTracker(null, timerType, timerId);
                    break;
                case TimerType.HERO_TIER:
                    tracker = HeroTierTimerExtension.CreateTracker(null, timerId);
                    break;
                case TimerType.HERO_RANK:
                    tracker = HeroRankTimerExtension.CreateTracker(null, timerId);
                    break;
                case TimerType.CRAFTING:
                    tracker = CraftingTimerExtension.CreateTracker(null, timerId);
                    break;
                case TimerType.CHEST_UNLOCKING:
                    tracker = ChestUnlockingTimerExtension.CreateTracker(null, timerId);
                    break;
                case TimerType.REALM_MARCH_OFFENSIVE:
                case TimerType.REALM_MARCH_DEFENSIVE:
                case TimerType.REALM_MARCH_SCOUTING:
                case TimerType.REALM_MARCH_CASTING:
                case TimerType.REALM_MARCH_RESOURCE:
                case TimerType.REALM_MARCH_GATHERING:
                case TimerType.REALM_MARCH_RALLY_JOIN:
                    tracker = MarchTimerExtension.CreateTracker(null, timerType, timerId);
                    break;
                case TimerType.REALM_MARCH_DELAY:
                    tracker = MarchTimerExtension.CreateDepartureDelayTracker(null, timerType, timerId);
                    break;
                case TimerType.REALM_ACTIVITY_COMBAT:
                case TimerType.REALM_ACTIVITY_RESOURCE_GATHERING:
                case TimerType.REALM_ACTIVITY_OFFENSIVE_REINFORCE:
                case TimerType.REALM_ACTIVITY_DEFENSIVE_REINFORCE:
                    tracker = ActivityTimerExtension.CreateTracker(null, timerType, timerId);
                    break;
                case TimerType.ENERGY:
                    tracker = EnergyTimerExtension.CreateTracker(null, timerId);
                    break;
                // Types with no tracker return null without storing anything, so repeated calls
                // keep returning null.
                default:
                    return null;
            }
            if (tracker != null)
            {
                timers[timerType][timerId] = tracker;
            }
        }
        return tracker;
    }

    /// <summary>
    /// Types absent from timerUnfolding return true, so only the mapped types can report a folded
    /// tracker.
    /// </summary>
    public bool IsTrackerUnfolded(TimerType timerType)
    {
        if (timerUnfolding.ContainsKey(timerType))
        {
            return UnfoldingService.IsUnfolded(timerUnfolding[timerType]);
        }
        return true;
    }

    /// <summary>
    /// Only the listed types ask a service; every other type counts as available.
    /// </summary>
    public bool IsTrackerAvailable(TimerType timerType)
    {
        switch (timerType)
        {
            case TimerType.RESEARCH:
                return ResearchService.ResearchAvailable();
            case TimerType.TRAINING:
                return TroopService.TrainingAvailable();
            case TimerType.HEALING:
                return TroopService.HealingAvailable();
            case TimerType.CONSTRUCTION:
                return LandService.ConstructionAvailable();
            case TimerType.EXPLORATION:
                return LandService.ExplorationAvailable();
            case TimerType.CITY_COMBAT:
                return LandService.CityCombatAvailable();
            case TimerType.CRAFTING:
                return EquipmentService.CraftingAvailable();
            case TimerType.HERO_TIER:
                return HeroService.HeroTierTimerAvailable();
            case TimerType.HERO_RANK:
                return HeroService.HeroRankTimerAvailable();
            case TimerType.CHEST_UNLOCKING:
                return ChestService.UnlockingAvailable();
        }
        return true;
    }

    /// <summary>
    /// The first call for a type always notifies observers, because no entry exists yet, and
    /// records the result; after that, observers hear only of a change. Example: true, true, false
    /// notifies on the first and third calls.
    /// </summary>
    public void UpdateTrackerAvailability(TimerType timerType)
    {
        bool available = IsTrackerAvailable(timerType);
        if (!timerAvailability.ContainsKey(timerType) || available != timerAvailability[timerType])
        {
            timers[timerType].NotifyObservers();
            timerAvailability[timerType] = available;
        }
    }
    #endregion

    #region Store Updates
    /// <summary>
    /// Shared sync step for one timer type: clean and remove trackers whose id fails
    /// isTrackerValid, refresh availability, then update or create a tracker for each item. items
    /// may be null, in which case only removal runs, and createTracker may return null to skip an
    /// item. getTrackerModel maps an item to the object handed to UpdateModel, the item itself by
    /// default.
    /// </summary>
    private void UpdateTimerType<T>(
        TimerType type,
        IEnumerable<T> items,
        Func<int, bool> isTrackerValid,
        Func<T, int> getTrackerId,
        Func<int, T, AbstractTimerTracker> createTracker,
        Func<T, object> getTrackerModel = null)
    {
        getTrackerModel = getTrackerModel ?? (item => item);

        // Start observation transaction (in case we add or remove items)
        bool beganTransaction = timers[type].BeginTransaction();

        // Remove invalid timers
        if (timers[type].Count > 0)
        {
            // Ids are gathered first and removed afterwards because removing from the dictionary
            // while enumerating it would throw.
            var invalidIds = new List<int>();
            foreach (var kvp in timers[type])
            {
                if (!isTrackerValid(kvp.Key))
                {
                    // Clean runs before removal, so a dropped tracker is cleaned exactly once
                    // here.
                    kvp.Value.Clean();
                    invalidIds.Add(kvp.Key);
                }
            }
            foreach (var invalidId in invalidIds)
            {
                timers[type].Remove(invalidId);
            }
        }

        // Update availability, notify for refresh
        UpdateTrackerAvailability(type);

        bool modelDidChange = false;

        // Add/update timers with new data
        if (items != null)
        {
            foreach (T item in items)
            {
                int trackerId = getTrackerId(item);
                // Ids come from getTrackerId, so they must match the ids isTrackerValid accepts;
                // otherwise a tracker added here is removed on the next update.
                AbstractTimerTracker tracker = timers[type].GetValueOrNull(trackerId);
                if (tracker != null)
                {
                    // UpdateModel is called on every existing tracker, even after an earlier model
                    // has changed in the same pass.
                    modelDidChange = tracker.UpdateModel(getTrackerModel(item)) || modelDidChange;
                }
                else
                {
                    tracker = createTracker(trackerId, item);
                }
                if (tracker != null)
                {
                    // Existing trackers are written back too; the assignment keeps the id mapped
                    // after any update and stores new ones.
                    timers[type][trackerId] = tracker;
                }
            }
        }

        if (beganTransaction)
        {
            timers[type].CommitTransaction();
        }

        // The model-change notification is sent after the commit, as a separate notify on this
        // type's dictionary.
        if (modelDidChange)
        {
            timers[type].NotifyObservers();
        }
    }

    /// <summary>
    /// Validity is key presence in dict, while trackers are stored under getTrackerId(value), so
    /// each callback here relies on that id equalling the model's dictionary key.
    /// </summary>
    private void UpdateTimerType<T>(TimerType type, IDictionary<int, T> dict, Func<T, int> getTrackerId, Func<int, T, AbstractTimerTracker> createTracker)
    {
        UpdateTimerType<T>(type, dict.Values, (trackerId) => dict.ContainsKey(trackerId), getTrackerId, createTracker);
    }

    #region Generic Service Timer Updates
    private void OnResearchUpdate()
    {
        UpdateTimerType<Research>(TimerType.RESEARCH, Singleton<RequirementStore>.Instance.researches,
            (model) => ResearchTimerExtension.GetID(model),
            (trackerId, model) => ResearchTimerExtension.CreateTracker(model, trackerId));
    }

    /// <summary>
    /// Each land feeds at most one of the three timer types, with construction first, then
    /// exploration, then combat: a land with both a construction and an exploration gets only a
    /// construction tracker, and its exploration tracker is removed if one existed.
    /// </summary>
    private void OnLandUpdate()
    {
        ObservableDictionary<int, Land> lands = Singleton<LandStore>.Instance.lands;
        HashSet<int> constructions = new HashSet<int>();
        HashSet<int> explorations = new HashSet<int>();
        HashSet<int> landCombats = new HashSet<int>();
        foreach (KeyValuePair<int, Land> kvp in lands)
        {
            if (kvp.Value.construction != null)
            {
                constructions.Add(kvp.Key);
            }
            else if (kvp.Value.exploration != null)
            {
                explorations.Add(kvp.Key);
            }
            else if (kvp.Value.landCombat != null)
            {
                landCombats.Add(kvp.Key);
            }
        }
        // Items here are land ids, so getTrackerModel looks up the land's current construction to
        // hand to UpdateModel instead of passing the id.
        UpdateTimerType<int>(TimerType.CONSTRUCTION, constructions,
            (trackerId) => constructions.Contains(trackerId),
            (landId) => landId,
            (trackerId, landId) => ConstructionTimerExtension.CreateTracker(lands[landId].construction, trackerId),
            (landId) => lands[landId].construction);
        UpdateTimerType<int>(TimerType.EXPLORATION, explorations,
            (trackerId) => explorations.Contains(trackerId),
            (landId) => landId,
            (trackerId, landId) => ExplorationTimerExtension.CreateTracker(lands[landId].exploration, trackerId),
            (landId) => lands[landId].exploration);
        UpdateTimerType<int>(TimerType.CITY_COMBAT, landCombats,
            (trackerId) => landCombats.Contains(trackerId),
            (landId) => landId,
            (trackerId, landId) => CityCombatTimerExtension.CreateTracker(lands[landId].landCombat, trackerId),
            (landId) => lands[landId].landCombat);
    }

    private void OnTrainingUpdate()
    {
        UpdateTimerType<TroopTraining>(TimerType.TRAINING, Singleton<TroopStore>.Instance.troopTrainings,
            (model) => TrainingTimerExtension.GetID(model),
            (trackerId, model) => TrainingTimerExtension.CreateTracker(model, trackerId));
    }

    private void OnHealingUpdate()
    {
        UpdateTimerType<TroopHealing>(TimerType.HEALING, Singleton<TroopStore>.Instance.troopHealings,
            (model) => HealingTimerExtension.GetID(model),
            (trackerId, model) => HealingTimerExtension.CreateTracker(model, trackerId));
    }

    private void OnHeroTierTimerUpdate()
    {
        UpdateTimerType<HeroTierTimer>(TimerType.HERO_TIER, Singleton<HeroStore>.Instance.heroTierTimers,
            (model) => HeroTierTimerExtension.GetID(model),
            (trackerId, model) => HeroTierTimerExtension.CreateTracker(model, trackerId));
    }

    private void OnHeroRankTimerUpdate()
    {
        UpdateTimerType<HeroRankTimer>(TimerType.HERO_RANK, Singleton<HeroStore>.Instance.heroRankTimers,
            (model) => HeroRankTimerExtension.GetID(model),
            (trackerId, model) => HeroRankTimerExtension.CreateTracker(model, trackerId));
    }

    private void OnCraftingUpdate()
    {
        UpdateTimerType<Crafting>(TimerType.CRAFTING, Singleton<EquipmentStore>.Instance.crafts,
            (model) => CraftingTimerExtension.GetID(model),
            (trackerId, model) => CraftingTimerExtension.CreateTracker(model, trackerId));
    }

    /// <summary>
    /// COMPETITION and COMPETITION_COOLDOWN are built from the same competition instances and keyed
    /// by the same ids; one aggregated transaction spans both dictionaries, and the inner
    /// begin/commit pairs run inside it.
    /// </summary>
    private void OnCompetitionUpdate()
    {
        JALMELIO.Observation.ITransactional trx = new AggregatedTransactional(this.timers[TimerType.COMPETITION], this.timers[TimerType.COMPETITION_COOLDOWN]);
        bool beganTransaction = trx.BeginTransaction();

        UpdateTimerType<CompetitionInstance>(TimerType.COMPETITION, Singleton<CompetitionStore>.Instance.competitionInstances,
            (model) => CompetitionTimerExtension.GetID(model),
            (trackerId, model) => CompetitionTimerExtension.CreateTracker(model, trackerId));
        // Validity checks the store's keys, so GetID must return the same id the store uses as
        // key.
        UpdateTimerType<CompetitionInstance>(TimerType.COMPETITION_COOLDOWN, Singleton<CompetitionStore>.Instance.competitionInstances.Values,
            (trackerId) => Singleton<CompetitionStore>.Instance.competitionInstances.ContainsKey(trackerId),
            (model) => CompetitionTimerExtension.GetID(model),
            (trackerId, model) => CompetitionTimerExtension.CreateCooldownTracker(model, trackerId));

        if (beganTransaction)
        {
            trx.CommitTransaction();
        }
    }

    /// <summary>
    /// A null quest list leaves the id set empty, so every tracker of this type is cleaned and
    /// removed and none are created.
    /// </summary>
    private void UpdateQuestTimer<T>(TimerType questTimerType, List<T> quests) where T : TimerQuest
    {
        bool beganTransaction = timers[questTimerType].BeginTransaction();

        HashSet<int> questIds = new HashSet<int>();
        if (quests != null)
        {
            foreach (T item in quests)
            {
                questIds.Add(item.questInstanceId);
            }
        }
        UpdateTimerType<T>(questTimerType, quests,
            (trackerId) => questIds.Contains(trackerId),
            (model) => model.questInstanceId,
            (trackerId, model) => QuestTimerExtension.CreateTracker(model, questTimerType, trackerId));

        if (beganTransaction)
        {
            timers[questTimerType].CommitTransaction();
        }
    }

    /// <summary>
    /// Refresh timers are a single tracker per type, always at id 0, built from the whole quest
    /// info; it is created on first use and updated afterwards.
    /// </summary>
    private void UpdateQuestRefreshTimer(TimerType questRefreshTimerType)
    {
        bool beganTransaction = timers[questRefreshTimerType].BeginTransaction();

        AbstractTimerTracker tracker = timers[questRefreshTimerType].GetValueOrDefault(0);
        if (tracker != null)
        {
            if (tracker.UpdateModel(Singleton<QuestStore>.Instance.questInfo))
            {
                timers[questRefreshTimerType].NotifyObservers();
            }
        }
        else
        {
            tracker = QuestRefreshTimerExtension.CreateTracker(Singleton<QuestStore>.Instance.questInfo, questRefreshTimerType, 0);
        }
        // The assignment runs on both branches, so the created tracker is stored and the existing
        // one stays at id 0.
        timers[questRefreshTimerType][0] = tracker;

        if (beganTransaction)
        {
            timers[questRefreshTimerType].CommitTransaction();
        }
    }

    /// <summary>
    /// Active-quest trackers are updated per quest list, then the three refresh trackers, each step
    /// under its own transaction.
    /// </summary>
    public void OnQuestUpdate()
    {
        UpdateQuestTimer<CityTimerQuest>(TimerType.QUESTING_CITY_TIMER_QUEST_ACTIVE, Singleton<QuestStore>.Instance.cityTimerQuests);
        UpdateQuestTimer<ClanTimerQuest>(TimerType.QUESTING_CLAN_TIMER_QUEST_ACTIVE, Singleton<QuestStore>.Instance.clanTimerQuests);
        UpdateQuestTimer<RealmQuest>(TimerType.QUESTING_REALM_QUEST_ACTIVE, Singleton<QuestStore>.Instance.realmQuests);
        UpdateQuestTimer<StoryQuest>(TimerType.QUESTING_STORY_QUEST_ACTIVE, Singleton<QuestStore>.Instance.storyQuests);
        UpdateQuestRefreshTimer(TimerType.QUESTING_CITY_TIMER_QUEST_REFRESH);
        UpdateQuestRefreshTimer(TimerType.QUESTING_CLAN_TIMER_QUEST_REFRESH);
        UpdateQuestRefreshTimer(TimerType.QUESTING_REALM_QUEST_REFRESH);
    }

    /// <summary>
    /// Same flow as UpdateQuestTimer, with DurationQuest.id as the tracker id; a null list removes
    /// every tracker of this type.
    /// </summary>
    private void UpdateDurationQuestTimer(TimerType timerType, List<DurationQuest> quests)
    {
        bool beganTransaction = timers[timerType].BeginTransaction();

        HashSet<int> questIds = new HashSet<int>();
        if (quests != null)
        {
            for (int i = 0, count = quests.Count; i < count; i++)
            {
                DurationQuest item = quests[i];
                questIds.Add(item.id);
            }
        }
        UpdateTimerType<DurationQuest>(timerType, quests,
            (trackerId) => questIds.Contains(trackerId),
            (model) => model.id,
            (trackerId, model) => DurationQuestTimerExtension.CreateTracker(model, timerType, trackerId));

        if (beganTransaction)
        {
            timers[timerType].CommitTransaction();
        }
    }

    /// <summary>
    /// Like UpdateQuestRefreshTimer, but the single id-0 tracker is built from the duration quest
    /// store's QuestInfo.
    /// </summary>
    private void UpdateDurationQuestRefreshTimer(TimerType timerType)
    {
        bool beganTransaction = timers[timerType].BeginTransaction();

        AbstractTimerTracker tracker = timers[timerType].GetValueOrDefault(0);
        if (tracker != null)
        {
            if (tracker.UpdateModel(Singleton<DurationQuestStore>.Instance.QuestInfo))
            {
                timers[timerType].NotifyObservers();
            }
        }
        else
        {
            tracker = DurationQuestRefreshTimerExtension.CreateTracker(Singleton<DurationQuestStore>.Instance.QuestInfo, timerType, 0);
        }
        timers[timerType][0] = tracker;

        if (beganTransaction)
        {
            timers[timerType].CommitTransaction();
        }
    }

    /// <summary>
    /// Both active lists are read from QuestInfo, so QuestInfo must be non-null when the store
    /// notifies.
    /// </summary>
    public void OnDurationQuestUpdate()
    {
        UpdateDurationQuestTimer(TimerType.QUESTING_CITY_DURATION_QUEST_ACTIVE, Singleton<DurationQuestStore>.Instance.QuestInfo.cityQuests);
        UpdateDurationQuestTimer(TimerType.QUESTING_CLAN_DURATION_QUEST_ACTIVE, Singleton<DurationQuestStore>.Instance.QuestInfo.clanQuests);

        UpdateDurationQuestRefreshTimer(TimerType.QUESTING_CITY_DURATION_QUEST_REFRESH);
        UpdateDurationQuestRefreshTimer(TimerType.QUESTING_CLAN_DURATION_QUEST_REFRESH);
    }

    /// <summary>
    /// Trackers are offered for every chest in lockedChests but only survive the next update while
    /// the chest has an unlocking, still exists and is not in the LOCKED state.
    /// </summary>
    public void OnChestUnlockingUpdate()
    {
        UpdateTimerType<UserRewardContainer>(TimerType.CHEST_UNLOCKING, Singleton<ChestStore>.Instance.lockedChests.Values,
            (trackerId) => {
                UserRewardContainer container = Singleton<ChestStore>.Instance.lockedChests.GetValueOrNull(trackerId);
                return Singleton<ChestStore>.Instance.unlockings.ContainsKey(trackerId)
                    && container != null && container.state != UserRewardContainer.State.LOCKED;
            },
            (model) => ChestUnlockingTimerExtension.GetID(model),
            (trackerId, model) => ChestUnlockingTimerExtension.CreateTracker(model, trackerId));
        // A chest's tracker runs once its unlocking is attached.
        foreach (Unlocking unlocking in Singleton<ChestStore>.Instance.unlockings.Values)
        {
            // Unlockings are matched to trackers by rewardContainerInstanceId; a missing tracker,
            // or one of another class (the as cast gives null), is skipped.
            ChestUnlockingTimerTracker tracker = timers[TimerType.CHEST_UNLOCKING].GetValueOrNull(unlocking.rewardContainerInstanceId) as ChestUnlockingTimerTracker;
            if (tracker != null)
            {
                tracker.UpdateUnlocking(unlocking);
            }
        }
    }
    #endregion

    /// <summary>
    /// An energy entry has a tracker only while TimeToFull is above zero. When it reaches 0,
    /// validity fails so the old tracker is cleaned and removed, and createTracker returns null so
    /// no new one is stored.
    /// </summary>
    public void OnEnergyUpdate()
    {
        UpdateTimerType<Energy>(TimerType.ENERGY, Singleton<ResourceStore>.Instance.userEnergy.Values,
            (trackerId) => Singleton<ResourceStore>.Instance.userEnergy.ContainsKey(trackerId) && Singleton<ResourceStore>.Instance.userEnergy[trackerId].TimeToFull > 0,
            (model) => EnergyTimerExtension.GetID(model),
            (trackerId, model) => model.TimeToFull > 0 ? EnergyTimerExtension.CreateTracker(model, trackerId) : null);
    }

    #region Realm Service Timer Updates
    /// <summary>
    /// While the realm store is paused, only trackers for the user's own marches and activities are
    /// kept; every other tracker is cleaned and removed inside one transaction per group.
    /// </summary>
    private void OnRealmStorePaused()
    {
        // Remove all trackers observing user marches
        bool began = false;
        // User march keys are reduced to their ObjectId, the same integer the march trackers are
        // keyed by.
        HashSet<int> userMarchIds = new HashSet<int>();
        foreach (RealmKey key in Singleton<RealmStore>.Instance.userMarches.Keys)
        {
            userMarchIds.Add(key.ObjectId);
        }

        began = marchTrx.BeginTransaction();

        foreach (TimerType timerType in timerToMarch.Keys)
        {
            if (timers[timerType].Count > 0)
            {
                // Trackers dropped here are cleaned; resume handles the remaining trackers.
                var removedItems = timers[timerType].Remove(pair => !userMarchIds.Contains(pair.Key));
                foreach (KeyValuePair<int, AbstractTimerTracker> removed in removedItems)
                {
                    removed.Value.Clean();
                }
            }
        }
        if (timers[TimerType.REALM_MARCH_DELAY].Count > 0)
        {
            // Departure-delay trackers are pruned by the same user-march id set as the march
            // trackers.
            var removedItems = timers[TimerType.REALM_MARCH_DELAY].Remove(pair => !userMarchIds.Contains(pair.Key));
            foreach (KeyValuePair<int, AbstractTimerTracker> removed in removedItems)
            {
                removed.Value.Clean();
            }
        }

        if (began)
        {
            // Both commits here pass true, unlike the commits on resume and in the diff handlers,
            // which use the default call.
            marchTrx.CommitTransaction(true);
        }


        // Remove all trackers observing user activities
        began = activityTrx.BeginTransaction();

        foreach (TimerType timerType in timerToActivity.Keys)
        {
            if (timers[timerType].Count > 0)
            {
                var removedItems = timers[timerType].Remove(pair =>
                {
                    // Activity keys are rebuilt from the activity type (cast to int) and the
                    // tracker id, so a tracker survives only when that composite key is among the
                    // user activities.
                    return !Singleton<RealmStore>.Instance.userActivities.ContainsKey(RealmObject.GetObjectKey((int)timerToActivity[timerType], pair.Key));
                });
                foreach (KeyValuePair<int, AbstractTimerTracker> removed in removedItems)
                {
                    removed.Value.Clean();
                }
            }
        }

        if (began)
        {
            activityTrx.CommitTransaction(true);
        }
    }

    /// <summary>
    /// Once the realm store resumes, trackers for marches and activities that disappeared while
    /// paused are dropped, and a tracker is updated or created for every current march and
    /// activity.
    /// </summary>
    private void OnRealmStoreResumed()
    {
        bool began = false;


        // Update marches
        began = marchTrx.BeginTransaction();
        foreach (TimerType timerType in timerToMarch.Keys)
        {
            if (timers[timerType].Count > 0)
            {
                // A march counts as gone when no march exists under the key built from its march
                // type and tracker id.
                var removedItems = timers[timerType].Remove(pair => !Singleton<RealmStore>.Instance.marches.ContainsKey(RealmObject.GetObjectKey((int)timerToMarch[timerType], pair.Key)));
                foreach (KeyValuePair<int, AbstractTimerTracker> pair in removedItems)
                {
                    // A dropped march also loses the departure-delay tracker with the same id, so
                    // no delay tracker outlives its march.
                    AbstractTimerTracker tracker = timers[TimerType.REALM_MARCH_DELAY].GetValueOrNull(pair.Key);
                    if (tracker != null)
                    {
                        tracker.Clean();
                        timers[TimerType.REALM_MARCH_DELAY].Remove(pair.Key);
                    }
                    pair.Value.Clean();
                }
            }
        }

        foreach (KeyValuePair<RealmKey, March> pair in Singleton<RealmStore>.Instance.marches)
        {
            TimerType timerType;
            // Marches whose type is not in marchToTimer get no tracker.
            if (marchToTimer.TryGetValue(pair.Value.marchType, out timerType))
            {
                AbstractTimerTracker tracker;
                tracker = timers[timerType].GetValueOrNull(pair.Value.objectId);

                if (tracker != null)
                {
                    if (tracker.UpdateModel(pair.Value))
                    {
                        timers[timerType].NotifyObservers();
                    }
                }
                else
                {
                    tracker = MarchTimerExtension.CreateTracker(pair.Value, timerType, pair.Value.objectId);
                }
                timers[timerType][pair.Value.objectId] = tracker;
            }
        }

        if (began)
        {
            marchTrx.CommitTransaction();
        }


        // Update activities
        began = activityTrx.BeginTransaction();
        foreach (TimerType timerType in timerToActivity.Keys)
        {
            if (timers[timerType].Count > 0)
            {
                // Removal checks userActivities, while the rebuild below iterates all activities.
                var removedItems = timers[timerType].Remove(pair => !Singleton<RealmStore>.Instance.userActivities.ContainsKey(RealmObject.GetObjectKey((int)timerToActivity[timerType], pair.Key)));
                foreach (KeyValuePair<int, AbstractTimerTracker> pair in removedItems)
                {
                    pair.Value.Clean();
                }
            }
        }

        foreach (KeyValuePair<RealmKey, Activity> pair in Singleton<RealmStore>.Instance.activities)
        {
            TimerType timerType;
            if (activityToTimer.TryGetValue(pair.Value.activityType, out timerType))
            {
                AbstractTimerTracker tracker;
                tracker = timers[timerType].GetValueOrDefault(pair.Value.objectId);

                if (tracker != null)
                {
                    if (tracker.UpdateModel(pair.Value))
                    {
                        timers[timerType].NotifyObservers();
                    }
                }
                else
                {
                    tracker = ActivityTimerExtension.CreateTracker(pair.Value, timerType, pair.Value.objectId);
                }
                timers[timerType][pair.Value.objectId] = tracker;
            }
        }

        if (began)
        {
            activityTrx.CommitTransaction();
        }
    }

    /// <summary>
    /// Shield trackers are keyed by siteObjectId and not refreshed while the realm store is paused;
    /// OnRealmStoreResumed does not call this handler.
    /// </summary>
    public void OnUserCityUpdate()
    {
        if (Singleton<RealmStore>.Instance.Paused)
        {
            return;
        }

        UpdateTimerType<UserCity>(TimerType.SHIELD_EXPIRY, Singleton<RealmStore>.Instance.userCities,
            (model) => model.siteObjectId,
            (trackerId, model) => ShieldExpiryTimerExtension.CreateTracker(model, trackerId));
    }

    /// <summary>
    /// Two passes over the diff. The first removes trackers that must end: the march is gone, the
    /// tracker holds no model, or the returning flag flipped; delay trackers end when the march is
    /// gone, has no model or has started marching. The second pass updates or creates trackers from
    /// the current models. Example: march 42 flips returning from false to true, so pass one cleans
    /// and removes tracker 42 and pass two builds a fresh tracker from the new model.
    /// </summary>
    public void OnMarchUpdate(Dictionary<RealmKey, March> diff)
    {
        if (Singleton<RealmStore>.Instance.Paused)
        {
            return;
        }

        bool begin = marchTrx.BeginTransaction();


        // Clean up eliminated marches
        foreach (var pair in diff)
        {
            RealmKey key = pair.Key;
            March eventInstance = pair.Value;
            March model = Singleton<RealmStore>.Instance.marches.GetValueOrNull(key);

            // A removed march has no model left, so the event instance supplies its type and
            // object id.
            March referenceInstance = (eventInstance ?? model);

            TimerType timerType;
            if (marchToTimer.TryGetValue(referenceInstance.marchType, out timerType))
            {
                AbstractTimerTracker tracker = timers[timerType].GetValueOrNull(referenceInstance.objectId);
                if (tracker != null)
                {
                    // A flip in returning always replaces the tracker instead of updating it,
                    // giving a new tracker for the return leg.
                    if (model == null || (tracker as MarchTimerTracker).model == null || model.returning != (tracker as MarchTimerTracker).model.returning)
                    {
                        // Check for end condition
                        tracker.Clean();
                        timers[timerType].Remove(referenceInstance.objectId);
                    }
                }
            }

            // We track departure delay only for these march types, but we need this state to react to the model change and clean the tracker
            if (referenceInstance.marchType == MarchType.USER_OFFENSIVE_STATIC)
            {
                timerType = TimerType.REALM_MARCH_DELAY;
                AbstractTimerTracker tracker = timers[timerType].GetValueOrDefault(referenceInstance.objectId);

                if (tracker != null)
                {
                    if (model == null || (tracker as MarchDepartureDelayTimerTracker).model == null || model.startedMarching)
                    {
                        // Check for end condition
                        tracker.Clean();
                        timers[timerType].Remove(referenceInstance.objectId);
                        tracker = null;
                    }
                }
            }
        }

        // Availability is refreshed between the passes for every march type and for the delay
        // type.
        foreach (TimerType timerType in timerToMarch.Keys)
        {
            UpdateTrackerAvailability(timerType);
        }
        UpdateTrackerAvailability(TimerType.REALM_MARCH_DELAY);

        // Make sure there's only one state-transition per model update (to prevent one update from triggering two clean calls on the same tracker).
        // Transition states by updating models, notify observers.	
        foreach (var pair in diff)
        {
            RealmKey key = pair.Key;
            March model = Singleton<RealmStore>.Instance.marches.GetValueOrNull(key);
            // Removed marches were handled in the first pass; they are not recreated.
            if (model == null)
            {
                continue;
            }

            TimerType timerType;
            if (marchToTimer.TryGetValue(model.marchType, out timerType))
            {
                AbstractTimerTracker tracker;
                tracker = timers[timerType].GetValueOrNull(model.objectId);

                if (tracker != null)
                {
                    if (tracker.UpdateModel(model))
                    {
                        timers[timerType].NotifyObservers();
                    }
                }
                else
                {
                    tracker = MarchTimerExtension.CreateTracker(model, timerType, model.objectId);
                }
                timers[timerType][model.objectId] = tracker;
            }

            // Delay trackers are made or updated only for offensive static marches that have not
            // started marching; the first pass drops them once marching starts.
            if (model.marchType == MarchType.USER_OFFENSIVE_STATIC && !model.startedMarching)
            {
                timerType = TimerType.REALM_MARCH_DELAY;
                AbstractTimerTracker tracker;
                tracker = timers[timerType].GetValueOrDefault(model.objectId);

                if (tracker != null)
                {
                    if (tracker.UpdateModel(model))
                    {
                        timers[timerType].NotifyObservers();
                    }
                }
                else
                {
                    tracker = MarchTimerExtension.CreateDepartureDelayTracker(model, timerType, model.objectId);
                }

                // CreateDepartureDelayTracker may return null, in which case nothing is stored.
                if (tracker != null)
                {
                    timers[timerType][model.objectId] = tracker;
                }
            }
        }

        if (begin)
        {
            marchTrx.CommitTransaction();
        }
    }

    /// <summary>
    /// Same two-pass shape as OnMarchUpdate, but a tracker ends only when the activity has left the
    /// store and the diff carries its event instance; any activity still present is updated in
    /// place.
    /// </summary>
    public void OnActivityUpdate(Dictionary<RealmKey, Activity> diff)
    {
        if (Singleton<RealmStore>.Instance.Paused)
        {
            return;
        }

        bool began = activityTrx.BeginTransaction();

        // Clean up eliminated activities
        foreach (var pair in diff)
        {
            RealmKey key = pair.Key;
            Activity eventInstance = pair.Value;
            Activity model = Singleton<RealmStore>.Instance.activities.GetValueOrNull(key);

            TimerType timerType;
            if (model == null && eventInstance != null &&
                activityToTimer.TryGetValue(eventInstance.activityType, out timerType))
            {
                AbstractTimerTracker tracker = timers[timerType].GetValueOrNull(eventInstance.objectId);

                if (tracker != null)
                {
                    // Check for end condition
                    tracker.Clean();
                    timers[timerType].Remove(eventInstance.objectId);
                }
            }
        }

        // Availability is refreshed for every activity timer type before trackers are updated or
        // created.
        foreach (TimerType timerType in timerToActivity.Keys)
        {
            UpdateTrackerAvailability(timerType);
        }

        // Make sure there's only one state-transition per model update (to prevent one update from triggering two clean calls on the same tracker).
        // Transition states by updating models, notify observers.
        foreach (var pair in diff)
        {
            RealmKey key = pair.Key;
            Activity model = Singleton<RealmStore>.Instance.activities.GetValueOrNull(key);

            TimerType timerType;
            // Activities still in the store are updated or created; those removed were already
            // cleaned in the first pass.
            if (model != null && activityToTimer.TryGetValue(model.activityType, out timerType))
            {
                AbstractTimerTracker tracker;
                tracker = timers[timerType].GetValueOrDefault(model.objectId);

                if (tracker != null)
                {
                    if (tracker.UpdateModel(model))
                    {
                        timers[timerType].NotifyObservers();
                    }
                }
                else
                {
                    tracker = ActivityTimerExtension.CreateTracker(model, timerType, model.objectId);
                }
                timers[timerType][model.objectId] = tracker;
            }
        }

        if (began)
        {
            activityTrx.CommitTransaction();
        }
    }
    #endregion
    #endregion

    #region Tick notifications
    /// <summary>
    /// Tick observers are notified from LateUpdate at most once per second of client time, and not
    /// while the component is disabled by an application pause.
    /// </summary>
    public void ObserveTicks(ObserverCallback callback)
    {
        tickObservable.Observe(callback);
    }

    public void RemoveTickObservation(ObserverCallback callback)
    {
        tickObservable.RemoveObservation(callback);
    }

    public void ClearTickObservation()
    {
        tickObservable.ClearObservation();
    }

    /// <summary>
    /// Public so other code can trigger a tick outside the LateUpdate cadence; this does not run
    /// scheduled callbacks.
    /// </summary>
    public void NotifyTickObservers()
    {
        tickObservable.NotifyObserversSafe();
    }
    #endregion
}
