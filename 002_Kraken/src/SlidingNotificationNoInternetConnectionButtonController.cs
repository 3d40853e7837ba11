/*
 * Highlights a notification button while the internet or subscription connection is down, unless
 * the no-connection overlay message is already showing. It reacts to changes in both connections
 * and in the overlay flag, and lays out the menu again after each change. Clicking it shows the
 * overlay message, and that change puts the button back to normal.
 */
using UnityEngine;
using DG.Tweening;
using JALMELIO;
using JALMELIO.Observation;

public class SlidingNotificationNoInternetConnectionButtonController : SlidingNotificationButtonController {

	protected override void Awake() {
		base.Awake();

		ConnectivityStore connectivityStore = ConnectivityStore.Instance;
		// All three sources share one handler, which recomputes the state from scratch.
		connectivityStore.Internet.Observe(OnConnectivityUpdate);
		connectivityStore.Subscription.Observe(OnConnectivityUpdate);
		KrakenScreenController.Instance.noInternetConnectionOverlayController.showOverlayMessage.Observe(OnConnectivityUpdate);
	}

	void Start() {
		// Sets the starting state once the menu and stores exist.
		OnConnectivityUpdate();
	}

	private void OnConnectivityUpdate() {
		ConnectivityStore connectivityStore = ConnectivityStore.Instance;
		if (!connectivityStore.InternetConnected || !connectivityStore.SubscriptionConnected) {
			if (!KrakenScreenController.Instance.noInternetConnectionOverlayController.showOverlayMessage.val) {
				State = VisibilityState.HIGHLIGHT;
			} else {
				State = VisibilityState.NORMAL;
			}
		} else {
			State = VisibilityState.NORMAL;
		}
		// Called on every update, so the whole menu is laid out again even if this button's state
		// did not change.
		notificationMenuController.RecalculateButtonPositions();
	}

	public void onClick() {
		// Showing the overlay triggers OnConnectivityUpdate, which puts this button back to
		// NORMAL.
		KrakenScreenController.Instance.noInternetConnectionOverlayController.setShowOverlayMessage(true);
	}

    void OnDestroy()
    {
		// Singletons may already be gone at teardown, so each is checked before its observation is
		// removed.
		ConnectivityStore connectivityStore = ConnectivityStore.Instance;
		if(connectivityStore!=null)
		{
            connectivityStore.Internet.RemoveObservation(OnConnectivityUpdate);
            connectivityStore.Subscription.RemoveObservation(OnConnectivityUpdate);
        }
        if (KrakenScreenController.Instance != null)
            KrakenScreenController.Instance.noInternetConnectionOverlayController.showOverlayMessage.RemoveObservation(OnConnectivityUpdate);
    }
}
