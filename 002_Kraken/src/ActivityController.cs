using UnityEngine;

/// <summary>
/// Base of the realm map views of an activity (a combat, a gathering): it stands on the activity's
/// tile, follows the activity in RealmStore.activities and is handed back to its pool when the
/// activity goes away. Subclasses play what happens in between.
/// </summary>
public class ActivityController : PoolableObject
{
	/// <summary>
	/// Parent of the troop and dragon characters shown at the activity.
	/// </summary>
	public Transform characterContainer;

	/// <summary>
	/// Tilts the activity's map objects (a combat's tent) towards the camera.
	/// </summary>
	public MapPopupBookController popup;

	public Activity activity { get; private set; }

	/// <summary>
	/// Set once the activity has left the store and its end is being played.
	/// </summary>
	public bool IsActivityEnding { get; protected set; }

	/// <summary>
	/// True while a delayed destroy is pending.
	/// </summary>
	public virtual bool IsDestroying { get { return false; } }

	/// <summary>
	/// Starts following the activity (again, after the controller came from the pool) and shows
	/// it.
	/// </summary>
	public void Setup(Activity activity)
	{
		var activities = Singleton<RealmStore>.Instance.activities;
		if (this.activity == null || !this.activity.key.Equals(activity.key))
		{
			if (this.activity != null)
			{
				activities.RemoveObservationOnKey(this.activity.key, OnActivityUpdate);
			}
			activities.ObserveKey(activity.key, OnActivityUpdate);
			IsActivityEnding = false;
		}

		UpdateModel(activity);
	}

	/// <summary>
	/// Takes the new state and moves to its tile.
	/// </summary>
	public virtual void UpdateModel(Activity activity)
	{
		this.activity = activity;
		if (activity != null)
		{
			transform.localPosition = RealmLayoutTileController.GetTilePosition(activity.x, activity.y);
		}
	}

	/// <summary>
	/// A removed activity (null) ends the view; any other change is shown.
	/// </summary>
	public virtual void OnActivityUpdate(Activity oldValue, Activity newValue)
	{
		if (newValue == null)
		{
			IsActivityEnding = true;
			Destroy();
		}
		else
		{
			UpdateModel(newValue);
		}
	}

	/// <summary>
	/// Leaves the map when the realm drops the activity from view; the user's own activities stay
	/// unless forced.
	/// </summary>
	public void Deactivate(bool force)
	{
		if (!force && activity != null && activity.OwnedByMe)
		{
			return;
		}

		Destroy();
	}

	/// <summary>
	/// Stops following the activity, leaves the realm's indexes and goes back to the pool.
	/// </summary>
	public override bool Destroy()
	{
		if (activity != null)
		{
			Singleton<RealmStore>.Instance.activities.RemoveObservationOnKey(activity.key, OnActivityUpdate);
			var realmController = SingletonBehaviour<RealmController>.Instance;
			if (realmController != null)
			{
				realmController.RemoveActivityController(activity.key, activity.siteKey);
			}
		}

		bool hasPool = base.Destroy();

		if (hasPool)
		{
			activity = null;
			IsActivityEnding = false;
		}

		return hasPool;
	}
}
