/*
 * Fills a confirmation modal with a title, message and optional button labels, then reports the
 * choice through a stored callback. Setup reads its positional arguments, and each click handler
 * closes the modal through OnBack before it invokes the callback with true or false.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;
using JALMELIO;
using JALMELIO.Observation;
using JALMELIO.UI;
using JALMELIO.Utility;


public class FancyConfirmationModalController : KrakenModalController {

	public Image icon;
	public TMP_Text titleLabel;
	public TMP_Text messageLabel;
	public TMP_Text cancelLabel;
	public TMP_Text confirmLabel;
	public Button cancelButton;
	public Button confirmButton;

	protected Action<bool> callback;

	public override void Setup(params object[] args) {
		// Arguments are title, message, an optional cancel and confirm label pair, and the
		// callback, which is always last. Any other count logs an error and leaves the labels and
		// callback unchanged.
		if (args.Length != 3 && args.Length != 5) {
			Logging.LogError("{0}: 3 or 5 parameters expected [string title, string message, (string cancelText, string confirmText,) Action<bool> callback], got {1}", Logging.GetLogPrefix(this), args.Length);
			return;
		}

		titleLabel.text = (string) args[0];
		messageLabel.text = (string) args[1];
		// With only 3 arguments the button labels and their visibility are left as they already
		// were.
		if (args.Length > 3) {
			SetButtonText(cancelButton, cancelLabel, (string) args[2]);
			SetButtonText(confirmButton, confirmLabel, (string) args[3]);
		}
		// The last argument is used in both layouts: index 2 for 3 arguments, index 4 for 5.
		callback = (Action<bool>) args[args.Length - 1];
	}

	public void SetSprite(Sprite sprite) {
		icon.sprite = sprite;
	}

	/// <summary>
	/// A null or empty label hides the button entirely instead of showing a blank one. For example,
	/// passing "" as the cancel text leaves only the confirm button.
	/// </summary>
	void SetButtonText(Button button, TMP_Text label, string str) {
		if (!String.IsNullOrEmpty(str)) {
			label.text = str;
			button.gameObject.SetActive(true);			
		}
		else {
			button.gameObject.SetActive(false);			
		}
	}

	public void OnCancelClicked() {
		OnBack();
		if (callback != null) {
			callback(false);
		}
	}

	public void OnConfirmClicked() {
		OnBack();
		if (callback != null) {
			callback(true);
		}
	}
}
