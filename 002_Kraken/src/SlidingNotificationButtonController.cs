/*
 * One button of the sliding notification menu, which slides to positions given by its parent menu.
 * Its state says whether it is highlighted. Highlighting turns on all child graphics, and a slide
 * that ends with hiding turns them off. AnimateToPosition stores the slide and enables the
 * component, and Update moves it each frame and disables itself on arrival.
 */
using UnityEngine;
using UnityEngine.UI;

public class SlidingNotificationButtonController : MonoBehaviour {

	public enum VisibilityState {
		HIGHLIGHT,
		NORMAL
	}

	[Header("Parent Controller")]
	public SlidingNotificationMenuController notificationMenuController;

	public MaskableGraphic[] renderers;

	protected VisibilityState _state;
	public VisibilityState State {
		get { return _state; }
		// Only HIGHLIGHT changes the renderers; hiding happens when a slide with the hide flag
		// ends in Update.
		protected set {
			_state = value;
			//enable renderers when highlighted
			if(_state == VisibilityState.HIGHLIGHT)
			{
                for (int i = 0; i < renderers.Length; i++)
                {
                    renderers[i].enabled = true;
                }
            }
		}
	}

	protected virtual void Awake() {
		// Safe before renderers is filled, because the setter touches renderers only for
		// HIGHLIGHT.
		State = VisibilityState.NORMAL;
		renderers = GetComponentsInChildren<MaskableGraphic>(true);
		for (int i = 0; i < renderers.Length; ++i) {
			renderers[i].enabled = false;
		}
	}

	AnimationCurve targetCurve;
	Vector3? targetPosition;
	bool disableOnArrival;
	Vector3 startPosition;
	float startTime;
	public void AnimateToPosition(Vector3 position, AnimationCurve curve, bool shouldHide = false) {
		// A repeated request for the current target is ignored, so a running slide is not
		// restarted.
		if (targetPosition != null && targetPosition == position) {
			return;
		}

		targetPosition = position;
		targetCurve = curve;
		disableOnArrival = shouldHide;
		startPosition = this.transform.position;
		startTime = Time.time;

		// Turns Update on; it turns itself off when the slide ends.
		enabled = true;
	}

	void Update() {
		// Duration comes from the parent menu so all buttons slide in step.
		if (Time.time >= startTime + notificationMenuController.animationDuration) {
			enabled = false;
			transform.position = targetPosition.Value;
			if (disableOnArrival) {
				for (int i = 0; i < renderers.Length; ++i) {
					renderers[i].enabled = false;
				}
			}
			return;
		}

		// Same curve sampling as the HUD panels: 0.1s into a 0.25s slide samples the curve at 0.4.
		transform.position = Vector3.LerpUnclamped(startPosition, targetPosition.Value, targetCurve.Evaluate((Time.time - startTime) / notificationMenuController.animationDuration));
	}

	public void CleanHighlight() {
	}
}
