/*
 * Keeps the client's game state in step with the server by polling. Periodic loops fetch chat,
 * mail, notices, the user city, world segments, clan rallies, quests and competitions; some start
 * on enable, and a fallback set runs only while the live subscription is disconnected. Completion
 * polls are driven by timer trackers: each store observation creates or updates a
 * TimerPollListener, stored per tracker in pollListeners, which calls a poll method when its
 * tracker reaches finished or cleaned. That method checks the store against an expected value and
 * retries with doubling back-off. World polls record segment ids as pending or polled so repeat
 * polls can skip them.
 */
using JALMELIO;
using JALMELIO.Extension;
using JALMELIO.Observation;
using JALMELIO.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
public class PollController : SingletonBehaviour<PollController> {
	/// <summary>
	/// Starting back-off for most timer listeners. The first finished state polls at once, and the
	/// first failed check doubles this before waiting, so the first retry comes after 1s.
	/// </summary>
	private const float DEFAULT_INITIAL_BACKOFF = .5f;
	/// <summary>
	/// Cap on any retry wait. From 0.5 the waits run 1, 2, 4, 8, 16, 32, 64, then 120 instead of
	/// 128, and stay at 120.
	/// </summary>
	private const float MAX_POLL_WAIT = 120;

	/// <summary>
	/// Handles of the six fallback loops. A non-empty list means they are running, and
	/// StartFallbackPolling checks this so it never starts a second set.
	/// </summary>
	private readonly List<Coroutine> fallbackPollingCoroutines = new List<Coroutine>();
	/// <summary>
	/// Segments whose world poll succeeded. They are skipped only when a caller asks to bypass
	/// polled segments while subscribed. The set is cleared on pause and reduced by
	/// ExpirePolledSegments.
	/// </summary>
	private readonly HashSet<int> polledSegmentIds = new HashSet<int>();
	/// <summary>
	/// Segments with a world request in flight. They leave this set when the request succeeds or
	/// fails.
	/// </summary>
	private readonly HashSet<int> pendingSegmentIds = new HashSet<int>();
	/// <summary>
	/// One listener per tracker. Listeners add themselves in their constructor and remove
	/// themselves when their tracker is cleaned or when Destroy runs.
	/// </summary>
	protected Dictionary<AbstractTimerTracker, TimerPollListener> pollListeners;
	/// <summary>
	/// True once OnEnable has fired the one-off polls and started the quest and competition loops.
	/// OnDisable resets it so the next enable repeats that work.
	/// </summary>
	public bool polling;
	/// <summary>
	/// Set in Start. OnEnable does nothing until it is true.
	/// </summary>
	public bool started;

	/// <summary>
	/// Handle of the ping loop, or null when that loop is not running.
	/// </summary>
	private Coroutine pingCoroutine;
	/// <summary>
	/// Seconds the realm loading indicator is given as its delay when a world poll begins.
	/// </summary>
	private static readonly float WORLD_POLL_DELAY_TOLERANCE = 2.0f;

	void Awake() {
		// Created in Awake so the dictionary exists before any listener tries to register in it.
		pollListeners = new Dictionary<AbstractTimerTracker, TimerPollListener>();
	}

	void Start() {
		// Unity calls OnEnable before Start on first activation. At that point started is still
		// false, so OnEnable returns at once. Setting the flag and calling OnEnable here runs the
		// setup for that first activation.
		started = true;
		polling = false;
		OnEnable();
		// Segment bookkeeping is cleared on pause, so after resume every relevant segment counts
		// as unpolled again.
		KrakenApplication.Instance.OnApplicationPaused += delegate {
			polledSegmentIds.Clear();
			pendingSegmentIds.Clear();
		};
		KrakenApplication.Instance.OnApplicationResumed += delegate {
			// One-off catch-up polls on resume. The world poll always includes the user city and
			// may run while another world poll is in progress.
			PerformChatPoll();
			PerformMailPoll();
			PerformClanRallyPoll(Singleton<RealmStore>.Instance, false);
			PerformWorldPoll(false, true, true);
		};
		// Switches polling mode whenever the subscription changes. When connected, the fallback
		// loops stop and the ping loop starts; when disconnected, the reverse happens. The ping
		// loop is only touched here when usingHttpPing is false, because otherwise OnEnable starts
		// it and keeps it running.
		Singleton<ConnectivityStore>.Instance.Subscription.Observe(delegate {
			var usingHttpPing = Singleton<ConfigStore>.Instance.GameConfig.wsPingEnabled;
			if (Singleton<ConnectivityStore>.Instance.SubscriptionConnected) {
				StopFallbackPolling();
				if (!usingHttpPing)
					StartPinging();
			} else if (!KrakenApplication.Instance.remoteClient.Disconnecting) {
				StartFallbackPolling();
				if (!usingHttpPing)
					StopPinging();
			}
		});
	}

	void OnEnable() {
		if (started) {
			var usingHttpPing = Singleton<ConfigStore>.Instance.GameConfig.wsPingEnabled;

			// Startup work runs once per enable cycle. The quest and competition loops started
			// here are not in fallbackPollingCoroutines, so StopFallbackPolling leaves them
			// running. Only StopAllCoroutines in OnDisable ends them.
			if (!polling) {
				PerformNoticePoll();
				PerformChatPoll();
				PerformMailPoll();
				PerformUserCityPoll();
				PerformWorldPoll (false, true, true);
				PerformClanRallyPoll (Singleton<RealmStore>.Instance, false);

                if (Singleton<ConfigStore>.Instance.DeviceConfig.ShouldPollQuests) {
					StartCoroutine (QuestsPollCoroutine ());
				}
				StartCoroutine(CompetitionsPollCoroutine());

				if (usingHttpPing)
					StartPinging ();
				polling = true;
			}
			//Also do these checks incase we did still poll with websocket spottyness
			if (!Singleton<ConnectivityStore>.Instance.SubscriptionConnected) {
				// Both start methods check their own handles, so calling them again here does not
				// duplicate loops.
				StartFallbackPolling ();
			} else if (!usingHttpPing) {
				StartPinging ();
			}

			// Every store change re-runs the matching handler, which creates or updates listeners.
			// OnDisable removes this same set. userHeroes is observed twice, once for tier and
			// once for rank.
			Singleton<LandStore>.Instance.lands.Observe (OnLandUpdate);
			Singleton<RequirementStore>.Instance.researches.Observe (OnResearchUpdate);
			Singleton<TroopStore>.Instance.troopTrainings.Observe (OnTroopTrainingUpdate);
			Singleton<TroopStore>.Instance.troopHealings.Observe (OnTroopHealingUpdate);
			Singleton<HeroStore>.Instance.userHeroes.Observe (OnHeroTierUpdate);
			Singleton<HeroStore>.Instance.userHeroes.Observe (OnHeroRankUpdate);
			Singleton<HeroStore>.Instance.heroTierTimers.Observe (OnHeroTierUpdate);
			Singleton<HeroStore>.Instance.heroRankTimers.Observe (OnHeroRankUpdate);
			Singleton<EquipmentStore>.Instance.crafts.Observe(OnCraftingUpdate);
			Singleton<ChestStore>.Instance.unlockings.Observe(OnUnlockingUpdate);
			Singleton<RealmStore>.Instance.marches.ObserveDiff(OnMarchesUpdate);
			Singleton<RealmStore>.Instance.activities.ObserveDiff(OnActivitiesUpdate);
			Singleton<DurationQuestStore>.Instance.observableQuestInfo.Observe(OnDurationQuestsUpdate);
            Singleton<CompetitionStore>.Instance.competitionInstances.Observe(OnCompetitionsUpdate);

			if (KrakenConfig.Instance.serverConfiguration.helpfishEnabled) {
				SingletonBehaviour<HelpfishManager>.Instance.StartPolling();
			}

			// Each handler runs once here so timers already running at enable get listeners
			// without waiting for a store change. The march and activity handlers take a diff, so
			// passing the full backing dictionary treats every entry as changed.
			OnLandUpdate ();
			OnResearchUpdate ();
			OnTroopTrainingUpdate ();
			OnTroopHealingUpdate ();
			OnHeroTierUpdate ();
			OnHeroRankUpdate ();
			OnCraftingUpdate ();
			OnUnlockingUpdate ();
			OnMarchesUpdate (Singleton<RealmStore>.Instance.marches.BackingDictionary());
			OnActivitiesUpdate(Singleton<RealmStore>.Instance.activities.BackingDictionary());
			OnDurationQuestsUpdate();
			OnCompetitionsUpdate();
		}
	}

