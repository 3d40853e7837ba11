/*
 * Turns a Slider limited to whole numbers from 0 to 1 into an on/off switch. Every value change
 * shows the matching handle sprite and label text, switches the optional TextMeshPro texts and
 * backgrounds, and then raises onValueChanged with the new state. The range and listener are set
 * in Awake, so isOn should be used only after Awake has run.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

public class ToggleController : MonoBehaviour {
	[Serializable]
	public class ToggleValueChangeEvent : UnityEvent<bool> {}

	public Text label;
	public Image handle;
	public Slider slider;

	[Header("TextMeshPro Version")]
	public TextMeshProUGUI onText;
	public TextMeshProUGUI offText;
	public GameObject onBackground;
	public GameObject offBackground;

	public string textOn = "On";
	public string textOff = "Off";

	[SerializeField]
	public ToggleValueChangeEvent onValueChanged;

	/// <summary>
	/// Reads true only when the slider value is exactly 1.
	/// </summary>
	public bool isOn {
		get {
			return slider.value == 1;
		}
		set { 
			slider.value = value ? 1 : 0; 
			// The handler is called directly, so the visuals and the event are applied even when
			// the value did not change.
			OnSliderValueChanged (slider.value);
		}
	}

	void Awake () {
		slider.minValue = 0;
		slider.maxValue = 1;
		slider.wholeNumbers = true;
		slider.onValueChanged.AddListener (OnSliderValueChanged);
	}

	public void SetEnabled(bool enabled) {
		slider.interactable = enabled;

		// A disabled toggle draws its label and handle at half opacity, for example an alpha of
		// 0.5 instead of 1.
		float alpha = enabled ? 1.0f : 0.5f;

		if (label != null) {
			label.color = new Color(label.color.r, label.color.g, label.color.b, alpha);
		}
		// The label is optional, but handle is used here without a null check, so it must be
		// assigned.
		handle.color = new Color(handle.color.r, handle.color.g, handle.color.b, alpha);
	}

	public void OnSliderValueChanged (float value) {
		bool isOn = value == 1;

		// The on and off sprites come from the shared UI asset container, which must exist when
		// the value changes.
		var UIAsset = AssetContainerController.Instance.uiAsset;

		if (this.onText != null) {
			this.onText.gameObject.SetActive(isOn);
		}

		if (this.onBackground != null) {
			this.onBackground.gameObject.SetActive(isOn);
		}

		if (this.offText != null) {
			this.offText.gameObject.SetActive(!isOn);
		}

		if (this.offBackground != null) {
			this.offBackground.gameObject.SetActive(!isOn);
		}

		if (isOn) {
			handle.sprite = UIAsset.misc.toggleOn;

			if (label != null) {
				label.text = textOn;
				label.alignment = TextAnchor.MiddleLeft;
			}
		} else {
			handle.sprite = UIAsset.misc.toggleOff;

			if (label != null) {
				label.text = textOff;
				label.alignment = TextAnchor.MiddleRight;
			}
		}

		if (onValueChanged != null) {
			onValueChanged.Invoke(isOn);
		}
	}
}
