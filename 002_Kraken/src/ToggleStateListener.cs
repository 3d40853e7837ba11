/*
 * Mirrors a Toggle's on/off state onto lists of canvas groups, images, text colors and gradient
 * colors. Start subscribes to the toggle and applies its current state once, so the listed visuals
 * match from the first frame. When a tutorial tab name is set, turning the toggle on registers a
 * UI tutorial trigger with the running tutorial controller and turning it off removes it.
 * Disabling this component removes that trigger as well.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ToggleStateListener : MonoBehaviour {
	[Header("Toggle")]
	public Toggle toggle;

	[Header("States")]
	public CanvasGroupToggleState[] canvasGroupToggleStates;
	public ImageActiveToggleState[] imageToggleStates;
	public TextColorToggleState[] textToggleStates;
	public GradientColorToggleState[] gradientToggleStates;

	[Header("Tutorial")]
	public string tutorialTabName;

	private StringTutorialTrigger _tabTrigger;
	/// <summary>
	/// Built lazily on first use and kept afterwards, and stays null when no tab name is set, which
	/// turns off all tutorial handling.
	/// </summary>
	protected TutorialTrigger tabTrigger {
		get {
			if (_tabTrigger == null && !string.IsNullOrEmpty(tutorialTabName)) {
				_tabTrigger = new StringTutorialTrigger();
				_tabTrigger.triggerType = TutorialTrigger.TriggerType.UI_TRIGGER;
				_tabTrigger.strParameter = tutorialTabName;
			}
			return _tabTrigger;
		}
	}

	private void Start() {
		toggle.onValueChanged.AddListener(delegate(bool value) {
			OnTogglePressed(value);
		});

		OnTogglePressed(toggle.isOn);
	}

	private void OnDisable() {
		// Removes the trigger whenever the tutorial singleton exists, even though it is added only
		// while a tutorial is running.
		if (tabTrigger != null && SingletonBehaviour<TutorialController>.Instance != null) {
			SingletonBehaviour<TutorialController>.Instance.RemoveTrigger(tabTrigger);
		}
	}

	public void OnTogglePressed(bool on) {
		// Triggers change only while a tutorial is running, so switching outside one leaves the
		// controller untouched.
		if (tabTrigger != null && TutorialController.RunningInstance != null) {
			if (on) {
				SingletonBehaviour<TutorialController>.Instance.AddTrigger(tabTrigger);
			} else {
				SingletonBehaviour<TutorialController>.Instance.RemoveTrigger(tabTrigger);
			}
		}

		if (canvasGroupToggleStates != null) {
			for (int i = 0; i < canvasGroupToggleStates.Length; i++) {
				CanvasGroupToggleState state = canvasGroupToggleStates[i];
				// enabledOn names the toggle state in which the group is visible; for example
				// enabledOn false with the toggle on gives alpha 0, no raycasts and no
				// interaction.
				state.canvasGroup.alpha = (on == state.enabledOn ? 1 : 0);
				// This expression equals on == enabledOn, the same test as the alpha line above
				// it.
				state.canvasGroup.blocksRaycasts = (on ? state.enabledOn : !state.enabledOn);
				state.canvasGroup.interactable = (on ? state.enabledOn : !state.enabledOn);
			}
		}

		if (imageToggleStates != null) {
			for (int i = 0; i < imageToggleStates.Length; i++) {
				ImageActiveToggleState state = imageToggleStates[i];
				state.image.enabled = (on ? state.enabledOn : !state.enabledOn);
			}
		}

		if (textToggleStates != null) {
			for (int i = 0; i < textToggleStates.Length; i++) {
				TextColorToggleState state = textToggleStates[i];
				// Legacy text and TextMeshPro text are checked on their own, so an entry may fill
				// either one or both.
				if (state.text != null) {
					state.text.color = (on ? state.onColor : state.offColor);
				}
				if (state.tmpText != null) {
					state.tmpText.color = (on ? state.onColor : state.offColor);
				}
			}
		}

		if (gradientToggleStates != null) {
			for (int i = 0; i < gradientToggleStates.Length; i++) {
				GradientColorToggleState state = gradientToggleStates[i];
				// Both ends of the gradient switch together between their on and off colors.
				state.colorGradient.topColor = (on ? state.onTopColor : state.offTopColor);
				state.colorGradient.bottomColor = (on ? state.onBottomColor : state.offBottomColor);
			}
		}
	}
}