	void OnDisable() {
		// Each store is null-checked because stores may already be gone when the behaviour is
		// disabled during shutdown.
		if (Singleton<LandStore>.Instance != null)
			Singleton<LandStore>.Instance.lands.RemoveObservation(OnLandUpdate);
		if (Singleton<RequirementStore>.Instance != null)
			Singleton<RequirementStore>.Instance.researches.RemoveObservation (OnResearchUpdate);
		if (Singleton<TroopStore>.Instance != null) {
			Singleton<TroopStore>.Instance.troopTrainings.RemoveObservation (OnTroopTrainingUpdate);
			Singleton<TroopStore>.Instance.troopHealings.RemoveObservation (OnTroopHealingUpdate);
		}
		if (Singleton<HeroStore>.Instance != null) {
			Singleton<HeroStore>.Instance.userHeroes.RemoveObservation (OnHeroTierUpdate);
			Singleton<HeroStore>.Instance.userHeroes.RemoveObservation (OnHeroRankUpdate);
			Singleton<HeroStore>.Instance.heroTierTimers.RemoveObservation (OnHeroTierUpdate);
			Singleton<HeroStore>.Instance.heroRankTimers.RemoveObservation (OnHeroRankUpdate);
		}
		if (Singleton<EquipmentStore>.Instance != null)
			Singleton<EquipmentStore>.Instance.crafts.RemoveObservation (OnCraftingUpdate);
		if (Singleton<ChestStore>.Instance != null)
			Singleton<ChestStore>.Instance.unlockings.RemoveObservation (OnUnlockingUpdate);
		if (Singleton<RealmStore>.Instance != null) {
			Singleton<RealmStore>.Instance.marches.RemoveDiffObservation(OnMarchesUpdate);
			Singleton<RealmStore>.Instance.activities.RemoveDiffObservation(OnActivitiesUpdate);
		}
		if (Singleton<DurationQuestStore>.Instance != null)
			Singleton<DurationQuestStore>.Instance.observableQuestInfo.RemoveObservation(OnDurationQuestsUpdate);
		if (Singleton<CompetitionStore>.Instance != null)
			Singleton<CompetitionStore>.Instance.competitionInstances.RemoveObservation(OnCompetitionsUpdate);
		if (KrakenConfig.Instance.serverConfiguration.helpfishEnabled) {
			SingletonBehaviour<HelpfishManager>.Instance.EndPolling();
		}

		// Stops every coroutine this behaviour started, including delayed retries, fallback loops
		// and the ping loop. Their handles are dropped too, so StartFallbackPolling and
		// StartPinging can start them again on the next enable.
		StopAllCoroutines ();
		fallbackPollingCoroutines.Clear ();
		pingCoroutine = null;
		// Cleared so the next OnEnable fires the startup polls and loops again.
		polling = false;
		// The values are copied first because each Destroy removes its own entry from
		// pollListeners, and changing a dictionary while enumerating it throws. Retries scheduled
		// through TimerTrackingController are not coroutines of this behaviour, so
		// StopAllCoroutines does not reach them.
		var tempListeners = new TimerPollListener[pollListeners.Count];
		pollListeners.Values.CopyTo(tempListeners, 0);
		foreach (TimerPollListener listener in tempListeners) {
			listener.Destroy();
		}
	}

	public void StartFallbackPolling() {
		// Each loop polls at once and then waits its configured period, except the clan rally
		// loop, which waits first.
		if (fallbackPollingCoroutines.Count <= 0) {
			fallbackPollingCoroutines.Add (StartCoroutine (NoticePollCoroutine ()));
			fallbackPollingCoroutines.Add (StartCoroutine (ChatPollCoroutine ()));
			fallbackPollingCoroutines.Add (StartCoroutine (MailPollCoroutine ()));
			fallbackPollingCoroutines.Add (StartCoroutine (UserCityPollCoroutine ()));
			fallbackPollingCoroutines.Add (StartCoroutine (WorldPollCoroutine ()));
			fallbackPollingCoroutines.Add (StartCoroutine (ClanRallyPollCoroutine ()));
		}
	}

	public void StopFallbackPolling() {
		// The list is cleared so a later StartFallbackPolling passes its empty-list guard.
		if (fallbackPollingCoroutines.Count > 0) {
			foreach (Coroutine c in fallbackPollingCoroutines) {
				StopCoroutine (c);
			}
			fallbackPollingCoroutines.Clear ();
		}
	}

	public void StartPinging() {
		// The null check keeps a single ping loop running however often this is called.
		if (pingCoroutine == null) {
			pingCoroutine = StartCoroutine(PingCoroutine());
		}
	}

	public void StopPinging() {
		// The handle is nulled so StartPinging can start a new loop.
		if (pingCoroutine != null) {
			StopCoroutine(pingCoroutine);
			pingCoroutine = null;
		}
	}
		
	private Coroutine StartCoroutineIfStillAlive (IEnumerator coroutine) {
		// Unity's overloaded equality makes this true once the behaviour has been destroyed, even
		// though the C# reference still exists. Network callbacks can arrive after that point, so
		// the coroutine is skipped with a log entry, and null is returned instead of a handle.
		if (this == null) {
			Logging.Log ("{0}: Not starting coroutine because {0} is no longer alive", Logging.GetLogPrefix(this));
			return null;
		}
		return StartCoroutine (coroutine);
	}

	// This coroutine performs the actual ping
	private IEnumerator PingCoroutine() {
		// The first ping is offset by half the client-server time difference. For example, a 3
		// second difference delays it by 1.5s. After that, pingPeriod is re-read each cycle, so a
		// config change applies from the next wait.
		yield return new WaitForSeconds((float)Singleton<TimeSyncStore>.Instance.ClientServerTimeDifference.TotalSeconds / 2.0f);
		while (true) {
			var timeSyncStore = Singleton<TimeSyncStore>.Instance;
			// When the time sync store exists, both server and client timestamps go with the ping;
			// otherwise the ping is sent without them.
			if(timeSyncStore != null)
				AuthManager.Ping(timeSyncStore.CurrentServerTimestamp,
				                 timeSyncStore.CurrentClientTimestamp);
			else AuthManager.Ping();

			yield return new WaitForSeconds(Singleton<ConfigStore>.Instance.pingPeriod);
		}
	}

	private IEnumerator ChatPollCoroutine () {
		while (true) {
			PerformChatPoll ();

			// The period is read on every pass, so changes to chatPollPeriod take effect after the
			// current wait.
			yield return new WaitForSeconds (Singleton<ConfigStore>.Instance.chatPollPeriod);
		}
	}

	private void PerformChatPoll() {
		// Sends the last known global message id, group chat id and group comment time. The
		// success callback is null, so only failures are handled here, by logging them.
		PollManager.PollChat(Singleton<ChatStore>.Instance.globalMessagesLastId, Singleton<ChatStore>.Instance.groupChatLastId,Singleton<ChatStore>.Instance.groupCommentLastModifyTime,
			null,
			KrakenUtility.GetDefaultFailureCallback ((data, message) => Logging.LogError("Error when polling chat: {0}", message)));
	}

	private IEnumerator UserCityPollCoroutine () {
		while (true) {
			PerformUserCityPoll ();
			yield return new WaitForSeconds (Singleton<ConfigStore>.Instance.userCityPollPeriod);
		}
	}

	private void PerformUserCityPoll() {
		// Requests the user city. The success callback is null, and failures are only logged.
		WorldManager.GetUserCity(null, KrakenUtility.GetDefaultFailureCallback((data, message) => Logging.LogError("Error when getting user city: {0}", message)));
	}

	public bool PerformWorldPoll(bool bypassPolledSegments, bool alwaysIncludeUserCity, bool allowConcurrentPolls){
		// Uses the segments WorldService marks as relevant in the current world. It returns
		// whether InternalPollWorld acted, meaning it issued a request or marked an empty set as
		// done.
		var segmentIds = WorldService.GetRelevantSegmentIds(alwaysIncludeUserCity);

		var worldId = Singleton<RealmStore>.Instance.currentWorldId;
		return InternalPollWorld(worldId, segmentIds, bypassPolledSegments, allowConcurrentPolls);
	}

    public bool PerformWorldPoll(RealmRange range, bool bypassPolledSegments, bool allowConcurrentPolls){
		// An invalid range returns false and issues no request.
		if (!range.IsValid)
			return false;

		var world = Singleton<RealmStore>.Instance.CurrentWorld;
		// Collects the segments covering the range's rectangle in the current world.
		var segmentIds = world.GetSegmentIds(range.Left, range.Bottom, range.Right, range.Top);
		return InternalPollWorld(world.worldId, segmentIds, bypassPolledSegments, allowConcurrentPolls);
	}

