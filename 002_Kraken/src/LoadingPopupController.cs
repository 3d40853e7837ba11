using JALMELIO;
using JALMELIO.UI;
using JALMELIO.Utility;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Message popup controller for the loading message popup widget.
/// </summary>
public sealed class LoadingPopupController : KrakenPopupController {
#region Public Fields

	/// <summary>
	/// Popup message text field.
	/// </summary>
	public Text message;
	/// <summary>
	/// Center UI element used to animate the spinning.
	/// </summary>
	public Animation rotation;

#endregion

#region Setup

	/// <summary>
	/// Uses the given arguments to create the loading message popup.
	/// </summary>
	/// <param name="args">
	/// Expects one argument to configure the popup display.<br />
	/// <list type="bullet" start="0">
	/// <item>
	/// <description>
	/// [string message]: Message displayed within the popup.
	/// </description>
	/// </item>
	/// </list>
	/// </param>
	public override void Setup(params object[] args) {
		if (args.Length != 1) {
			Logging.LogError("{0}: 1 parameter expected [string message], got {1}",
				Logging.GetLogPrefix(this), args.Length);
			return;
		}

		// The cast throws if the argument is not a string.
		message.text = (string)args[0];
	}

#endregion

#region Lifecycle

	protected override void OnEnable() {
		base.OnEnable();

		// The checks stop a restart of a spin already running and a stop of one already stopped.
		if (!rotation.isPlaying) {
			rotation.Play();
		}
	}

	protected override void OnDisable() {
		base.OnDisable();

		if (rotation.isPlaying) {
			rotation.Stop();
		}
	}

#endregion
}
