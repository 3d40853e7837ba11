using System;
using System.Collections.Generic;
using JALMELIO.Observation;
using UnityEngine;

/// <summary>
/// Follows one timed model (a construction, a research, a march...) and turns its times into a
/// TimerState: unused without a model, unstarted, running (or helpable), free within the free
/// speedup period, finished, cleaned once removed. State changes are pushed to state observers at
/// once; observers of ticks hear once a second (from TimerTrackingController) while the state
/// counts down. The next change is scheduled with TimerTrackingController, so states move on even
/// when nothing ticks. Subclasses give the times from their model.
/// </summary>
public abstract class AbstractTimerTracker
{
	protected int id;
	protected TimerType timerType;
	protected TimerState state = TimerState.STATE_UNUSED;
	protected AssetStore assetStore;

	private readonly bool canBeFree;
	private readonly bool canBeSpedUp;
	private readonly bool isCountdown;
	private readonly bool hasFinishedState;

	protected bool hasModel;
	protected bool cleaned;
	private int? lastFinishTime;

	private readonly SimpleObservable tickObservable = new SimpleObservable();
	private readonly SimpleObservable<TimerState> stateObservable = new SimpleObservable<TimerState>();
	private bool observingControllerTicks;
	private TimerTrackingController.ScheduledCallback scheduledStateCheck;

	private Sprite speedupIcon;
	private GameObject speedupPrefab;
	private readonly Dictionary<object, Action<Sprite>> iconRequests = new Dictionary<object, Action<Sprite>>();
	private readonly Dictionary<object, Action<GameObject>> prefabRequests = new Dictionary<object, Action<GameObject>>();

	/// <param name="canBeFree">The last FREE_SPEEDUP_PERIOD seconds (FreeStateTime) are free.</param>
	/// <param name="canBeSpedUp">Jewels or tokens can finish it early.</param>
	/// <param name="isCountdown">It only counts down to its end (quests, shield, energy): it never
	/// rests in a free state and keeps telling ticks while finished.</param>
	/// <param name="hasFinishedState">Its end shows as finished (and waits for the server), rather
	/// than as free.</param>
	public AbstractTimerTracker(int id, TimerType timerType, bool canBeFree, bool canBeSpedUp, bool isCountdown, bool hasFinishedState)
	{
		this.id = id;
		this.timerType = timerType;
		this.canBeFree = canBeFree;
		this.canBeSpedUp = canBeSpedUp;
		this.isCountdown = isCountdown;
		this.hasFinishedState = hasFinishedState;
		this.assetStore = AssetStore.Instance;
	}

	#region Model

	public int ID
	{
		get { return id; }
	}

	public TimerState State
	{
		get { return state; }
	}

	public TimerType GetTimerType()
	{
		return timerType;
	}

	/// <summary>
	/// Subclasses keep the model, then call this. True when the state or the end time changed, so
	/// the tracker table tells its observers.
	/// </summary>
	public virtual bool UpdateModel(object model)
	{
		hasModel = model != null;

		int? finishTime = hasModel && IsStarted() ? FinishTime() : (int?)null;
		bool finishTimeChanged = finishTime != lastFinishTime;
		lastFinishTime = finishTime;

		bool stateChanged = CheckState();
		return stateChanged || finishTimeChanged;
	}

	public abstract int GetDuration();

	public abstract bool IsStarted();

	public abstract bool CanBeHelped();

	/// <summary>
	/// Server timestamp from which finishing is free.
	/// </summary>
	public abstract int FreeStateTime();

	/// <summary>
	/// Server timestamp of the end.
	/// </summary>
	public abstract int FinishTime();

	/// <summary>
	/// Server timestamp of the start; trackers without a later start have started already.
	/// </summary>
	public virtual int StartTime()
	{
		return 0;
	}

	/// <summary>
	/// Whole seconds to the end, never below 0.
	/// </summary>
	public virtual int GetTimeRemaining()
	{
		if (!hasModel || !IsStarted())
		{
			return GetDuration();
		}
		return Mathf.Max(0, FinishTime() - CurrentTimestamp());
	}

	public bool CanBeFree()
	{
		return canBeFree;
	}

	public bool CanBeSpedUp()
	{
		return canBeSpedUp;
	}

	public bool HasFinishedState()
	{
		return hasFinishedState;
	}

	#endregion

	#region Speedup