	private bool InternalPollWorld(int worldId, HashSet<int>segmentIds, bool bypassPolledSegments, bool allowConcurrentPolls) {
		// Decides whether to poll, and can shrink segmentIds in place. If another poll is in
		// progress and concurrency is not allowed, or the camera is moving, it returns false. When
		// bypassPolledSegments is set while subscribing, segments already polled or pending are
		// dropped. For example, from {1,2,3} with 2 polled and 3 pending, only {1} is requested.
		// The remaining ids become pending, then polled on success, or are freed on failure.
		var polled = false;

		RealmLoadingIndicatorController loadingIndicator = null;
		// The indicator is only used in realm view. Outside it, anyPollsInProgress is false and
		// concurrent polls cannot be blocked.
		if (SingletonBehaviour<NavigationController>.Instance.inRealmView)
			loadingIndicator = KrakenScreenController.Instance.realmLoadingIndicator;

		var anyPollsInProgress = loadingIndicator != null && loadingIndicator.isPolling;

		var realmCameraController = SingletonBehaviour<NavigationController>.Instance.realmCameraController;
		// Polls go ahead with no camera, while the camera is following, or when it is stopping
		// within two tile sizes. Otherwise the camera is treated as still panning and the poll is
		// skipped.
		var shouldPoll = realmCameraController == null || realmCameraController.IsFollowing || realmCameraController.IsStoppingWithin(RealmLayoutTileController.TILE_SIZE * 2.0f);

		if (!anyPollsInProgress || allowConcurrentPolls) {
			if (shouldPoll) {
				// Without bypass, or when not subscribing, segments that are pending or already
				// polled are requested again.
				if (bypassPolledSegments && KrakenApplication.Instance.remoteClient.IsSubscribing) {
					segmentIds.RemoveWhere(segmentId => polledSegmentIds.Contains(segmentId) || pendingSegmentIds.Contains(segmentId));
					// If every segment was filtered out, it returns false without touching the
					// indicator.
					if (segmentIds.Count <= 0)
						return false;
				}

				foreach (var segmentId in segmentIds)
					pendingSegmentIds.Add(segmentId);
				
				if(loadingIndicator != null) {
					//This waits a tad bit to show the loading indicator
					//this creates a "pause" clue to the player if they pan or zoom
					loadingIndicator.delay = WORLD_POLL_DELAY_TOLERANCE;
					loadingIndicator.isPolling = true;
				}

				// An empty set only reaches this point without bypass. It is passed straight to
				// the success handler, which just hides the indicator, and the call still returns
				// true.
				if(segmentIds.Count > 0) {
					RemoteSuccessCallback<JObject> pollWorldSuccess = delegate (JObject data) {
						// The closure captures the same set that was sent, so exactly those ids
						// move from pending to polled.
						OnPollWorldStateBySegmentsSuccess(segmentIds, loadingIndicator);
					};
					WorldManager.PollWorldStateBySegments(segmentIds, true, pollWorldSuccess,
						KrakenUtility.GetDefaultFailureCallback((data, message) => {
							// On failure the ids leave pending without being marked polled, so the
							// next bypassing poll requests them again.
							foreach (var segmentId in segmentIds) {
								pendingSegmentIds.Remove(segmentId);
								Logging.LogError("Error when polling world state: {0}", message);
							}
							if(loadingIndicator != null) {
								loadingIndicator.delay = 0;
								loadingIndicator.isPolling = false;
							}
						})
					);
				} else
					OnPollWorldStateBySegmentsSuccess(segmentIds, loadingIndicator);
				polled = true;
			}
		}

		return polled;
	}

	//These segments will be polled the next time InternalPollWorld is called
	//if WorldService includes the segments in its relevant segment list
	public void ExpirePolledSegments(HashSet<int> expiredSegmentIds) {
		polledSegmentIds.ExceptWith (expiredSegmentIds);
		// Removing them from pending as well means a request still in flight no longer blocks a
		// new one. If that earlier request later succeeds, it re-adds them as polled.
		pendingSegmentIds.ExceptWith (expiredSegmentIds);
	}

	private void OnPollWorldStateBySegmentsSuccess(IEnumerable<int> segmentIds, RealmLoadingIndicatorController loadingIndicator) {
		// Moves each segment from pending to polled, then clears the indicator's delay and polling
		// flag.
		foreach (var segmentId in segmentIds) {
			pendingSegmentIds.Remove(segmentId);
			polledSegmentIds.Add (segmentId);
		}
		
		if(loadingIndicator != null) {
			loadingIndicator.delay = 0;
			loadingIndicator.isPolling = false;
		}
	}

	private IEnumerator WorldPollCoroutine () {
		while (true) {
			// Polls without bypass, without forcing the user city and without concurrency. When
			// the poll was skipped, it retries after 1s instead of the full worldPollPeriod.
			var polled = PerformWorldPoll (false, false, false);
			yield return new WaitForSeconds(polled ? Singleton<ConfigStore>.Instance.worldPollPeriod : 1);
		}
	}

	private IEnumerator ClanRallyPollCoroutine () {
		// Reads the store once. Unlike the other loops, it waits a period before its first poll.
		var realmStore = Singleton<RealmStore>.Instance;
		while (true) {
			yield return new WaitForSeconds (Singleton<ConfigStore>.Instance.GameConfig.rallyPollPeriod);
			PerformClanRallyPoll (realmStore, false);
		}
	}

	public void PerformClanRallyPoll(RealmStore realmStore, bool retry = true) {
		// The success callback is null, and failures are only logged. The retry flag is passed
		// through to WorldManager.
		RemoteSuccessCallback<JObject> success = null;
		RemoteFailureCallback<JObject> failure = KrakenUtility.GetDefaultFailureCallback ((data, message) => Logging.LogError ("Error when polling clan rally state: {0}", message));
		WorldManager.PollClanRallyStateState (true, success, failure, retry);
	}

	private IEnumerator NoticePollCoroutine () {
		while (true) {
			PerformNoticePoll ();
			// Notices newer than the stored last id are requested on each pass.
			yield return new WaitForSeconds (Singleton<ConfigStore>.Instance.noticesPollPeriod);
		}
	}

	private void PerformNoticePoll() {
		PollManager.PollNotices(Singleton<NoticeStore>.Instance.lastId,
			null, 
			KrakenUtility.GetDefaultFailureCallback ((data, message) => Logging.LogError ("Error when polling notices: {0}", message)));
	}

	private IEnumerator MailPollCoroutine () {
		while (true) {
			PerformMailPoll ();
			// Mail newer than the stored last id is requested on each pass.
			yield return new WaitForSeconds (Singleton<ConfigStore>.Instance.mailPollPeriod);
		}
	}

	private void PerformMailPoll() {
		PollManager.PollMail(Singleton<MailStore>.Instance.lastId, 
			null,
			KrakenUtility.GetDefaultFailureCallback ((data, message) => Logging.LogError ("Error when polling mail: {0}", message)));
	}

	private IEnumerator QuestsPollCoroutine () {
		while (true) {
			// Requests quest changes since the store's lastUpdated. Failures are logged, and the
			// loop simply tries again next period.
			PollManager.PollQuests(Singleton<QuestStore>.Instance.lastUpdated, null,
				KrakenUtility.GetDefaultFailureCallback ((data, message) => Logging.LogError ("Error when polling quests: {0}", message)));
			yield return new WaitForSeconds (Singleton<ConfigStore>.Instance.questsPollPeriod);
		}
	}

	private IEnumerator CompetitionsPollCoroutine() {
		// Reads the store once. Each pass sends the known instance ids and the last update date.
		var competitionStore = Singleton<CompetitionStore>.Instance;
		while (true) {
			PollManager.PollCompetitions(competitionStore.competitionInstances.Keys,
				competitionStore.lastInstanceUpdatedDate,
				null,
				KrakenUtility.GetDefaultFailureCallback((data, message) => Logging.LogError("Error when polling competitions: {0}", message)));
			yield return new WaitForSeconds(Singleton<ConfigStore>.Instance.competitionsPollPeriod);
		}
	}

	private IEnumerator DelayedPollCallback(PollCallback callback, int id, object expected, float backOff, float delay = 0) {
		// The total wait is delay plus backOff. The callback receives the same backOff, so a
		// further failed check doubles it again. Because it runs as a coroutine of this behaviour,
		// OnDisable stops any pending retry.
		if (delay > 0)
			yield return new WaitForSeconds (delay);
		yield return new WaitForSeconds (backOff);
		callback (id, expected, backOff);
	}

