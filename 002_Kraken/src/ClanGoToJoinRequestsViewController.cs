/*
 * A table cell that shows either a pending-requests button or a no-requests button, chosen by the
 * badge count, and forwards the tap to its delegate. It observes the badge from OnEnable until
 * Clean removes the observer.
 */
using UnityEngine;

public class ClanGoToJoinRequestsViewController : Tacticsoft.TableViewCell {
	[Header("Badge")]
	public BadgeController badgeController;

	public GameObject pendingRequestsButton;
	public GameObject noRequestsButton;

	IClanGoToJoinRequestsViewDelegate viewDelegate;

	#region Data Binding
	public void GoToJoinRequests() {
		viewDelegate.GoToJoinRequests();
	}

	public void Setup(IClanGoToJoinRequestsViewDelegate viewDelegate) {
		this.viewDelegate = viewDelegate;
	}

	public void OnEnable() {
		badgeController.ObserveState(OnBadgeUpdate);
		// Applies the current state right away; a badge count with no value counts as 0.
		OnBadgeUpdate (badgeController.Locked, badgeController.Enabled, badgeController.BadgeCount.HasValue ? badgeController.BadgeCount.Value : 0);
	}

	public override void Clean () {
		badgeController.RemoveStateObservation(OnBadgeUpdate);
		base.Clean ();
	}

	/// <summary>
	/// Only badgeCount is used: any count above 0 shows the pending button, and 0 shows the other.
	/// </summary>
	void OnBadgeUpdate(bool enabled, bool locked, int badgeCount) {
		bool hasNewRequests = badgeCount > 0;
		pendingRequestsButton.SetActive(hasNewRequests);
		noRequestsButton.SetActive(!hasNewRequests);
	}
	#endregion
}
