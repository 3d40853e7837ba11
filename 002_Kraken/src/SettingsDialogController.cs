/*
 * Runs the settings dialog. Setup loads the current volume, screen timeout and notification state
 * into the controls, shows the forum and debug buttons only when their config flags are set, and
 * shows the client version. Control callbacks write straight to PreferenceStore or
 * PushNotificationService. The debug actions set a cache or tech-tree clear flag, or reset the
 * account, and then restart the application; the reset passes two confirmation modals before
 * calling the server.
 */
using System;
using JALMELIO.Utility;
using Fabric.Crashlytics;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SettingsDialogController : KrakenDialogController
{
	[Header("Community")]
	public Button forumButton;

	[Header("Volume")]
	public Slider masterVolumeSlider;

	public Slider musicVolumeSlider;

	[Header("Display")]
	public ToggleController screenTimeoutToggle;

	public GameObject screenTimeoutContainer;

	[Header("Notification")]
	public ToggleController notificationToggle;

	[Header("Debug")]
	public GameObject debugButtonsContainer;

	public TMP_Text versionText;

	public TMP_Text resultText;

	public override void Setup(params object[] args)
	{
		forumButton.gameObject.SetActive(Singleton<ConfigStore>.Instance.forumEnabled);
		masterVolumeSlider.value = PreferenceStore.Instance.masterVolumeAmount;
		musicVolumeSlider.value = PreferenceStore.Instance.musicVolumeAmount;
		screenTimeoutToggle.isOn = PreferenceStore.Instance.screenTimeout;
		notificationToggle.isOn = PushNotificationService.IsEnabled();
		versionText.text = string.Format("Version: {0}", KrakenApplication.Instance.ClientVersion);
		debugButtonsContainer.SetActive(KrakenConfig.Instance.serverConfiguration.enableDebugButtons);
		// The result text starts hidden; the debug actions show it with "Done!" just before
		// restarting.
		resultText.gameObject.SetActive(false);
	}

	public void OnMasterVolumeAmountChanged(float value)
	{
		PreferenceStore.Instance.masterVolumeAmount = value;
	}

	public void OnMusicVolumeAmountChanged(float value)
	{
		PreferenceStore.Instance.musicVolumeAmount = value;
	}

	public void OnScreenTimeoutToggled(bool value)
	{
		PreferenceStore.Instance.screenTimeout = value;
	}

	public void OnNotificationToggled(bool value)
	{
		PushNotificationService.SetEnabled(value);
	}

	public void OnHelpButtonClicked()
	{
		// When HelpfishEnabled is false, an inbox compose modal opens instead.
		if (KrakenConfig.Instance.serverConfiguration.HelpfishEnabled)
		{
			SingletonBehaviour<HelpfishManager>.Instance.Open();
		}
		else
		{
			KrakenScreenController.Instance.ShowModal<InboxComposeModalController>("Example Studio");
		}
	}

	public void OnForumButtonClicked()
	{
		ForumService.ForumLink();
	}

	public void OnURLClicked(string url)
	{
		Application.OpenURL(url);
	}

	public void ResetUser()
	{
		KrakenScreenController.Instance.ShowConfirmationModal("Reset?", "Are you sure you want to reset your account?", null, delegate
		{
			KrakenScreenController.Instance.ShowConfirmationModal("Last chance..", "There's absolutely no way to undo this. Are you sure?", null, delegate
			{
				// Unfoldings are reset and the app restarted only after the server call succeeds.
				// Failures go to the default failure callback.
				AdminManager.ResetUser(delegate(JObject data)
				{
					Singleton<UnfoldingStore>.Instance.ResetUnfoldings();
					// The reset also clears the cache, but only in debug builds.
					if (Debug.isDebugBuild)
					{
						PreferenceStore.Instance.clearCache = true;
					}
					if (resultText != null)
					{
						resultText.gameObject.SetActive(true);
						resultText.text = "Done!";
					}
					KrakenApplication.Instance.Restart();
				}, KrakenUtility.GetDefaultFailureCallback());
			});
		});
	}

	public void ClearCache()
	{
		PreferenceStore.Instance.clearCache = true;
		resultText.gameObject.SetActive(true);
		resultText.text = "Done!";
		KrakenApplication.Instance.Restart();
	}

	public void ClearTechTree()
	{
		PreferenceStore.Instance.clearTechTree = true;
		resultText.gameObject.SetActive(true);
		resultText.text = "Done!";
		KrakenApplication.Instance.Restart();
	}

	public void ShowLog()
	{
		DebugOverlayController instance = DebugOverlayController.Instance;
		if (instance != null)
		{
			// Toggles the overlay when one exists, and the Reporter is shown on every call
			// regardless.
			instance.SetEnabled(!instance.gameObject.activeSelf);
		}
		Reporter.Instance.doShow();
	}

	public void Crash()
	{
		// Forces an app crash through Crashlytics.
		Crashlytics.Crash();
	}
}