    public void OnResearchUpdate() {
		// For each research in progress, the tracker for its id gets a listener. An existing one
		// is given the current research as its expected value; otherwise a new one registers
		// itself in pollListeners from its constructor. Listeners for research that has left the
		// store are only removed when their tracker is cleaned.
		foreach(var pair in Singleton<RequirementStore>.Instance.researches.Values) {
			var tracker = SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(TimerType.RESEARCH, pair.researchId);
			TimerPollListener listener = null;
			if(pollListeners.TryGetValue(tracker, out listener))
				listener.Update(PollResearch, pair);
			else
				new TimerPollListener(this, tracker, PollResearch, pair.researchId, pair, DEFAULT_INITIAL_BACKOFF);
		}
	}

    public void OnLandUpdate() {
		// A land can have up to three listeners, for construction, exploration and city combat,
		// each keyed by the land id. The exploration and combat ones carry no expected value, so
		// Update resets theirs to null.
		foreach(var pair in Singleton<LandStore>.Instance.lands) {
			if(pair.Value.construction != null) {
				var tracker = SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(TimerType.CONSTRUCTION, pair.Key);
				TimerPollListener listener = null;
				if(pollListeners.TryGetValue(tracker, out listener))
					listener.Update(PollConstruction, pair.Value.construction);
				else
					new TimerPollListener(this, tracker, PollConstruction, pair.Key, pair.Value.construction, DEFAULT_INITIAL_BACKOFF);
			}

			if (pair.Value.exploration != null) {
				var tracker = SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(TimerType.EXPLORATION, pair.Key);
				TimerPollListener listener = null;
				if(pollListeners.TryGetValue(tracker, out listener))
					listener.Update(PollExploration);
				else
					new TimerPollListener(this, tracker, PollExploration, pair.Key, null, DEFAULT_INITIAL_BACKOFF);
			}

			if (pair.Value.landCombat != null) {
				var tracker = SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(TimerType.CITY_COMBAT, pair.Key);
				TimerPollListener listener = null;
				if(pollListeners.TryGetValue(tracker, out listener))
					listener.Update(PollCityCombat);
				else
					new TimerPollListener(this, tracker, PollCityCombat, pair.Key, null, DEFAULT_INITIAL_BACKOFF);
			}
		}
	}

	public void OnTroopTrainingUpdate() {
		// The listener's expected value is the training record, and PollTroopTraining later
		// compares its amount with the store.
		foreach(var pair in Singleton<TroopStore>.Instance.troopTrainings) {
			var tracker = SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(TimerType.TRAINING, pair.Key);
			TimerPollListener listener = null;
			if(pollListeners.TryGetValue(tracker, out listener))
				listener.Update(PollTroopTraining, pair.Value);
			else
				new TimerPollListener(this, tracker, PollTroopTraining, pair.Key, pair.Value, DEFAULT_INITIAL_BACKOFF);
		}
	}

	public void OnTroopHealingUpdate() {
		// The listener's expected value is the healing record, and PollTroopHealing later compares
		// its amount with the store.
		foreach(var pair in Singleton<TroopStore>.Instance.troopHealings) {
			var tracker = SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(TimerType.HEALING, pair.Key);
			TimerPollListener listener = null;
			if(pollListeners.TryGetValue(tracker, out listener))
				listener.Update(PollTroopHealing, pair.Value);
			else
				new TimerPollListener(this, tracker, PollTroopHealing, pair.Key, pair.Value, DEFAULT_INITIAL_BACKOFF);
		}
	}

    public void OnHeroTierUpdate() {
		// Runs on changes to either heroes or tier timers. Listeners are keyed by hero type, and
		// the expected value is the timer holding the tier to reach.
		foreach(var timer in Singleton<HeroStore>.Instance.heroTierTimers.Values) {
			var tracker = SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(TimerType.HERO_TIER, timer.heroType);
			TimerPollListener listener = null;
			if(pollListeners.TryGetValue(tracker, out listener))
				listener.Update(PollHero, timer);
			else
				new TimerPollListener(this, tracker, PollHero, timer.heroType, timer, DEFAULT_INITIAL_BACKOFF);
		}
	}

    public void OnHeroRankUpdate() {
		// The same as the tier handler, but for rank timers. Both kinds of listener share
		// PollHero, which tells them apart by the timer's type.
		foreach(var timer in Singleton<HeroStore>.Instance.heroRankTimers.Values) {
			var tracker = SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(TimerType.HERO_RANK, timer.heroType);
			TimerPollListener listener = null;
			if(pollListeners.TryGetValue(tracker, out listener))
				listener.Update(PollHero, timer);
			else
				new TimerPollListener(this, tracker, PollHero, timer.heroType, timer, DEFAULT_INITIAL_BACKOFF);
		}
	}

	public void OnCraftingUpdate() {
		// The listener's expected value is the craft, and PollCrafting checks the equipment level
		// it names.
		foreach(var pair in Singleton<EquipmentStore>.Instance.crafts.Values) {
			var tracker = SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(TimerType.CRAFTING, pair.equipmentId);
			TimerPollListener listener = null;
			if(pollListeners.TryGetValue(tracker, out listener))
				listener.Update(PollCrafting, pair);
			else
				new TimerPollListener(this, tracker, PollCrafting, pair.equipmentId, pair, DEFAULT_INITIAL_BACKOFF);
		}
	}

	public void OnUnlockingUpdate() {
		// Keyed by the reward container instance id of each unlocking in progress.
		foreach(var pair in Singleton<ChestStore>.Instance.unlockings.Values){
			var tracker = SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(TimerType.CHEST_UNLOCKING, pair.rewardContainerInstanceId);
			TimerPollListener listener = null;
			if(pollListeners.TryGetValue(tracker, out listener))
				listener.Update(PollUnlocking, pair);
			else
				new TimerPollListener(this, tracker, PollUnlocking, pair.rewardContainerInstanceId, pair, DEFAULT_INITIAL_BACKOFF);
		}
	}

	public void OnDurationQuestsUpdate() {
		// Two fixed trackers, both with id 0, one for city and one for clan refreshes. The
		// listener ids 6 and 7 are how PollDurationQuestRefresh tells the two apart.
		AbstractTimerTracker tracker = null;
		TimerPollListener listener = null;

		tracker = SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(TimerType.QUESTING_CITY_DURATION_QUEST_REFRESH, 0);
		if (pollListeners.TryGetValue(tracker, out listener))
			listener.Update(PollDurationQuestRefresh);
		else
			new TimerPollListener(this, tracker, PollDurationQuestRefresh, 6, null, DEFAULT_INITIAL_BACKOFF);

		tracker = SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(TimerType.QUESTING_CLAN_DURATION_QUEST_REFRESH, 0);
		if (pollListeners.TryGetValue(tracker, out listener))
			listener.Update(PollDurationQuestRefresh);
		else
			new TimerPollListener(this, tracker, PollDurationQuestRefresh, 7, null, DEFAULT_INITIAL_BACKOFF);
	}

	/// <summary>
	/// While subscribing, returns worldCompletionPollDelay, which PollMarch and PollActivity use as
	/// their initial delay.
	/// </summary>
	private float GetCompletionPollDelay() {
		// do not do a delayed poll when we are not subscribing
		if (!KrakenApplication.Instance.remoteClient.IsSubscribing)
			return 0;
		else
			return Singleton<ConfigStore>.Instance.GameConfig.worldCompletionPollDelay;
	}

	public void OnMarchesUpdate(Dictionary<RealmKey, March> diff) {
		// Only diff keys are used. Each march is re-read from the store, and marches gone from it
		// or with no timer mapping are skipped. A new listener starts with a back-off of 1 instead
		// of the default.
		foreach (var pair in diff) {
            var realMarch = Singleton<RealmStore>.Instance.marches.GetValueOrNull(pair.Key);
			if (realMarch != null) {
				TimerType timerType;
				if(TimerTrackingController.marchToTimer.TryGetValue(realMarch.marchType, out timerType)) {
					var marchType = realMarch.marchType;
					var id = realMarch.objectId;
					var ownerUserId = realMarch.ownerUserId;
					var tracker = SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(timerType, id);
					TimerPollListener listener = null;
					PollCallback callbackOnClean = null;
					// Only marches owned by the current user get a clean callback. For others it
					// stays null, so Update also clears any earlier clean callback.
					if (ownerUserId == UserStore.Instance.gameUser.userId) {
						callbackOnClean = (int cId, object expectedValue, float backOff) => PollMarchOnClean(marchType, cId, expectedValue, backOff);
					}

					// The delay is captured when the listener is set up, not when its tracker
					// finishes.
					var pollDelay = GetCompletionPollDelay();
					if(pollListeners.TryGetValue(tracker, out listener)) {
						// An existing listener is only given the new march once the store shows
						// the change it was waiting for. Otherwise it keeps its old expected value
						// and callback.
						if (IsMarchPolled(listener.Expected as March)) {
							listener.Update(
								(int cId, object expectedValue, float backOff) => PollMarch(marchType, cId, expectedValue, backOff, pollDelay),
								realMarch,
								callbackOnClean);
						}
					}
					else
						new TimerPollListener(this, tracker,
							(int cId, object expectedValue, float backOff) => PollMarch(marchType, cId, expectedValue, backOff, pollDelay),
						    id,
							realMarch, 1, callbackOnClean);
				}
			}
		}
    }