	/// <summary>
	/// Jewels to finish now: one a started minute until the free period (or the end), 0 once free.
	/// </summary>
	public virtual int GetSpeedupCost()
	{
		if (!canBeSpedUp || !hasModel || !IsStarted())
		{
			return 0;
		}
		int target = canBeFree ? FreeStateTime() : FinishTime();
		int seconds = target - CurrentTimestamp();
		return seconds > 0 ? Mathf.CeilToInt(seconds / 60f) : 0;
	}

	/// <summary>
	/// The cost follows the time left, so it has to be redrawn every tick.
	/// </summary>
	public virtual bool IsDynamicSpeedupCost()
	{
		return true;
	}

	public virtual bool CanUseSpeedupTokens()
	{
		return false;
	}

	/// <summary>
	/// The words that fill the speedup message: what is being worked on and its detail.
	/// </summary>
	public virtual object[] GetSpeedupFormatParameters()
	{
		return new object[] { "Working on", "Unknown", "0" };
	}

	public string SpeedupTitle
	{
		get { return "Speed Up"; }
	}

	public string SpeedupMessage
	{
		get
		{
			object[] parameters = GetSpeedupFormatParameters();
			string subject = parameters != null && parameters.Length > 0 ? string.Format("{0}", parameters[0]) : "this";
			string detail = parameters != null && parameters.Length > 1 ? string.Format(" {0}", parameters[1]) : string.Empty;
			return string.Format("Finish {0}{1} now?", subject, detail);
		}
	}

	public string SpeedupTitleNoIAP
	{
		get { return "Not Available"; }
	}

	public string SpeedupMessageNoIAP
	{
		get { return "Speedups can't be bought right now. Please try again later."; }
	}

	/// <summary>
	/// Picture of what is being worked on; subclasses set it and load a better one with
	/// OnIconUpdate.
	/// </summary>
	public Sprite SpeedupIcon
	{
		get { return speedupIcon; }
		protected set { speedupIcon = value; }
	}

	public GameObject SpeedupPrefab
	{
		get { return speedupPrefab; }
		protected set { speedupPrefab = value; }
	}

	/// <summary>
	/// Gives the icon now if there is one, and again when a loaded one arrives, until
	/// CancelIconLoading(caller).
	/// </summary>
	public void GetSpeedupIcon(object caller, Action<Sprite> callback)
	{
		if (callback == null)
		{
			return;
		}
		iconRequests[caller] = callback;
		if (speedupIcon != null)
		{
			callback(speedupIcon);
		}
	}

	public void GetSpeedupPrefab(object caller, Action<GameObject> callback)
	{
		if (callback == null)
		{
			return;
		}
		prefabRequests[caller] = callback;
		if (speedupPrefab != null)
		{
			callback(speedupPrefab);
		}
	}

	public void CancelIconLoading(object caller)
	{
		iconRequests.Remove(caller);
		prefabRequests.Remove(caller);
	}

	protected void OnIconUpdate(Sprite icon)
	{
		if (icon == null)
		{
			return;
		}
		speedupIcon = icon;
		foreach (Action<Sprite> callback in new List<Action<Sprite>>(iconRequests.Values))
		{
			callback(icon);
		}
	}

	protected void OnPrefabUpdate(GameObject prefab)
	{
		if (prefab == null)
		{
			return;
		}
		speedupPrefab = prefab;
		foreach (Action<GameObject> callback in new List<Action<GameObject>>(prefabRequests.Values))
		{
			callback(prefab);
		}
	}

	#endregion

	#region State

	protected int CurrentTimestamp()
	{
		return (int)TimeSyncStore.Instance.CurrentServerTimestamp;
	}

	/// <summary>
	/// The state the model gives now.
	/// </summary>
	protected virtual TimerState EvaluateState()
	{
		if (cleaned)
		{
			return TimerState.STATE_CLEANED;
		}
		if (!hasModel)
		{
			return TimerState.STATE_UNUSED;
		}
		if (!IsStarted())
		{
			return TimerState.STATE_UNSTARTED;
		}

		int now = CurrentTimestamp();
		if (now >= FinishTime())
		{
			return TimerState.STATE_FINISHED;
		}
		if (canBeFree && !isCountdown && now >= FreeStateTime())
		{
			return TimerState.STATE_FREE;
		}
		return CanBeHelped() ? TimerState.STATE_HELPABLE : TimerState.STATE_RUNNING;
	}

