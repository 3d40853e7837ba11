using JALMELIO.Observation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the city's activity menu, drawn from an ActivityDatum: icon, title (cross-faded with
/// the subtitle while the menu is open), the timer of the running job, and buttons that run the
/// datum's actions. Its badge counts 1 while the row waits for the player (nothing running, or a
/// timer that is free or finished).
/// </summary>
public class ActivityMenuItem : PoolableObject
{
	public const float CROSS_FADE_INTERVAL = 3.0f;

	public Image icon;
	public TMP_Text title;
	public TMP_Text subtitle;
	public BaseTextTimerDriver timerText;
	public ProgressBarTimerDriver progressBar;
	public GameObject timerContainer;
	public Button speedupButton;
	public BasicBadgeController badge;

	private ActivityDatum datum;
	private AbstractTimerTracker tracker;
	private BasicBadgeController.BadgeStateObserver badgeObserver;
	private bool showingSubtitle;

	public void Setup(ActivityDatum datum)
	{
		this.datum = datum;

		if (icon != null)
		{
			icon.sprite = datum.icon;
		}
		if (title != null)
		{
			title.text = datum.title;
		}
		if (subtitle != null)
		{
			subtitle.text = datum.subtitle;
		}
		ShowTitle();

		SetTracker(datum.tracker);

		if (badge != null && badgeObserver != datum.badgeObserver)
		{
			if (badgeObserver != null)
			{
				badge.RemoveStateObservation(badgeObserver);
			}
			badgeObserver = datum.badgeObserver;
			if (badgeObserver != null)
			{
				badge.ObserveState(badgeObserver);
			}
		}

		UpdateState(tracker != null ? tracker.State : TimerState.STATE_UNSTARTED);
	}

	private void SetTracker(AbstractTimerTracker newTracker)
	{
		if (tracker != null && tracker != newTracker)
		{
			tracker.RemoveStateObservation(OnTrackerStateUpdate);
		}
		if (newTracker != null && tracker != newTracker)
		{
			newTracker.ObserveState(OnTrackerStateUpdate);
		}
		tracker = newTracker;

		if (timerText != null)
		{
			timerText.Setup(tracker);
		}
		if (progressBar != null)
		{
			progressBar.Setup(tracker);
		}
		if (timerContainer != null)
		{
			timerContainer.SetActive(tracker != null);
		}
	}

	private void OnTrackerStateUpdate(TimerState state)
	{
		UpdateState(state);
	}

	private void UpdateState(TimerState state)
	{
		bool waiting = tracker == null ||
			state == TimerState.STATE_FREE ||
			state == TimerState.STATE_FINISHED ||
			state == TimerState.STATE_CLEANED;

		if (badge != null)
		{
			badge.BadgeCount = waiting ? 1 : 0;
		}
		if (speedupButton != null)
		{
			speedupButton.gameObject.SetActive(tracker != null && datum != null &&
				(datum.speedupCallback != null || datum.freeCallback != null || datum.helpCallback != null));
		}
	}

	/*
	 * Title cross-fade
	 */

	public void StartCrossFadeTitle()
	{
		CancelInvoke("CrossFadeTitle");
		if (datum != null && !string.IsNullOrEmpty(datum.subtitle))
		{
			InvokeRepeating("CrossFadeTitle", CROSS_FADE_INTERVAL, CROSS_FADE_INTERVAL);
		}
	}

	public void StopCrossFadeTitle()
	{
		CancelInvoke("CrossFadeTitle");
		ShowTitle();
	}

	private void CrossFadeTitle()
	{
		showingSubtitle = !showingSubtitle;
		if (title != null)
		{
			title.gameObject.SetActive(!showingSubtitle);
		}
		if (subtitle != null)
		{
			subtitle.gameObject.SetActive(showingSubtitle);
		}
	}

	private void ShowTitle()
	{
		showingSubtitle = false;
		if (title != null)
		{
			title.gameObject.SetActive(true);
		}
		if (subtitle != null)
		{
			subtitle.gameObject.SetActive(false);
		}
	}

	/*
	 * Buttons
	 */

	/// <summary>
	/// The row itself: the running job's action while its timer runs, the idle action otherwise,
	/// falling back to the feature link.
	/// </summary>
	public void OnItemClicked()
	{
		if (datum == null)
		{
			return;
		}
		bool running = tracker != null && tracker.IsStarted();
		Run((running ? datum.selectCallback : datum.emptyCallback) ?? datum.menuLinkCallback);
	}

	public void OnLinkClicked()
	{
		if (datum != null)
		{
			Run(datum.menuLinkCallback);
		}
	}

	/// <summary>
	/// The timer: the speed-up items for it, else the row's action.
	/// </summary>
	public void OnTimerClicked()
	{
		if (datum == null)
		{
			return;
		}
		if (datum.selectCounterCallback != null)
		{
			Run(datum.selectCounterCallback);
		}
		else
		{
			OnItemClicked();
		}
	}

	/// <summary>
	/// Finishes a free timer, asks for help on a helpable one, otherwise opens the speedup modal,
	/// which offers the speed-up items (where the row has them) and the jewel speedup.
	/// </summary>
	public void OnSpeedupClicked()
	{
		if (datum == null || tracker == null)
		{
			return;
		}
		if (tracker.State == TimerState.STATE_FREE && datum.freeCallback != null)
		{
			Run(datum.freeCallback);
		}
		else if (tracker.State == TimerState.STATE_HELPABLE && datum.helpCallback != null)
		{
			Run(datum.helpCallback);
		}
		else if (datum.speedupCallback != null)
		{
			ObserverCallback items = datum.selectCounterCallback;
			ObserverCallback speedup = datum.speedupCallback;
			StoreService.SpeedupStoreLink(tracker, items != null, () => Run(items), () => Run(speedup));
		}
		else
		{
			Run(datum.selectCounterCallback);
		}
	}

	private static void Run(ObserverCallback callback)
	{
		if (callback != null)
		{
			callback();
		}
	}

	/// <summary>
	/// Lets go of the timer and badge observers before going back to the pool.
	/// </summary>
	public override bool Destroy()
	{
		StopCrossFadeTitle();
		SetTracker(null);
		if (badge != null && badgeObserver != null)
		{
			badge.RemoveStateObservation(badgeObserver);
		}
		badgeObserver = null;
		datum = null;
		return base.Destroy();
	}
}