    public void OnActivitiesUpdate(Dictionary<RealmKey, Activity> diff) {
		foreach (var pair in diff) {
			var realActivity = Singleton<RealmStore>.Instance.activities.GetValueOrNull(pair.Key);
			// Only activities with a scheduled time or an end time get a listener.
			if (realActivity != null && (realActivity.scheduledTime != null || realActivity.endTime != null)) {
				TimerType timer;
				if(TimerTrackingController.activityToTimer.TryGetValue(realActivity.activityType, out timer)) {
					var activityType = realActivity.activityType;
					var activityId = realActivity.objectId;
					var ownerUserId = realActivity.ownerUserId;
                    var activityDataNeedsPoll = false;
					var tracker = SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(timer, activityId);
					TimerPollListener listener = null;

					// Every activity gets a clean callback. PollActivityOnClean itself decides
					// whether the owner needs a user-state poll.
					var callbackOnClean = new PollCallback((int id, object expected, float backOff) => PollActivityOnClean(activityType, id, expected, backOff, true));

					var pollDelay = GetCompletionPollDelay();
					if(pollListeners.TryGetValue(tracker, out listener)) {
						var oldActivity = listener.Expected as Activity;
						// Data is re-requested when an activity the listener already knew only now
						// gains an end time.
						var endTimeSetLater = oldActivity.endTime == null && realActivity.endTime != null;
						if(IsActivityPolled(listener.Expected as Activity)) {
              				listener.Update(
								(int cId, object expected, float backOff) => PollActivity(activityType, cId, expected, backOff, true, pollDelay),
								realActivity,
								callbackOnClean);
						}

						activityDataNeedsPoll = endTimeSetLater;
					} else {
						new TimerPollListener(this, tracker,
							(int cId, object expected, float backOff) => PollActivity(activityType, cId, expected, backOff, true, pollDelay),
						    activityId,
							realActivity, 1, callbackOnClean);
						 
						// A newly seen activity always counts as needing its data.
						activityDataNeedsPoll = true;
					}

					if(activityDataNeedsPoll && !IsActivityDataAvailable(realActivity)) {
						// battle just started, data is not available yet
						float data_poll_delay = Singleton<ConfigStore>.Instance.GameConfig.activityDataPollDelay;
						// A configured delay of zero or less falls back to 2s. For example, an
						// activityDataPollDelay of 0 schedules PollActivityData 2s from now.
						if (data_poll_delay <= 0)
							data_poll_delay = 2;
						SingletonBehaviour<TimerTrackingController>.Instance.ScheduleCallbackFromNow (delegate {
							PollActivityData (activityType, activityId, realActivity, data_poll_delay);
						}, data_poll_delay);
					}
				}
			}
		}
	}

    public void OnCompetitionsUpdate() {
		// Existing listeners are always updated. A new one is only created while the tracker is
		// not finished.
		foreach(var instance in Singleton<CompetitionStore>.Instance.competitionInstances.Values) {
			var tracker = SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(TimerType.COMPETITION_COOLDOWN, instance.instanceId);
			TimerPollListener listener = null;
			if (pollListeners.TryGetValue(tracker, out listener))
				listener.Update(PollCompetitions, instance);
			// only add listener if competition has not finished
			else if (tracker.State != TimerState.STATE_FINISHED)
				new TimerPollListener(this, tracker, PollCompetitions, instance.instanceId, instance, DEFAULT_INITIAL_BACKOFF);
		}
	}

	public void PollResearch(int id, object expected, float backOff) {
		// Research counts as complete when the user requirement exists at or above the expected
		// level and no research for that id remains. Otherwise, and on failure, it retries through
		// a coroutine with the back-off doubled.
		PollManager.PollResearch(delegate (PollResearchPacket response) {
			var expectedValue = expected as Research;
			var researchCompleted = false;
			if(Singleton<RequirementStore>.Instance.userRequirements.ContainsKey(id) &&
					Singleton<RequirementStore>.Instance.userRequirements[id].level >= expectedValue.level &&
					!Singleton<RequirementStore>.Instance.researches.ContainsKey(id))
				researchCompleted = true;
			
			if(!researchCompleted) {
				backOff = Mathf.Min(backOff * 2, MAX_POLL_WAIT);
				//POLL AGAIN, it is in differing progress
				StartCoroutineIfStillAlive(DelayedPollCallback(PollResearch, id, expected, backOff));
				Logging.LogWarning("{0}: Poll research did not finish as expected.  Scheduling retry after {1}s", Logging.GetLogPrefix(this), backOff);
			}
		},
		KrakenUtility.GetDefaultFailureCallback((data, message) => {
			Logging.LogError("Error when polling research: {0}", message);
			backOff = Mathf.Min(backOff * 2, MAX_POLL_WAIT);
			StartCoroutineIfStillAlive(DelayedPollCallback(PollResearch, id, expected, backOff));
		}));
	}

	public void PollConstruction(int id, object expected, float backOff) {
		// Polls the land, sending the latest notice id. Completion here needs all three of these:
		// a building exists, no construction remains, and the building's level equals the expected
		// level.
		CityManager.PollLand (id, Singleton<NoticeStore>.Instance.lastId, delegate(JObject data) {
			var expectedValue = expected as Construction;
			//The construction was completed as long as either the level of the building
			//is what we expected, or there is no construction
			var constructionComplete = false;
			if (Singleton<LandStore>.Instance.lands.ContainsKey (id)) {
				var building = Singleton<LandStore>.Instance.lands[id].userBuilding;
				var construction = Singleton<LandStore>.Instance.lands[id].construction;
				if (building != null && construction == null && building.level == expectedValue.level) {
					constructionComplete = true;
				}
			}

			if (!constructionComplete) {
				backOff = Mathf.Min (backOff * 2, MAX_POLL_WAIT);
				StartCoroutineIfStillAlive (DelayedPollCallback (PollConstruction, id, expected, backOff));
				Logging.LogWarning("{0}: Poll construction did not finish as expected.  Scheduling retry after {1}s", Logging.GetLogPrefix(this), backOff);
			}
		},
		KrakenUtility.GetDefaultFailureCallback((data, message) => {
			Logging.LogError("Error when polling construction: {0}", message);
			backOff = Mathf.Min(backOff * 2, MAX_POLL_WAIT);
			StartCoroutineIfStillAlive (DelayedPollCallback (PollConstruction, id, expected, backOff));
		}, null, false));
	}

	public void PollExploration(int id, object expected, float backOff) {
		// Completion only needs the land's exploration to be gone. This lookup uses the indexer,
		// so the land must still be in the store.
		CityManager.PollLand (id, Singleton<NoticeStore>.Instance.lastId, delegate(JObject data) {
			var explorationComplete = false;
			if (Singleton<LandStore>.Instance.lands [id].exploration == null)
				explorationComplete = true;

			if (!explorationComplete) {
				backOff = Mathf.Min (backOff * 2, MAX_POLL_WAIT);
				StartCoroutineIfStillAlive (DelayedPollCallback (PollExploration, id, expected, backOff));
				Logging.LogWarning("{0}: Poll exploration did not finish as expected.  Scheduling retry after {1}s", Logging.GetLogPrefix(this), backOff);
			}
		},
		KrakenUtility.GetDefaultFailureCallback((data, message) => {
			Logging.LogError("Error when polling exploration: {0}", message);
			backOff = Mathf.Min(backOff * 2, MAX_POLL_WAIT);
			StartCoroutineIfStillAlive (DelayedPollCallback (PollExploration, id, expected, backOff));
		}, null, false));
	}

	public void PollCityCombat(int id, object expected, float backOff) {
		CityManager.PollLand (id, Singleton<NoticeStore>.Instance.lastId, delegate (JObject data) {
			var cityCombatComplete = false;
			Land land = null;
			// A land that is missing, null, or without combat all count as complete.
			if (!Singleton<LandStore>.Instance.lands.TryGetValue (id, out land) || land == null || land.landCombat == null)
                cityCombatComplete = true;

			if (!cityCombatComplete) {
				backOff = Mathf.Min (backOff * 2, MAX_POLL_WAIT);
				StartCoroutineIfStillAlive (DelayedPollCallback (PollCityCombat, id, expected, backOff));
				Logging.LogWarning ("{0}: Poll city combat did not finish as expected.  Scheduling retry after {1}s", Logging.GetLogPrefix (this), backOff);
			}
		}, 
		KrakenUtility.GetDefaultFailureCallback ((data, message) => {
			Logging.LogError ("Error when polling citycombat: {0}", message);
			backOff = Mathf.Min (backOff * 2, MAX_POLL_WAIT);
			StartCoroutineIfStillAlive (DelayedPollCallback (PollCityCombat, id, expected, backOff));
		})
		);
	}

