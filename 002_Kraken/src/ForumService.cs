using UnityEngine;

/// <summary>
/// The players' forum, a page of the game's server (the address comes from the settings).
/// </summary>
public class ForumService
{
	private const string FORUM_PATH = "/forum/";

	public static void ForumLink()
	{
		RemoteClientConfiguration configuration = KrakenConfig.Instance != null ? KrakenConfig.Instance.serverConfiguration : null;
		if (!Singleton<ConfigStore>.Instance.forumEnabled || configuration == null || string.IsNullOrEmpty(configuration.AppServerUrl))
		{
			KrakenScreenController.Instance.ShowAlertModal("Not Available", "The forum is not available at this time. Please check back later!");
			return;
		}
		Application.OpenURL(string.Format("https://{0}:{1}{2}", configuration.AppServerUrl, configuration.appServerSecurePort, FORUM_PATH));
	}
}
