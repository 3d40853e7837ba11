/*
 * Base for HUD panels that slide between their starting local position and a showPosition target.
 * Setup records the start position and puts the panel in its closed look. UpdateState sets the
 * state, notifies observers, plays a sound and starts a coroutine that moves the panel along a
 * curve. When the move finishes, the coroutine fixes alpha and the tutorial trigger to match the
 * state. Setup must run before the first move, since the closed position is the one it records.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using System.Collections.Generic;

public class BaseMovingHUDController : MonoBehaviour {
	public enum State {
		CLOSED,
		OPEN
	}
	
	private StringTutorialTrigger _uiTrigger;
	/// <summary>
	/// Built on first use; its parameter is the runtime class name, so each subclass raises its own
	/// UI trigger.
	/// </summary>
	protected TutorialTrigger uiTrigger {
		get {
			if (_uiTrigger == null) {
				_uiTrigger = new StringTutorialTrigger();
				_uiTrigger.triggerType = TutorialTrigger.TriggerType.UI_TRIGGER;
				_uiTrigger.strParameter = GetType().Name;
			}
			return _uiTrigger;
		}
	}

	[Header("Animation Controls")]
	public float animationDuration = 0.25f;

	public delegate void MovingHUDStateObserver(State state);
	/// <summary>
	/// Callbacks told the new state when UpdateState runs, before the move animation starts.
	/// </summary>
	private HashSet<MovingHUDStateObserver> stateObservers = new HashSet<MovingHUDStateObserver>();

	public UnityEngine.Transform showPosition;
	public AnimationCurve showCurve;
	public AnimationCurve closeCurve;

	protected State _state = State.CLOSED;

	/// <summary>
	/// Closed position, captured once in Setup.
	/// </summary>
	private Vector3 originalPosition;
	/// <summary>
	/// Where the panel ends up; OnDisable snaps to it.
	/// </summary>
	private Vector3 targetPosition;
	private BoxCollider2D boxCollider;
	private bool isSetup;

	private CanvasGroup _canvasGroup;
	private CanvasGroup canvasGroup {
		get {
			if (_canvasGroup == null)
			{
				_canvasGroup = GetComponent<CanvasGroup>();
			}
			return _canvasGroup;
		}
	}

	public void ObserveState(MovingHUDStateObserver callback) {
		stateObservers.Add(callback);
	}

	public void RemoveStateObservation(MovingHUDStateObserver callback) {
		stateObservers.Remove(callback);
	}

	/// <summary>
	/// Calls a copy so observers may register or remove themselves while being called.
	/// </summary>
	private void NotifyStateObservers() {
		if (stateObservers.Count > 0) {
			MovingHUDStateObserver[] callbacksClone = new MovingHUDStateObserver[stateObservers.Count];
			stateObservers.CopyTo(callbacksClone, 0);
			for (int i = 0; i < callbacksClone.Length; ++i) {
				callbacksClone[i](_state);
			}
		}
	}

	public virtual void OnEnable() {

	}

	/// <summary>
	/// Runs once; later calls return false and change nothing.
	/// </summary>
	public virtual bool Setup() {
		if (isSetup) {
			return false;
		}
		isSetup = true;
		originalPosition = transform.localPosition;

		//make initial state correct
		if (boxCollider == null) {
			LoadCollider();
			// A closed panel starts with its collider off and its target set to where it already
			// is.
			boxCollider.enabled = false;
			targetPosition = originalPosition;
		}
		
		if (canvasGroup != null && _state == State.CLOSED)
		{
			// Hides a closed panel by alpha instead of deactivating it.
			canvasGroup.alpha = 0;
		}

		return true;
	}

	public virtual void OnDisable() {
		// If the panel is disabled mid-slide, the coroutine stops, so it is placed at its end
		// position here.
		transform.localPosition = targetPosition;
	}

	public State ToggleState() {
		return UpdateState(_state == State.OPEN ? State.CLOSED : State.OPEN);
	}

	/// <summary>
	/// Returns true only when a close was started, i.e. the panel is active and not already closed.
	/// </summary>
	public bool Close() {
		if (gameObject.activeInHierarchy && _state != State.CLOSED) {
			UpdateState(State.CLOSED);
			return true;
		}

		return false;
	}
	
	public virtual State UpdateState(State newState) {
		_state = newState;
		NotifyStateObservers();
		StartCoroutine(MoveMenu());
		if (_state == State.OPEN)
		{
			if (canvasGroup != null)
			{
				// Opening shows the panel at once so it is visible while it slides in; closing
				// hides it only after the slide ends.
				canvasGroup.alpha = 1.0f;
			} else
			{
				Debug.LogError("canvasGroup is null when UpdateState called with state: " + _state + " in " + name);
			}
			AudioController.Instance.PlayInterfaceHudMenuOpen();
		}
		else
		{
			AudioController.Instance.PlayInterfaceHudMenuClose();
		}
		return _state;
	}

	public State GetState() {
		return _state;
	}

	private IEnumerator MoveMenu() {
		float startTime = Time.time;
		Vector3 startPosition = transform.localPosition;
		AnimationCurve targetCurve;
		
		// Defaults to the open target, curve and collider, then overrides all three for CLOSED.
		targetPosition = showPosition.localPosition;

		//make sure the box collider is loaded
		if (boxCollider == null) {
			LoadCollider();
		}

		boxCollider.enabled = true;
		targetCurve = showCurve;

		if (_state == State.CLOSED) {
			targetPosition = originalPosition;
			targetCurve = closeCurve;
			boxCollider.enabled = false;
		}
		
		if (TutorialController.RunningInstance != null && _state == State.CLOSED) {
			// The trigger is removed when closing starts and added only when opening finishes.
			TutorialController.Instance.RemoveTrigger(uiTrigger, true);
		}

		while (true) {
			float timeDiff = Time.time - startTime;
			float timePassedRatio = timeDiff / animationDuration;

			// LerpUnclamped lets curves overshoot past either end. With a duration of 0.25 and
			// 0.1s elapsed, the curve is sampled at 0.4.
			transform.localPosition = Vector3.LerpUnclamped(startPosition, targetPosition, targetCurve.Evaluate((Time.time - startTime) / animationDuration));

			//ended
			if (timePassedRatio >= 1f) {
				// The final frame samples the curve at 1 or beyond, so the position is snapped to
				// the exact target after the loop.
				break;
			}

			yield return null;
		}

		//set end position
		transform.localPosition = targetPosition;
		if (_state == State.CLOSED && canvasGroup != null)
		{
			canvasGroup.alpha = 0;
		} else if (_state == State.OPEN && canvasGroup != null)
		{
			canvasGroup.alpha = 1.0f;
		} else if (canvasGroup == null)
		{
			Debug.LogError("canvasGroup is null after MoveMenu finished in " + name);
		}
		if (TutorialController.RunningInstance != null && _state == State.OPEN) {
			TutorialController.Instance.AddTrigger(uiTrigger);
		}
	}

	private void LoadCollider() {
		boxCollider = GetComponent<BoxCollider2D>();
	}
}