	private void PollTroopHealing(int id, object expected, float backOff) {
		PollManager.PollTroopHealing (delegate (PollTroopHealingPacket pollTroopHealingPacket) {
			var expectedValue = expected as TroopHealing;
			var healingComplete = false;
			// The healing counts as done once its entry is gone, or once its amount differs from
			// the expected one, so any change in amount ends the polling.
			if (!Singleton<TroopStore>.Instance.troopHealings.ContainsKey (id) || Singleton<TroopStore>.Instance.troopHealings [id].amount != expectedValue.amount) {
				healingComplete = true;
			}

			if (!healingComplete) {
				backOff = Mathf.Min (backOff * 2, MAX_POLL_WAIT);
				StartCoroutineIfStillAlive (DelayedPollCallback (PollTroopHealing, id, expected, backOff));
				Logging.LogWarning("{0}: Poll troop healing did not finish as expected.  Scheduling retry after {1}s", Logging.GetLogPrefix(this), backOff);
			}
		}, 
		KrakenUtility.GetDefaultFailureCallback((data, message) => {
			Logging.LogError("Error when polling troop healing: {0}", message);
			backOff = Mathf.Min(backOff * 2, MAX_POLL_WAIT);
			StartCoroutineIfStillAlive (DelayedPollCallback (PollTroopHealing, id, expected, backOff));
		})
		);
	}

	private void PollTroopTraining(int id, object expected, float backOff) {
		PollManager.PollTroopTraining (delegate (PollTroopTrainingPacket pollTroopTrainingPacket) {
			var expectedValue = expected as TroopTraining;
			var trainingComplete = false;
			// The same rule as healing: the entry is gone, or its amount differs from the expected
			// amount.
			if (!Singleton<TroopStore>.Instance.troopTrainings.ContainsKey (id) || Singleton<TroopStore>.Instance.troopTrainings [id].amount != expectedValue.amount) {
				trainingComplete = true;
			}

			if (!trainingComplete) {
				backOff = Mathf.Min (backOff * 2, MAX_POLL_WAIT);
				StartCoroutineIfStillAlive (DelayedPollCallback (PollTroopTraining, id, expected, backOff));
				Logging.LogWarning("{0}: Poll troop training did not finish as expected.  Scheduling retry after {1}s", Logging.GetLogPrefix(this), backOff);
			}
		}, 
		KrakenUtility.GetDefaultFailureCallback((data, message) => {
			Logging.LogError("Error when polling troop training: {0}", message);
			backOff = Mathf.Min(backOff * 2, MAX_POLL_WAIT);
			StartCoroutineIfStillAlive (DelayedPollCallback (PollTroopTraining, id, expected, backOff));
		})
		);
	}

	public void PollHero(int heroType, object expected, float backOff) {
		var tierTimer = expected as HeroTierTimer;
		var rankTimer = expected as HeroRankTimer;
		// A wrong expected type is logged, but the request still goes out. With neither timer type
		// set, completion can never hold, so retries continue up to the cap.
		if (rankTimer == null && tierTimer == null) {
			Logging.LogError("Error when attempting to polling hero: expected value is not a HeroTierTimer or HeroRankTimer");
		}

		HeroManager.GetHeroGamestate ((int)heroType, delegate (JObject data) {
			var heroComplete = false;
			UserHero heroCache = null;
			if (Singleton<HeroStore>.Instance.userHeroes.TryGetValue (heroType, out heroCache)) {
				// Complete when the cached hero has reached the timer's expected tier or rank and
				// no timer of that kind remains for the hero type.
				if (tierTimer != null && heroCache.heroTier == tierTimer.expectedValue && !Singleton<HeroStore>.Instance.heroTierTimers.ContainsKey (heroType)) {
					heroComplete = true;
				}
				if (rankTimer != null && heroCache.heroRank == rankTimer.expectedValue && !Singleton<HeroStore>.Instance.heroRankTimers.ContainsKey (heroType)) {
					heroComplete = true;
				}
			}

			if (!heroComplete) {
				backOff = Mathf.Min (backOff * 2, MAX_POLL_WAIT);
				StartCoroutineIfStillAlive (DelayedPollCallback (PollHero, heroType, expected, backOff));
				Logging.LogWarning("{0}: Poll hero of type {1} did not finish as expected.  Scheduling retry after {2}s", Logging.GetLogPrefix(this), expected.GetType().Name, backOff);
			}
		}, 
		KrakenUtility.GetDefaultFailureCallback((data, message) => {
			Logging.LogError("Error when polling hero: {0}", message);
			backOff = Mathf.Min(backOff * 2, MAX_POLL_WAIT);
			StartCoroutineIfStillAlive (DelayedPollCallback (PollHero, heroType, expected, backOff));
		})
		);
	}

	public void PollCrafting(int id, object expected, float backOff) {
		PollManager.PollEquipment (delegate (JObject data) {
			var expectedValue = expected as Crafting;
			var craftingComplete = false;
			// Complete when the equipment exists at or above the expected level and no craft for
			// that id remains.
			if(Singleton<EquipmentStore>.Instance.userEquipment.ContainsKey(id) &&
				Singleton<EquipmentStore>.Instance.userEquipment[id].level >= expectedValue.equipmentLevel &&
				!Singleton<EquipmentStore>.Instance.crafts.ContainsKey(id))
				craftingComplete = true;

			if (!craftingComplete) {
				backOff = Mathf.Min (backOff * 2, MAX_POLL_WAIT);
				StartCoroutineIfStillAlive (DelayedPollCallback (PollCrafting, id, expected, backOff));
				Logging.LogWarning("{0}: Poll crafting did not finish as expected.  Scheduling retry after {1}s", Logging.GetLogPrefix(this), backOff);
			}
		}, 
		KrakenUtility.GetDefaultFailureCallback((data, message) => {
			Logging.LogError("Error when polling equipment: {0}", message);
			backOff = Mathf.Min(backOff * 2, MAX_POLL_WAIT);
			StartCoroutineIfStillAlive (DelayedPollCallback (PollCrafting, id, expected, backOff));
		})
		);
	}

	public void PollUnlocking (int id, object expected, float backOff) {
		// The check uses the unlocking's own instance id, not the listener id passed in.
		PollManager.PollUnlocking (delegate (JObject data) {
			var unlockingValue = expected as Unlocking;
			var unlockingComplete = false;
			// The unlocking is done when neither a locked chest nor an unlocking with that instance id
			// is left.
			if(!Singleton<ChestStore>.Instance.lockedChests.ContainsKey(unlockingValue.rewardContainerInstanceId) &&
				!Singleton<ChestStore>.Instance.unlockings.ContainsKey(unlockingValue.rewardContainerInstanceId))
				unlockingComplete = true;

			if (!unlockingComplete) {
				backOff = Mathf.Min (backOff * 2, MAX_POLL_WAIT);
				StartCoroutineIfStillAlive (DelayedPollCallback (PollUnlocking, id, expected, backOff));
				Logging.LogWarning("{0}: Poll unlocking did not finish as expected.  Scheduling retry after {1}s", Logging.GetLogPrefix(this), backOff);
			}
		}, 
		KrakenUtility.GetDefaultFailureCallback((data, message) => {
			Logging.LogError("Error when polling unlocking: {0}", message);
			backOff = Mathf.Min(backOff * 2, MAX_POLL_WAIT);
			StartCoroutineIfStillAlive (DelayedPollCallback (PollUnlocking, id, expected, backOff));
		})
		);
	}

	bool IsMarchPolled(March expected) {
		// A march counts as polled when it is gone, when its stationing flag changed while the
		// expected march was not returning (an arrival), or when its returning flag changed. For
		// example, if the expected march was not stationing and not returning, and the stored one
		// is now stationing, it returns true.
		var polled = false;
        var realMarch = Singleton<RealmStore>.Instance.marches.GetValueOrNull(expected.key);
		if (realMarch == null) {
			polled = true;
		} else {
			var new_arrival = realMarch.isStationing != expected.isStationing && !expected.returning;
			var new_return = expected.returning != realMarch.returning;
			polled = new_arrival || new_return;
		}

		return polled;
	}

