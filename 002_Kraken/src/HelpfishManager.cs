/*
 * Bridges the game to an Android help-chat library through AndroidJavaObject calls. Once the
 * server configuration enables it, the component waits for the game user to load and then
 * initialises the Java side once with the configured endpoint, product token and user id. After
 * that, StartPolling starts native polling and a coroutine that copies the unread-message count
 * into an observable every second, and EndPolling stops both. Until initialisation has run, each
 * public call only logs an error.
 */
using System.Collections;
using UnityEngine;
using JALMELIO.Observation;

public class HelpfishManager : SingletonBehaviour<HelpfishManager> {
	private bool isInitialized = false;
	private AndroidJavaObject helpfishAndroid;

	public ObservableObject<int> observableNumberOfUnreadMessages = new ObservableObject<int>();

	public int numberOfUnreadMessages {
		get { return observableNumberOfUnreadMessages.val; }
	}

	public void StartPolling() {
		if (!isInitialized) {
			Debug.LogError("Helpfish is not initialized!");
			return;
		}
		// The same literal argument is passed here and to endPolling.
		helpfishAndroid.CallStatic("startPolling", "token");
		StartCoroutine(CheckWhetherUnreadMessagesNumberChanged());
	}

	public void EndPolling() {
		if (!isInitialized) {
			Debug.LogError("Helpfish is not initialized!");
			return;
		}
		helpfishAndroid.CallStatic("endPolling", "token");
		// StopAllCoroutines ends every coroutine on this behaviour, which includes the
		// unread-count loop.
		StopAllCoroutines();
	}

	public void Open() {
		if (!isInitialized) {
			Debug.LogError("Helpfish is not initialized!");
			return;
		}
		helpfishAndroid.CallStatic("open", GetCurrentAndroidActivity());
	}

	private void OnEnable() {
		// Subscribes only while the feature is enabled and not yet initialised, so a later
		// re-enable does not set it up again.
		if (KrakenConfig.Instance.serverConfiguration.helpfishEnabled && !isInitialized) {
			UserStore.Instance.observableGameUser.Observe(OnUserUpdate);
		}
	}

	private void OnDisable() {
		// This removal runs whether or not OnEnable subscribed.
		UserStore.Instance.observableGameUser.RemoveObservation(OnUserUpdate);
	}

	private void OnUserUpdate() {
		var gameUser = UserStore.Instance.gameUser;
		// The observable can fire before any user is loaded, so setup waits for a non-null user.
		if (gameUser == null) {
			return;
		}
		// Unsubscribes before init so later user updates cannot start a second initialisation.
		UserStore.Instance.observableGameUser.RemoveObservation(OnUserUpdate);

		helpfishAndroid = new AndroidJavaObject("jalmelio.helpfish.Helpfish");
		helpfishAndroid.CallStatic(
			"init",
			GetCurrentAndroidActivity(),
			KrakenConfig.Instance.serverConfiguration.helpfishEndpoint,
			KrakenConfig.Instance.serverConfiguration.helpfishProductToken,
			(long)gameUser.userId
		);
		isInitialized = true;
	}

	private IEnumerator CheckWhetherUnreadMessagesNumberChanged()
	{
		// Loops until EndPolling or the behaviour stops its coroutines, reading the count once per
		// second.
		while (true)
		{
			var number = 0;
			if (isInitialized) {
				number = helpfishAndroid.CallStatic<int>("getUnreadMessagesNumber");
			}
			// When not initialised, the observable is set to 0 rather than left at its last value.
			observableNumberOfUnreadMessages.val = number;
			yield return new WaitForSeconds(1f);
		}
	}

	private AndroidJavaObject GetCurrentAndroidActivity() {
		var unityPlayer = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
		var currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		return currentActivity;
	}
}
