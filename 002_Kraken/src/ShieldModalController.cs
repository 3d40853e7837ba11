/*
 * Shows a shield notice with a live shield-expiry timer for the current user and runs an optional
 * callback on continue. Setup takes the title, message and callback and fetches the tracker.
 * Showing subscribes to the tracker's state and hiding unsubscribes and drops the tracker, so
 * Setup must run before each show.
 */
using System;
using JALMELIO.Observation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShieldModalController : KrakenModalController
{
    public TMP_Text title;
    public TMP_Text message;
    public TMP_Text timerLabel;
    public Image timerIcon;
    public TMPTimerDriver timerDriver;

    Action callback;
    AbstractTimerTracker tracker;

    public override void Setup(params object[] args)
    {
        this.title.text = args[0].ToString();
        this.message.text = args[1].ToString();
        // Cast with as, so a wrongly typed callback becomes null and continue only closes the
        // modals.
        callback = args[2] as Action;
        tracker = TimerTrackingController.Instance.GetTracker(TimerType.SHIELD_EXPIRY, UserStore.Instance.gameUser.userId);
    }

    public override void OnShow()
    {
        base.OnShow();
        tracker.ObserveState(OnShieldExpiryStateUpdate, true);
        timerDriver.Setup(tracker, null);
    }

    public override void OnHide()
    {
        if (tracker != null)
        {
            tracker.RemoveStateObservation(OnShieldExpiryStateUpdate);
            tracker = null;
        }
        base.OnHide();
    }

    void OnShieldExpiryStateUpdate(TimerState state)
    {
        // Only a running shield shows the countdown; any other state swaps in the plain label.
        if (state == TimerState.STATE_RUNNING)
        {
            timerLabel.gameObject.SetActive(false);
            timerIcon.gameObject.SetActive(true);
            timerDriver.gameObject.SetActive(true);
            timerDriver.Setup(tracker, null);
        }
        else
        {
            timerLabel.gameObject.SetActive(true);
            timerIcon.gameObject.SetActive(false);
            timerDriver.gameObject.SetActive(false);
        }
    }

    public void OnCloseClicked()
    {
		KrakenScreenController.Instance.HideModals();
    }

    public void OnContinueClicked()
    {
        // The callback is read before all modals are hidden and is run afterwards, so it acts with
        // this modal already closed.
        Action obj = callback;
		KrakenScreenController.Instance.HideModals();

        if (obj != null)
        {
            obj();
        }
    }
}