	void PollMarch(MarchType marchType, int id, object expected, float backOff, float initialDelay = 0.0f) {
		// A positive initial delay reschedules this same call with zero delay through
		// TimerTrackingController, which is outside this behaviour's coroutines.
		if (initialDelay > 0.0f) {
			SingletonBehaviour<TimerTrackingController>.Instance.ScheduleCallbackFromNow(
				() => PollMarch(marchType, id, expected, backOff, 0.0f),
				initialDelay
			);
			return;
		}

		var expectedMarch = expected as March;
		// Nothing is requested if the store already shows the change.
		if (!IsMarchPolled(expectedMarch)) {
			WorldManager.GetUserMarch((int)marchType, id,
				delegate(JObject data) {
					if (!IsMarchPolled(expectedMarch)) {
						// The doubling happens on this call's copy of backOff, so the listener's
						// own back-off is unchanged.
						backOff = Mathf.Min(backOff * 2, MAX_POLL_WAIT);
						SingletonBehaviour<TimerTrackingController>.Instance.ScheduleCallbackFromNow(
							 () => PollMarch(marchType, id, expected, backOff, 0.0f),
							backOff
						);
						Logging.LogWarning("{0}: Poll march completion did not finish as expected. Scheduling retry after {1}s", Logging.GetLogPrefix(this), backOff);
					} else {
						TimerType timerType;
						if(TimerTrackingController.marchToTimer.TryGetValue(marchType, out timerType)) {
							var tracker = SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(timerType, id);
							TimerPollListener listener = tracker != null ? pollListeners.GetValueOrNull(tracker) : null;
                            // Once the change is seen, the listener for that tracker, if any, gets
                            // its starting back-off back.
                            listener?.ResetBackOff();
						}
					}
				},
				KrakenUtility.GetDefaultFailureCallback((data, message) => {
					Logging.LogError("Error polling march arrival/returning: {0}", message);
					// Even after a failure, the store may already have been updated by another
					// response, so it only retries when the change is still missing.
					if (!IsMarchPolled(expectedMarch)) {
						backOff = Mathf.Min(backOff * 2, MAX_POLL_WAIT);
						SingletonBehaviour<TimerTrackingController>.Instance.ScheduleCallbackFromNow(
							() => PollMarch(marchType, id, expected, backOff, 0.0f),
							backOff
						);
					}
				})
			);
		}
	}

	void PollMarchOnClean(MarchType marchType, int id, object expected, float backOff) {
		// Requests the user's world state for a cleaned march, sending the latest notice id. Only
		// failures retry, with the back-off doubled and capped.
		PollManager.PollWorldUserState((int)marchType, id, Singleton<NoticeStore>.Instance.lastId, null,
			KrakenUtility.GetDefaultFailureCallback(
				(data, message) => {
					Logging.LogError("Error polling world user state for march ({0}, {1}): {2}", marchType, id, message);
					backOff = Mathf.Min(backOff * 2, MAX_POLL_WAIT);
					SingletonBehaviour<TimerTrackingController>.Instance.ScheduleCallbackFromNow(
						() => PollMarchOnClean(marchType, id, expected, backOff),
						backOff
					);
				}
			)
		);
	}

	bool IsActivityDataAvailable(Activity activity) {
		// Only combat activities need data. A scheduled combat with no end time just needs a
		// result entry, while any other combat needs a completed result. Every other activity type
		// returns true.
		var activity_data_available = true;
		if (activity.activityType == ActivityType.COMBAT) {
			bool isFutureCombat = activity.IsScheduled && !activity.endTime.HasValue;
			if(isFutureCombat) {
				activity_data_available = Singleton<CombatStore>.Instance.combatResults.ContainsKey(activity.objectId);
			} else {
				var combat = Singleton<CombatStore>.Instance.combatResults.GetValueOrNull(activity.objectId);
				activity_data_available = combat != null && combat.completed;
			}
		}
		return activity_data_available;
	}

	void PollActivityData(ActivityType activityType, int id, object expected, float backOff) {
		var expectedActivity = expected as Activity;
		// Data is only fetched if the player sees this activity in realm view or owns it.
		// Otherwise the chain stops here with no retry.
		bool showingRealm = SingletonBehaviour<NavigationController>.Instance.inRealmView && (SingletonBehaviour<RealmController>.Instance.GetActivityController(expectedActivity.key) != null);
		if (showingRealm || expectedActivity.OwnedByMe) {
			// Since non-combat activities always report their data as available, the combat
			// request and the site fetch below only run for combat activities.
			if(!IsActivityDataAvailable(expectedActivity)) {
				//Current player is seeing combat in world, so they need to poll the combat
				if (activityType == ActivityType.COMBAT) {
					RemoteSuccessCallback<JObject> success = delegate(JObject data) {
						// success maybe triggered by a different observation api call, we must also get the combat results
						if (!IsActivityDataAvailable (expectedActivity)) {
							backOff = Mathf.Min (backOff * 2, MAX_POLL_WAIT);
							SingletonBehaviour<TimerTrackingController>.Instance.ScheduleCallbackFromNow (
								() => PollActivityData (activityType, id, expected, backOff), backOff);
						}
					};
					RemoteFailureCallback<JObject> failure = KrakenUtility.GetDefaultFailureCallback (
						(jObject, message) => {
							// if we failed we still need to check if we got a success result, concurrency stuff
							if (!IsActivityDataAvailable (expectedActivity)) {
								backOff = Mathf.Min (backOff * 2, MAX_POLL_WAIT);
								SingletonBehaviour<TimerTrackingController>.Instance.ScheduleCallbackFromNow (
									() => PollActivityData (activityType, id, expected, backOff), backOff);
							}
						});
					CombatManager.GetCombat (id, success, failure);
				}
				// While not subscribing, the activity's site object is fetched once for resource
				// nodes and small PvE sites, with no retry. Other site types are not fetched.
				if(!KrakenApplication.Instance.remoteClient.IsSubscribing) {
					switch(expectedActivity.siteObjectType)
					{
						case (int)WorldModelType.RESOURCE_NODE:
							WorldManager.GetResourceNodeInstance(expectedActivity.siteObjectId, null, null, true);
							break;
						case (int)WorldModelType.PVE_SMALL:
							WorldManager.GetSmallPve(expectedActivity.siteObjectId, null, null, true);
							break;
					}
                }
			}
		}
	}

	bool IsActivityPolled(Activity expected) {
		// An activity counts as polled when it is gone from the store or its progress has changed.
		var polled = false;
        var realActivity = Singleton<RealmStore>.Instance.activities.GetValueOrNull(expected.key);
		if (realActivity == null) {
            polled = true;
		} else {
			var newProgress = expected.activityProgress != realActivity.activityProgress;
			polled = newProgress;
		}

		return polled;
	}

	void PollActivity(ActivityType activityType, int id, object expected, float backOff, bool pollActivityData = false, float initialDelay = 0.0f) {
		// The data poll is scheduled before the initial-delay branch, and the rescheduled call
		// passes false, so it is scheduled only once per listener callback. A configured delay of
		// zero or less becomes 2s.
		if (pollActivityData) {
			float data_poll_delay = Singleton<ConfigStore>.Instance.GameConfig.activityDataPollDelay;
			if (data_poll_delay <= 0)
				data_poll_delay = 2;
			SingletonBehaviour<TimerTrackingController>.Instance.ScheduleCallbackFromNow (
				() => PollActivityData (activityType, id, expected, backOff),
				data_poll_delay);
		}

		if (initialDelay > 0.0f) {
			SingletonBehaviour<TimerTrackingController>.Instance.ScheduleCallbackFromNow(
				() => PollActivity(activityType, id, expected, backOff, false, 0.0f),
				initialDelay
			);
			return;
		}

		var expectedActivity = expected as Activity;
		// Works like PollMarch: it fetches only while the change is missing and retries with
		// doubled back-off. The difference is that success does not reset the listener's back-off.
		if (!IsActivityPolled(expectedActivity)) {
			WorldManager.GetUserActivity((int)activityType, id,
				delegate(JObject data) {
					if (!IsActivityPolled(expectedActivity)) {
						backOff = Mathf.Min(backOff * 2, MAX_POLL_WAIT);
						SingletonBehaviour<TimerTrackingController>.Instance.ScheduleCallbackFromNow(
							() => PollActivity(activityType, id, expected, backOff, false, 0.0f),
							backOff
						);
						Logging.LogWarning("{0}: Poll activity completion did not finish as expected. Scheduling retry after {1}s", Logging.GetLogPrefix(this), backOff);
					}
				},
				KrakenUtility.GetDefaultFailureCallback((data, message) => {
					Logging.LogError("Error polling activity start/completion: {0}", message);
					if (!IsActivityPolled(expectedActivity)) {
						backOff = Mathf.Min(backOff * 2, MAX_POLL_WAIT);
						SingletonBehaviour<TimerTrackingController>.Instance.ScheduleCallbackFromNow(
							() => PollActivity(activityType, id, expected, backOff, false, 0.0f),
							backOff
						);
					}
				})
			);
		}
	}