	/// <summary>
	/// The next server time at which the state will change by itself, or null.
	/// </summary>
	protected virtual int? NextStateChangeTime()
	{
		switch (state)
		{
			case TimerState.STATE_RUNNING:
			case TimerState.STATE_HELPABLE:
				if (canBeFree && !isCountdown)
				{
					int free = FreeStateTime();
					if (free > CurrentTimestamp())
					{
						return free;
					}
				}
				return FinishTime();
			case TimerState.STATE_FREE:
				return FinishTime();
		}
		return null;
	}

	/// <summary>
	/// Works the state out again, tells state observers when it changed, and schedules the next
	/// check. True when the state changed.
	/// </summary>
	protected bool CheckState()
	{
		TimerState newState = EvaluateState();
		bool changed = newState != state;
		state = newState;

		ScheduleNextStateCheck();
		UpdateControllerTickObservation();

		if (changed)
		{
			stateObservable.NotifyObserversSafe(state);
		}
		return changed;
	}

	/// <summary>
	/// Called when a scheduled time comes and on resume.
	/// </summary>
	public void CheckStateCallback()
	{
		CheckState();
	}

	private void ScheduleNextStateCheck()
	{
		TimerTrackingController controller = TimerTrackingController.Instance;
		if (controller == null)
		{
			return;
		}

		int? next = cleaned ? null : NextStateChangeTime();
		if (next.HasValue)
		{
			scheduledStateCheck = controller.ScheduleCallback(CheckStateCallback, next.Value, scheduledStateCheck);
		}
		else if (scheduledStateCheck != null)
		{
			controller.CancelScheduledCallback(scheduledStateCheck);
			scheduledStateCheck = null;
		}
	}

	/// <summary>
	/// Ticks are told in the counting states; a countdown also keeps ticking once finished.
	/// </summary>
	protected virtual bool IsNotifyingTicksForState(TimerState timerState)
	{
		switch (timerState)
		{
			case TimerState.STATE_RUNNING:
			case TimerState.STATE_HELPABLE:
			case TimerState.STATE_FREE:
			case TimerState.BEFORE_NEXT:
				return true;
			case TimerState.STATE_FINISHED:
				return isCountdown;
		}
		return false;
	}

	public void ObserveState(ObserverCallback<TimerState> callback, bool notifyImmediately = false)
	{
		stateObservable.Observe(callback);
		if (notifyImmediately)
		{
			callback(state);
		}
	}

	public void RemoveStateObservation(ObserverCallback<TimerState> callback)
	{
		stateObservable.RemoveObservation(callback);
	}

	public void ObserveTicks(ObserverCallback callback)
	{
		tickObservable.Observe(callback);
		UpdateControllerTickObservation();
	}

	public void RemoveTickObservation(ObserverCallback callback)
	{
		tickObservable.RemoveObservation(callback);
		UpdateControllerTickObservation();
	}

	/// <summary>
	/// Listens to the controller's second ticks only while someone listens to this tracker's ticks.
	/// </summary>
	private void UpdateControllerTickObservation()
	{
		bool shouldObserve = !cleaned && tickObservable.Count > 0;
		if (shouldObserve == observingControllerTicks)
		{
			return;
		}
		TimerTrackingController controller = TimerTrackingController.Instance;
		if (controller == null)
		{
			return;
		}
		if (shouldObserve)
		{
			controller.ObserveTicks(OnControllerTick);
		}
		else
		{
			controller.RemoveTickObservation(OnControllerTick);
		}
		observingControllerTicks = shouldObserve;
	}

	private void OnControllerTick()
	{
		CheckState();
		if (IsNotifyingTicksForState(state))
		{
			tickObservable.NotifyObserversSafe();
		}
	}

	/// <summary>
	/// The model is gone: the tracker ends as cleaned, tells its state observers, and lets go of
	/// its schedule, ticks and queried assets.
	/// </summary>
	public virtual void Clean()
	{
		if (cleaned)
		{
			return;
		}
		cleaned = true;
		CheckState();
		tickObservable.ClearObservation();
		UpdateControllerTickObservation();
		iconRequests.Clear();
		prefabRequests.Clear();
		if (assetStore != null)
		{
			assetStore.ClearQueriedAssets(this);
		}
	}

	#endregion
}
