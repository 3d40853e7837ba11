/*
 * Keeps an incoming-attack indicator in step with realm data. It watches the activity and march
 * stores and checks every user city and ongoing gathering site for the soonest arriving march
 * owned neither by the user nor by the user's clan. From that result it shows or hides itself, its
 * glow and a single toast. Changes of the hasIncomingAttack flag are pushed to its own observers.
 * After each check it schedules itself again for that march's arrival time, so the indicator
 * refreshes when the march lands even if no store reports a change.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DG.Tweening;
using JALMELIO.UI;
using JALMELIO.Observation;

public class AttackIndicatorController : AbstractViewController, IObservable {
	public Animation glow;
	private ToastOverlayController<ToastType>.ToastNotification toast;

	/// <summary>
	/// Observers of hasIncomingAttack; as a set, adding the same callback twice registers it once.
	/// </summary>
	private readonly HashSet<ObserverCallback> callbacks = new HashSet<ObserverCallback>();
	private bool _hasIncomingAttack;
	public bool hasIncomingAttack {
		get { return _hasIncomingAttack; }
		// Observers hear only real changes: setting true while already true notifies nobody.
		set {
			bool prevVal = _hasIncomingAttack;
			_hasIncomingAttack = value;
			if (prevVal != value) {
				NotifyObservers();
			}
		}
	}

	public void Observe(ObserverCallback callback) {
		callbacks.Add(callback);
	}

	public void RemoveObservation(ObserverCallback callback) {
		callbacks.Remove(callback);
	}

	public void ClearObservation() {
		callbacks.Clear();
	}

	public void NotifyObservers() {
		if (callbacks.Count > 0) {
			// Iterates a copy so a callback that adds or removes observers does not change the set
			// while it is being enumerated.
			ObserverCallback[] callbacksClone = new ObserverCallback[callbacks.Count];
			callbacks.CopyTo(callbacksClone, 0);
			foreach (var callback in callbacksClone) {
				callback();
			}
		}
	}

	protected override void Awake() {
		base.Awake();
		RealmStore.Instance.activities.Observe(OnPotentialIncomingAttackUpdate);
		RealmStore.Instance.marches.Observe(OnPotentialIncomingAttackUpdate);
		// Runs one check right away so the indicator starts correct before any store update
		// arrives.
		OnPotentialIncomingAttackUpdate();
	}

	public void OnToastClick(ToastOverlayController<ToastType>.ToastNotification toast) {
		NoticeStore.Instance.OnToastClick(toast);
	}

	/// <summary>
	/// Convenience overload for callers that only need the yes/no answer; the march and time
	/// outputs are discarded.
	/// </summary>
	public static bool HasIncomingAttack() {
		March incomingMarch;
		float? timeDiff;
		return HasIncomingAttack(out incomingMarch, out timeDiff);
	}

    /// <summary>
    /// Keeps the earliest march across all sites. The comparison is strict, so on equal arrival
    /// times the one found first wins, and cities are scanned before gathering sites.
    /// </summary>
    public static bool HasIncomingAttack(out March incomingMarch, out float? timeDiff)
    {
        incomingMarch = null;
        timeDiff = null;
        bool result = false;

        //check city
        foreach (UserCity eachCity in RealmStore.Instance.userCities.Values)
        {
            //check attacks on city
            var cityIncomingMarch = GetIncomingAttackMarch(100, eachCity.siteObjectId);
            //no incoming attack
            if (cityIncomingMarch == null) { 
                continue;
            }
            //assign following cases
            if (incomingMarch == null || cityIncomingMarch.arrivalTime < incomingMarch.arrivalTime) 
            {
                incomingMarch = cityIncomingMarch;
            }
        }
        //check active gathering activities
        foreach (Activity eachGatheringActivity in RealmStore.Instance.GetOngoingUserGatheringActivities(true))
        {
            //check attacks on gathering site
            var gatheringIncomingMarch = GetIncomingAttackMarch(eachGatheringActivity.siteObjectType, eachGatheringActivity.siteObjectId);
            //no incoming attack
            if (gatheringIncomingMarch == null) { 
                continue;
            }
            //assign following cases
            if (incomingMarch == null || gatheringIncomingMarch.arrivalTime < incomingMarch.arrivalTime) 
            {
                incomingMarch = gatheringIncomingMarch;
            }
        }

        //finish determining
        if (incomingMarch != null)
        {
            result = true;
            // Seconds from server "now" until arrival; e.g. arrival at 12:00:30 with server time
            // 12:00:00 gives 30.
            timeDiff = (float)(incomingMarch.ArrivalDateTime - TimeSyncStore.Instance.CurrentServerTime).TotalSeconds;
        }
        return result;
    }


    /// <summary>
    /// Returns the soonest enemy march headed to one site, or null when the site has none.
    /// </summary>
    private static March GetIncomingAttackMarch(int objectType, int objectId)
    {
        HashSet<MarchType> destinationTypeFilter = new HashSet<MarchType>() { MarchType.USER_OFFENSIVE_STATIC };
        // For object type 102, gathering marches count as well as offensive ones.
        if (objectType == 102)
        {
            destinationTypeFilter.Add(MarchType.USER_GATHERING);
        }

        List<March> sortList = RealmStore.Instance.GetMarchesToSite(objectType, objectId, destinationTypeFilter);
        //sort
        sortList.Sort((m1, m2) =>
        {
            // Ascending arrivalTime, so the loop below returns the soonest march that qualifies.
            return m1.arrivalTime.CompareTo(m2.arrivalTime);
        });
        //check marches
        foreach (March eachMarch in sortList)
        {
            //only care enemy march
            if (eachMarch.isArriving && !eachMarch.OwnedByMyClan && !eachMarch.OwnedByMe)
            {
                //found
                return eachMarch;
            }
        }
        return null;
    }

	public void OnPotentialIncomingAttackUpdate() {
		March incomingMarch;
		float? timeDiff;
		// Goes through the property so observers are notified when the answer flips.
		hasIncomingAttack = HasIncomingAttack(out incomingMarch, out timeDiff);

		if (hasIncomingAttack) {
			//attack indicator will always be set to on
			gameObject.SetActive(true);
		}

		// A toast is raised only when none exists, so a later, earlier-arriving march does not
		// replace the one already shown.
		if (hasIncomingAttack && toast == null && incomingMarch != null) {
			//handling with toast
			if (!incomingMarch.isRallyInitiator)
			{
				//attack
				if (incomingMarch.destinationSiteObjectType.HasValue
					&& incomingMarch.destinationSiteObjectType.Value == 102)
				{
					//resource
					toast = new ToastOverlayController<ToastType>.ToastNotification(ToastType.IncomingAttackOnResourceNode, OnToastClick);
				}
				else
				{
					//assume destinationSiteObjectType is city
					toast = new ToastOverlayController<ToastType>.ToastNotification(ToastType.IncomingAttackOnOwnCity, OnToastClick);
				}
				toast.data = incomingMarch;
			}
            else
            {
                //reinforcement
                if (incomingMarch.destinationSiteObjectType.HasValue
                    && incomingMarch.destinationSiteObjectType.Value == 102)
                {
                    //resource
                    toast = new ToastOverlayController<ToastType>.ToastNotification(ToastType.EnemyOffensiveReinforcementInitiateOnResourceNode, OnToastClick);
                }
                else
                {
                    //assume destinationSiteObjectType is city
                    toast = new ToastOverlayController<ToastType>.ToastNotification(ToastType.EnemyOffensiveReinforcementInitiateOnOwnCity, OnToastClick);
                }
            }
			// Both toast kinds take the march owner's username as their argument.
			toast.arguments = new object[] { incomingMarch.ownerUsername };
			KrakenScreenController.Instance.toastOverlay.EnqueueToast(toast);
		} else if (!hasIncomingAttack && toast != null) {
			// Attack is over: dismiss the toast and clear it so the next attack can raise a new
			// one.
			toast.Dismiss();
			toast = null;
		}

		// Play and Stop are called only on a state change, so repeated updates do not restart the
		// glow.
		if (hasIncomingAttack && !glow.isPlaying) {
			glow.Play();
		} else if (!hasIncomingAttack && glow.isPlaying) {
			glow.Stop();
		}

		// Drops any pending timer first so at most one scheduled recheck is outstanding.
		CancelInvoke("OnPotentialIncomingAttackUpdate");


		//when invoke again data is varied
		if (hasIncomingAttack && timeDiff.HasValue) {
			// Rechecks at the arrival moment, when that march stops counting as arriving and the
			// result may change.
			Invoke("OnPotentialIncomingAttackUpdate", timeDiff.Value);
		}

		if (!hasIncomingAttack) {
			//attack indicator will always be set to off
			gameObject.SetActive(false);
		}
	}
}
