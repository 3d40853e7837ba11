using JALMELIO;
using JALMELIO.UI;
using JALMELIO.Audio;
using UnityEngine.UI;
using JALMELIO.Utility;
using System;

/// <summary>
/// Message popup controller for the confirm message popup widget.
/// </summary>
public class ConfirmPopupController : KrakenPopupController {

#region Public Fields

	/// <summary>
	/// Popup title text field.
	/// </summary>
	public Text title;
	/// <summary>
	/// Popup message text field.
	/// </summary>
	public Text message;
	/// <summary>
	/// Cancel button text field.
	/// </summary>
	public Text cancelText;
	/// <summary>
	/// Confirm button text field.
	/// </summary>
	public Text confirmText;
	/// <summary>
	/// Cancel button.
	/// </summary>
	public Button cancelButton;
	/// <summary>
	/// Confirm button.
	/// </summary>
	public Button confirmButton;

#endregion

#region Protected Fields
	/// <summary>
	/// Callback to invoke with button interactions.
	/// </summary>
	protected Action<bool> callback;

#endregion

#region Setup

	/// <summary>
	/// Uses the given arguments to create the confirm message popup.
	/// </summary>
	/// <param name="args">
	/// Expects three or five arguments to configure the popup display.<br />
	/// <list type="bullet" start="0">
	/// <item>
	/// <description>
	/// [string title]: Title of the popup.
	/// </description>
	/// </item>
	/// <item>
	/// <description>
	/// [string message]: Message displayed within the popup.
	/// </description>
	/// </item>
	/// <item>
	/// <description>
	/// [string cancelText]: Optional text to display on the cancel button.<br />
	/// Default "Cancel" on the default widget prefab.
	/// </description>
	/// </item>
	/// <item>
	/// <description>
	/// [string confirmText]: Optional text to display on the confirm button.<br />
	/// Default "Continue" on the default widget prefab.
	/// </description>
	/// </item>
	/// <item>
	/// <description>
	/// [Action&lt;bool&gt; callback]: Callback used when the player clicks a button to escape the popup.
	/// </description>
	/// </item>
	/// </list>
	/// </param>
	public override void Setup(params object[] args) {
		// Four arguments are rejected. Button texts must be given in pairs together with the
		// callback.
		if (args.Length != 3 && args.Length != 5) {
			Logging.LogError("{0}: 3 or 5 parameters expected [string title], [string message], ([string cancelText], [string confirmText],) [ConfirmPopupCallback callback], got {1}",
			Logging.GetLogPrefix(this), args.Length);
			return;
		}

		SetText(this.title, (string)args[0]);
		SetText(message, (string)args[1]);

		if (args.Length > 3) {
			SetButtonText(cancelButton, cancelText, (string)args[2]);
			SetButtonText(confirmButton, confirmText, (string)args[3]);
		}

		// The callback is always the last argument. With five arguments, an empty button text
		// hides that whole button.
		callback = (Action<bool>)args[args.Length - 1];
	}

	private void SetText(Text text, string str) {
		if (!string.IsNullOrEmpty(str)) {
			text.text = str;
			text.gameObject.SetActive(true);
		}
		else {
			// An empty string hides the text object rather than showing blank space.
			text.gameObject.SetActive(false);
		}
	}

	private void SetButtonText(Button button, Text text, string str) {
		if (!string.IsNullOrEmpty(str)) {
			text.text = str;
			button.gameObject.SetActive(true);
		}
		else {
			button.gameObject.SetActive(false);
		}
	}

#endregion

#region Callbacks

	/// <summary>
	/// Closes the popup and invokes the callback argument with false.
	/// Set to be invoked by cancel button click in the Unity editor.
	/// </summary>
	public void OnCancelClicked() {
		// The popup closes before the callback runs, so a callback that opens another popup is not
		// dismissed by this one.
		OnBack();
		if (callback != null) {
			callback.Invoke(false);
		}
	}

	/// <summary>
	/// Closes the popup and invokes the callback argument with true.
	/// Set to be invoked by confirm button click in the Unity editor.
	/// </summary>
	public void OnConfirmClicked() {
		OnBack();
		if (callback != null) {
			callback.Invoke(true);
		}
	}

#endregion
}