	void PollActivityOnClean(ActivityType activityType, int id, object expected, float backOff, bool pollActivityData = false) {
		var activity = expected as Activity;

		//Observed player activity is the end of a local player march
		//we need to poll any missed rewards of our civ
		var isUserActivity = activity.ownerUserId == UserStore.Instance.gameUser.userId;
		// Only the current user's activities trigger a user-state poll. Its retries pass the
		// default false for pollActivityData, so the data poll is not repeated.
		if (isUserActivity) {
			PollManager.PollWorldUserState((int)activityType, id, Singleton<NoticeStore>.Instance.lastId, null,
				KrakenUtility.GetDefaultFailureCallback(
					(data, message) => {
						Logging.LogError("Error polling world user state for activity ({0}, {1}): {2}", activityType, id, message);
						backOff = Mathf.Min(backOff * 2, MAX_POLL_WAIT);
						SingletonBehaviour<TimerTrackingController>.Instance.ScheduleCallbackFromNow(
							() => PollActivityOnClean(activityType, id, expected, backOff),
							backOff
						);
					}
				)
			);
		}

		// A march linked to this activity is checked too, starting with the default back-off,
		// which doubles on each retry.
		var marchesByWorldModelTypeDict = Singleton<RealmStore>.Instance.marchesByWorldModelType;
		Dictionary<RealmKey, March> marchesByRealmKey;
		marchesByWorldModelTypeDict.TryGetValue(WorldModelType.ACTIVITY, out marchesByRealmKey);
		if(marchesByRealmKey != null)
		{
			var march = marchesByRealmKey.GetValueOrNull(activity.key);
			if (march != null)
				PollMarch(march.marchType, march.objectId, march, DEFAULT_INITIAL_BACKOFF, GetCompletionPollDelay());
		}

		// Data is polled at once here, with no delay.
		if (pollActivityData)
			PollActivityData (activityType, id, expected, backOff);
	}

	void PollDurationQuestRefresh(int id, object expected, float backOff) {
		// Listener id 6 refreshes city quests and 7 refreshes clan quests. Id 7 makes no request
		// outside a group, and any other id requests NON_QUEST.
		var type = QuestType.NON_QUEST;
		if (id == 6)
			type = QuestType.CITY_TIMER_QUEST;
		else if (id == 7) {
			// if we're not in a clan, dont bother polling
			if (!Singleton<GroupStore>.Instance.isInGroup)
				return;
			type = QuestType.CLAN_TIMER_QUEST;
		}

		DurationQuestManager.GetQuestsByType(type, delegate (JObject data) {
			GetDurationQuestsSuccess (id, expected, backOff);
		}, KrakenUtility.GetDefaultFailureCallback(delegate (JObject data, string message) {
			GetDurationQuestsFailure (message, id, expected, backOff);
		})
		);

	}
	private void GetDurationQuestsSuccess (int id, object expected, float backOff) {
		// After a refresh, if the next refresh time is set but already at or before server time,
		// the server has not rolled over yet, so it retries. A refresh time of 0, including for
		// any id other than 6 or 7, means no retry.
		int refreshTime = 0;
		if (id == 6)
			refreshTime = Singleton<DurationQuestStore>.Instance.NextCityQuestRefresh;
		else if (id == 7)
			refreshTime = Singleton<DurationQuestStore>.Instance.NextClanQuestRefresh;

		if(refreshTime > 0 && KrakenUtility.TimestampToDateTime (refreshTime) <= Singleton<TimeSyncStore>.Instance.CurrentServerTime) {
			backOff = Mathf.Min(backOff * 2, MAX_POLL_WAIT);
			StartCoroutineIfStillAlive (DelayedPollCallback (PollDurationQuestRefresh, id, expected, backOff));
			Logging.LogWarning("{0}: Poll duration quest refresh did not finish as expected.  Scheduling retry after {1}s", Logging.GetLogPrefix(this), backOff);
		}
    }

	private void GetDurationQuestsFailure (string message, int id, object expected, float backOff) {
		Logging.LogError("Error when refreshing quests: {0}", message);
		// Each failure doubles the back-off and retries through a coroutine, so OnDisable stops
		// the chain.
		backOff = Mathf.Min(backOff * 2, MAX_POLL_WAIT);
		StartCoroutineIfStillAlive (DelayedPollCallback (PollDurationQuestRefresh, id, expected, backOff));
	}

	private void PollCompetitions (int id, object expected, float backOff) {
		// Ignores id and expected for the request and polls every known instance. Success is not
		// checked; only failures retry.
		PollManager.PollCompetitions(Singleton<CompetitionStore>.Instance.competitionInstances.Keys,
				Singleton<CompetitionStore>.Instance.lastInstanceUpdatedDate,
				null,
				KrakenUtility.GetDefaultFailureCallback(
					(data, message) =>
					{
						Logging.LogError("Error when polling competitions: {0}", message);
						backOff = Mathf.Min(backOff * 2, MAX_POLL_WAIT);
						StartCoroutineIfStillAlive(DelayedPollCallback(PollCompetitions, id, expected, backOff));
					})
				);
	}

	/// <summary>
	/// Links a timer tracker's state to poll callbacks. The constructor subscribes to the tracker
	/// and adds the listener to the controller's dictionary. Dictionary.Add throws on a duplicate
	/// key, which is why every caller first looks up an existing listener.
	/// </summary>
	protected class TimerPollListener {
		private PollController controller;
		private AbstractTimerTracker tracker;
		private PollCallback callback;
		private int id;
		private object expected;
		/// <summary>
		/// The back-off given at construction, which ResetBackOff restores.
		/// </summary>
		private float originalBackOff;
		private float backOff;

		private PollCallback callbackOnClean;
		/// <summary>
		/// True once a callback has fired since the last Update.
		/// </summary>
		private bool hasPolled;

		public TimerPollListener(PollController controller, AbstractTimerTracker tracker, PollCallback callback, int id = -1, object expected = null, float backOff = DEFAULT_INITIAL_BACKOFF, PollCallback callbackOnClean = null) {
			this.controller = controller;
			this.tracker = tracker;
			this.callback = callback;
			this.id = id;
			this.expected = expected;
			this.originalBackOff = backOff;
			this.backOff = backOff;
			this.callbackOnClean = callbackOnClean;
			this.hasPolled = false;

			tracker.ObserveState(OnStateUpdate, true);
			controller.pollListeners.Add(tracker, this);
		}

		public object Expected {
			get {
				return expected;
			}
		}

		/// <summary>
		/// Replaces the callback, the expected value and the clean callback; their defaults clear
		/// any omitted value to null. If the tracker is already finished and the old callback had
		/// fired, it fires again at once, so the new expected value is checked without waiting for
		/// another state change.
		/// </summary>
		public void Update(PollCallback callback, object expected = null, PollCallback callbackOnClean = null) {
			this.callback = callback;
			this.expected = expected;
			this.callbackOnClean = callbackOnClean;
			var hasBeenFinishedBefore = hasPolled;
			hasPolled = false;
			if (tracker.State == TimerState.STATE_FINISHED && hasBeenFinishedBefore) {
				OnStateUpdate (TimerState.STATE_FINISHED);
			}
		}
		public void OnStateUpdate(TimerState state) {
			// On cleaning, the listener unsubscribes and removes itself before the clean callback
			// runs. A later store update therefore builds a fresh listener.
			if (state == TimerState.STATE_CLEANED) {
				tracker.RemoveStateObservation(OnStateUpdate);
				controller.pollListeners.Remove(tracker);
				tracker = null;

				if (callbackOnClean != null) {
					callbackOnClean(id, expected, backOff);
					hasPolled = true;
				}
			}

			if (state == TimerState.STATE_FINISHED) {
				// Fires with the current back-off each time a finished state is reported.
				callback(id, expected, backOff);
				hasPolled = true;
			}
		}

		public void Destroy () {
			// The null check makes repeated calls harmless, and also covers a listener already
			// removed by cleaning.
			if (tracker != null) {
				tracker.RemoveStateObservation(OnStateUpdate);
				controller.pollListeners.Remove(tracker);
				tracker = null;
			}
		}

		public void ResetBackOff() {
			backOff = originalBackOff;
		}
	}

	/// <summary>
	/// The shared signature for all poll methods and for DelayedPollCallback. The id and expected
	/// value come from the listener, and backoff is the wait to use before the next retry.
	/// </summary>
	protected delegate void PollCallback(int id, object expected, float backoff);
}
