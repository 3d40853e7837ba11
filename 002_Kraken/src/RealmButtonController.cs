/*
 * Switches the camera between city and realm views on click and keeps the button icon in step with
 * the current view. Clicks during a transition are ignored. Camera-switch notifications swap the
 * sprite to show the view the next click leads to.
 */
using UnityEngine;
using JALMELIO.UI;
using UnityEngine.UI;

public class RealmButtonController : AbstractViewController {
	public Sprite realmIcon;
	public Sprite cityIcon;
	
	public Image icon;
	public ButtonStyleController button;
	public UnityEngine.Animation pulseAnimation;

	public bool interactable {
		get {
			return button.interactable;
		}
		set {
			button.interactable = value;
		}
	}

	protected override void Awake() {
		base.Awake();
		NavigationController.Instance.ObserveCamera(OnCameraSwitch);
	}

	public void OnClick() {
		if (!NavigationController.Instance.inTransition) {
			StopPulsing();
			if (NavigationController.Instance.inCityView) {
                // In the realm path the sound is passed in as a callback, while the city path
                // plays it before navigating.
                NavigationController.Instance.NavigateToRealm(()=>AudioController.Instance.PlayInterfaceHudTransitionRealm(), null);
            } else {
				AudioController.Instance.PlayInterfaceHudTransitionCity();
				NavigationController.Instance.NavigateToCity(null, null);
			}
		}
	}

	public void OnCameraSwitch() {
		if (NavigationController.Instance.inCityView) {
			// The icon names the destination: in city view it shows the realm icon.
			icon.sprite = realmIcon;
		} else if (NavigationController.Instance.inRealmView) {
			icon.sprite = cityIcon;
		}
	}

	public void Pulse() {
		// Stopping first makes Pulse restart the animation from its beginning.
		StopPulsing();
		pulseAnimation.Play();
	}

	public void StopPulsing() {
		if (pulseAnimation.isPlaying) {
			pulseAnimation.Stop();
		}
	}
}
