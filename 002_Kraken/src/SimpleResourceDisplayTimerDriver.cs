// System
// Unity
using UnityEngine;
using JALMELIO.Observation;

/// <summary>
/// Shows a timer tracker's speedup cost on the SimpleResourceDisplay on the same object and
/// refreshes it on every tick of that tracker.
/// </summary>
[RequireComponent(typeof(SimpleResourceDisplay))]
public class SimpleResourceDisplayTimerDriver : MonoBehaviour {
	protected SimpleResourceDisplay drivenDisplay;

	protected AbstractTimerTracker tracker;

	private void Awake() {
		drivenDisplay = GetComponent<SimpleResourceDisplay>();
	}

	private void OnEnable() {
		// Setup calls this method directly, so the activeInHierarchy check stops an inactive
		// object from subscribing.
		if (this.gameObject.activeInHierarchy && tracker != null) {
			tracker.ObserveTicks(OnTickUpdate);
			tracker.ObserveState(OnStateUpdate, true);
		}
	}

	private void OnDisable() {
		if (tracker != null) {
			tracker.RemoveStateObservation(OnStateUpdate);
			tracker.RemoveTickObservation(OnTickUpdate);
		}
	}

	/// <summary>
	/// Switching to a different tracker first unsubscribes from the old one, and passing the same
	/// tracker again does nothing.
	/// </summary>
	public void Setup(AbstractTimerTracker tracker) {
		if (this.tracker != null) {
			if (this.tracker != tracker) {
				OnDisable();
				this.tracker = null;
			}
		}
		if (this.tracker == null) {
			if (tracker != null) {
				// A tracker that cannot be sped up is stored as null, so it is neither observed
				// nor shown.
				this.tracker = tracker.CanBeSpedUp() ? tracker : null;
				OnEnable();
			}
		} else if (tracker == null) {
			this.tracker = tracker;
			OnStateUpdate(TimerState.STATE_UNSTARTED);
		}
	}

	public void OnTickUpdate() {
		if (tracker != null) {
			// Only the fifth argument carries a value, which is the tracker's current speedup
			// cost, and the first four are zero.
			drivenDisplay.Setup(0, 0, 0, 0, tracker.GetSpeedupCost());
		} else {
			JALMELIO.Utility.Logging.LogError("Tick Update Called on SimpleResourceDisplayTimerDriver without a timer tracker instance.");
		}
	}

	public void OnStateUpdate(TimerState state) {
		// A cleaned tracker is dropped through Setup(null), which also unsubscribes, so the tick
		// update below is skipped afterwards.
		if (state == TimerState.STATE_CLEANED) {
			Setup(null);
		}
		if (tracker != null) {
			OnTickUpdate();
		}
	}
}
