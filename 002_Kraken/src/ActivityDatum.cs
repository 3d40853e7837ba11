using JALMELIO.Observation;
using UnityEngine;

/// <summary>
/// What one row of the city's activity menu shows and does: whether it is shown, its icon, title
/// and subtitle, the timer it follows, and the actions behind its buttons.
/// </summary>
public class ActivityDatum
{
	public readonly ActivityMenuItemType itemType;

	public bool active { get; private set; }

	public Sprite icon { get; private set; }
	public string title { get; private set; }
	public string subtitle { get; private set; }
	public AbstractTimerTracker tracker { get; private set; }

	/// <summary>
	/// Opens the feature the row stands for.
	/// </summary>
	public ObserverCallback menuLinkCallback { get; private set; }
	/// <summary>
	/// Tapping the row while its timer runs.
	/// </summary>
	public ObserverCallback selectCallback { get; private set; }
	/// <summary>
	/// Tapping the row while nothing runs.
	/// </summary>
	public ObserverCallback emptyCallback { get; private set; }
	/// <summary>
	/// Asking the clan for help while the timer can be helped.
	/// </summary>
	public ObserverCallback helpCallback { get; private set; }
	/// <summary>
	/// Tapping the timer: the speed-up items for it.
	/// </summary>
	public ObserverCallback selectCounterCallback { get; private set; }
	/// <summary>
	/// Speeding the timer up with points.
	/// </summary>
	public ObserverCallback speedupCallback { get; private set; }
	/// <summary>
	/// Finishing the timer once it is free.
	/// </summary>
	public ObserverCallback freeCallback { get; private set; }

	public BasicBadgeController.BadgeStateObserver badgeObserver { get; private set; }

	public ActivityDatum(ActivityMenuItemType itemType)
	{
		this.itemType = itemType;
		this.active = false;
	}

	public void SetActive(bool active)
	{
		this.active = active;
	}

	public void Populate(Sprite icon,
	                     string title,
	                     string subtitle,
	                     AbstractTimerTracker tracker,
	                     ObserverCallback menuLinkCallback,
	                     ObserverCallback selectCallback,
	                     ObserverCallback emptyCallback,
	                     ObserverCallback helpCallback,
	                     ObserverCallback selectCounterCallback,
	                     ObserverCallback speedupCallback,
	                     ObserverCallback freeCallback,
	                     BasicBadgeController.BadgeStateObserver badgeObserver)
	{
		this.icon = icon;
		this.title = title;
		this.subtitle = subtitle;
		this.tracker = tracker;
		this.menuLinkCallback = menuLinkCallback;
		this.selectCallback = selectCallback;
		this.emptyCallback = emptyCallback;
		this.helpCallback = helpCallback;
		this.selectCounterCallback = selectCounterCallback;
		this.speedupCallback = speedupCallback;
		this.freeCallback = freeCallback;
		this.badgeObserver = badgeObserver;
	}
}
