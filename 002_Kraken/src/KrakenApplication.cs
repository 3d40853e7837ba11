/*
 * Bootstraps and runs the game's application lifecycle. PreInitialize installs the config
 * singleton and then constructs every store; Initialize sets up logging, network timeouts, frame
 * rate, auth, analytics, metrics and observers. Overrides react to scene changes, subscription
 * connectivity and resume. On resume, the app re-authenticates through
 * AuthManager.ResumeConnection, applies the returned config, and either restarts or shows a modal
 * for a startup notice; failures either offer a re-login or retry every 10 seconds. Restart clears
 * state and spawns a helper object that moves into a "Restart" scene, unloads all other scenes,
 * clears AssetStore and reloads build index 0.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Kraken;
using Kraken.Utility;
using Metrics;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;
using JALMELIO;
using JALMELIO.Utility;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class KrakenApplication : BaseApplication {

	/// <summary>
	/// One metric object is reused for every request error; SetValues overwrites its name and value
	/// before each AddMetric call.
	/// </summary>
	private ClientMetric requestErrorMetric = new ClientMetric();

    private static readonly string SCENE_SPLASH = "Splash";
    private static readonly string SCENE_MAIN = "Main";

    // Kraken specific public properties
    public static KrakenApplication Instance { get { return SingletonBehaviour<BaseApplication>.Instance as KrakenApplication; } }
    public override RemoteClientConfiguration serverConfiguration {
        get { return KrakenConfig.Instance.serverConfiguration; }
    }
    /// <summary>
    /// Compared against TimeSyncStore's client timestamp in OnResume. While the current timestamp
    /// is at or below this value, reconnecting is skipped. Null means there is no suppression.
    /// </summary>
    public double? suppressResumeConnectionUntil;
    public KrakenConfig config;
    /// <summary>
    /// Editor runs report "&lt;Version&gt;.editor"; builds append the build number, so Version
    /// "1.2" with build 345 gives "1.2.345".
    /// </summary>
    public override string ClientVersion {
        get {
            if (UnityEngine.Application.isEditor) {
                return string.Format("{0}.editor", Version);
            }
            return string.Format("{0}.{1}", Version, BuildNumber.Build);
        }
    }

    public KrakenClientMetrics clientMetrics;
	public ClientLoadTimeMetricsController loadTimeMetrics;
	private bool firstResume;

    /// <summary>
    /// The config is installed before base.PreInitialize so that anything reading
    /// serverConfiguration, which goes through KrakenConfig.Instance, sees the assigned config.
    /// </summary>
    protected override void PreInitialize() {

        KrakenConfig.Instance = config;

        // baseclass
        base.PreInitialize();

        // stores
        var techTreeStore = new TechTreeStore();
        // The locals are not kept; later code reaches each store through its static Instance
        // property.
        var assetStore = new AssetStore();
        var bankStore = new BankStore();
        var chatStore = new ChatStore();
        var groupStore = new GroupStore();
        var landStore = new LandStore();
        var realmStore = new RealmStore();
        var noticeStore = new NoticeStore();
        var mailStore = new MailStore();
        var resourceStore = new ResourceStore();
        var troopStore = new TroopStore();
        var timeSyncStore = new TimeSyncStore();
        var configStore = new ConfigStore();
        var durationQuestStore = new DurationQuestStore();
        var questStore = new QuestStore();
        var requirementStore = new RequirementStore();
        var itemStore = new ItemStore();
        var equipmentStore = new EquipmentStore();
        var heroStore = new HeroStore();
        var chestStore = new ChestStore();
        var clanRewardStore = new ClanRewardStore();
        var attributeStore = new AttributeStore();
        var combatStore = new CombatStore();
        var competitionStore = new CompetitionStore();
        var conversationStore = new ConversationStore();
        var connectivityStore = new ConnectivityStore();
        var storeStore = new StoreStore();
        var tutorialStore = new TutorialStore();

        var krakenAnswers = new KrakenAnswers();
        var unfoldingStore = new UnfoldingStore();
    }

    protected override void Initialize() {
        Logging.Log("{0}: Initialize", Logging.GetLogPrefix(this));

	    // Any existing Unity debug loggers are removed first, so only one verbose logger writes to
	    // the console.
	    if (KrakenConfig.Instance.serverConfiguration.enableDebugLogging) {
		    Logging.loggers.RemoveAll(logger => logger is UnityDebugLogger);
		    Logging.loggers.Add(new UnityDebugLogger(LogLevel.VERBOSE));
	    }

        // base
        base.Initialize();

		remoteClient.HttpTimeout = 20;
		remoteClient.WebSocketTimeout = 20;

		// Caps rendering at 30 frames per second.
		UnityEngine.Application.targetFrameRate = 30;

        // kraken
        AuthManager.Initialize();

        AnalyticsManager.Initialize();

        // must instantiate the tech tree store before notice store attempts to show notices
        TechTreeStore.Instance.Initialize();

        clientMetrics = new KrakenClientMetrics();
		loadTimeMetrics = new ClientLoadTimeMetricsController();
	    // Routes every failed request from the remote client into RequestErrorMetricCallback.
	    remoteClient.RequestErrorMetricCallback = RequestErrorMetricCallback;

        observerController.AddObserver(new JoinRequestObserver());

		// Keeps the screen awake during startup; OnSceneChanged switches to the player's
		// preference once Main loads.
		UnityEngine.Screen.sleepTimeout = UnityEngine.SleepTimeout.NeverSleep;

	    DG.Tweening.DOTween.Init ();

    }
	 
	/// <summary>
	/// Turns a failed URL into a counting metric. For example, "/api/user/login/" with status 500
	/// is trimmed to "api/user/login", slashes become dashes, and the result is
	/// "requests.api-user-login.errors.500" before FormatMetricName, counted as 1.
	/// </summary>
	private void RequestErrorMetricCallback(string url, int statusCode) {
		char[] trimChars = { '/' };
		
		string fullUrl = url.Trim(trimChars);
	    fullUrl = Regex.Replace(fullUrl, "[/]", "-");
		requestErrorMetric.SetValues(clientMetrics.FormatMetricName(string.Format("requests.{0}.errors.{1}", fullUrl, statusCode), false, false), 1, ClientMetric.MetricType.COUNTING);
		clientMetrics.AddMetric(requestErrorMetric);
	}
	 
    public override void OnQuit() {

        // clean the AssetStore
        AssetStore.Instance.Clean();

        base.OnQuit();
    }

    protected override BasePreferenceStore InstantiatePreferenceStore() {
        return new PreferenceStore();
    }

    protected override BaseUserStore InstantiateUserStore() {
        return new UserStore();
    }

    protected override BaseAllyStore InstantiateAllyStore() {
        return new AllyStore();
    }

    public override void OnSceneChanged(string sceneName)
    {
        // Entering Main starts any delayed asset downloads. It then applies the screen timeout
        // preference: true uses the system setting, and false keeps the screen awake.
        if (SCENE_MAIN.Equals(sceneName))
        {
            AssetStore.Instance.DownloadDelayedAssets();
            UnityEngine.Screen.sleepTimeout = PreferenceStore.Instance.screenTimeout ? UnityEngine.SleepTimeout.SystemSetting : UnityEngine.SleepTimeout.NeverSleep;
        }

        base.OnSceneChanged(sceneName);
    }


    public override void OnSubscriptionConnected() {
        base.OnSubscriptionConnected();
        // The base handler runs first on connect; on disconnect the store is updated before the
        // base handler runs.
        ConnectivityStore.Instance.UpdateSubscriptionConnectivity(true);
    }

    public override void OnSubscriptionDisconnecting() {
        base.OnSubscriptionDisconnecting();

    }

    public override void OnSubscriptionDisconnected() {
        ConnectivityStore.Instance.UpdateSubscriptionConnectivity(false);
        base.OnSubscriptionDisconnected();
    }

    /// <summary>
    /// The message argument is not used; the warning is only recorded as an analytics event and a
    /// crash-report key.
    /// </summary>
    public void ReceivedMemoryWarning(string message) {
        SharedAnalyticsManager.LogEvent("Low Memory Warning", null);
        CrashlyticsHelper.SetKeyValue(CrashlyticsHelper.MemoryWarningKey, "Yes");
    }


    public override void Clean() {

        // stop audio - note that we need check for null here because this method can be called prior to instantiation of the singleton (for
        // example if network is not available).
        if (SingletonBehaviour<BackgroundAudioSequenceController>.Instance != null) {
            SingletonBehaviour<BackgroundAudioSequenceController>.Instance.StopBackgroundAudio();

        }

        // Passing true also tears down DOTween's own setup, so it has to be initialized again, as
        // Initialize does with DOTween.Init, before tweens are used.
        DOTween.Clear(true);

        //base
        base.Clean();
    }

    /// <summary>
    /// Clean runs synchronously; the scene work happens in a coroutine on a DontDestroyOnLoad
    /// object so that it survives the scene unloads it performs.
    /// </summary>
    public void Restart() {
        Clean();

        GameObject go = new GameObject("RestartHelper");
        DontDestroyOnLoad(go);
        go.AddComponent(typeof(RestartHelper));

    }

    private class RestartHelper : MonoBehaviour {
        void Awake() {
            // Awake runs during AddComponent, so the restart sequence begins as soon as Restart
            // adds this component.
            StartCoroutine(RestartCoroutine());
        }

        IEnumerator RestartCoroutine() {
            // The Restart scene is loaded additively and made active so that a loaded scene
            // remains while every other scene is unloaded.
            yield return SceneManager.LoadSceneAsync("Restart", LoadSceneMode.Additive);
            var restartScene = SceneManager.GetSceneByName("Restart");
            SceneManager.SetActiveScene(restartScene);

            if (SingletonBehaviour<NavigationController>.Instance != null) {
                SingletonBehaviour<NavigationController>.Instance.UnloadAllScenes();
            }
            yield return new WaitForEndOfFrame();

            // Iterates from the last index down because unloading a scene shifts the indices of
            // the scenes after it.
            for (int i = SceneManager.sceneCount - 1; i >= 0; i--) {
                var scene = SceneManager.GetSceneAt(i);
                if (scene.name != "Restart") {
                    SceneManager.UnloadScene(scene);
                }
            }
            yield return new WaitForEndOfFrame();
            // AssetStore is cleaned only after the other scenes have been unloaded and a frame has
            // passed.
            AssetStore.Instance.Clean();
            yield return new WaitForEndOfFrame();

            // Build index 0 is loaded additively; only then are the Restart scene and this helper
            // removed.
            yield return SceneManager.LoadSceneAsync(0, LoadSceneMode.Additive);
            SceneManager.UnloadScene(restartScene);
            Destroy(gameObject);
        }
    }

    public override void OnLogin() {
        // don't allow the WSROUTE-REQUEST mechanism until the configuration is set
        remoteClient.AllowUseExistingConnection = ConfigStore.Instance.GameConfig.wsRouteRequest;

        // ensure game-state observer is in place. Used for server maintenance mode.
        observerController.AddObserver(new GameStateObserver());
        //Turn on flushing metrics to server
        clientMetrics.StartFlushRoutine();
    }

    public override void OnPause() {
        base.OnPause();
    }
    
    /// <summary>
    /// On the splash scene nothing happens, not even base.OnResume. While resume is suppressed,
    /// only base.OnResume runs: with a suppression value of 1000, a timestamp of 1000 is suppressed
    /// and 1001 reconnects. Otherwise base.OnResume is deferred until ResumeConnection succeeds.
    /// </summary>
    public override void OnResume() {
        if (SceneManager.GetActiveScene().name == SCENE_SPLASH) {
            // cannot resume when the current scene is the splash scene....
            return;
        } else if (suppressResumeConnectionUntil.HasValue) {
            if (TimeSyncStore.Instance.CurrentClientTimestamp <= suppressResumeConnectionUntil.Value) {
                Logging.Log("{0}: Suppressing resume connection until {1}", Logging.GetLogPrefix(this), suppressResumeConnectionUntil);
                // continue to let base do its thing
                base.OnResume();
                return;
            }
        }

	    // Pumps BestHTTP's update once so that pending HTTP work is processed before the resume
	    // request.
	    BestHTTP.HTTPManager.OnUpdate();
        Logging.Log("{0}: Resuming connection...", Logging.GetLogPrefix(this));
        ActivityIndicatorController.StartActivityIndicator(gameObject, true);
        ResumeConnection();
    }

    private void ResumeConnection() {
        // Sends the client's sync markers to the server: the last notice id, the quest update
        // time, the known competition instance keys and the last instance update date.
        AuthManager.ResumeConnection<LoginPacket>(
            NoticeStore.Instance.lastId,
            QuestStore.Instance.lastUpdated,
            CompetitionStore.Instance.competitionInstances.Keys,
            CompetitionStore.Instance.lastInstanceUpdatedDate,
            packet => {
                ActivityIndicatorController.StopActivityIndicator(gameObject);
                ConfigStore.Instance.UpdateConfig(packet.config);
                ConfigStore.Instance.UpdateDeviceConfig(packet.deviceConfig);

                if (packet.startupNotice != null) {
                    if (packet.startupNotice.isBlocking) {
                        // base.OnResume still runs after Restart returns, because the scene swap
                        // happens later in the helper's coroutine.
                        Restart();
                    }
                    else {
                        // The close action hides the same modal type that is shown below.
                        UnityEngine.Events.UnityAction closeKSC = () => { KrakenScreenController.Instance.HideModal<NotificationModalController>(); };
                        var args = KrakenUtility.GetStartupNoticeArgs(packet.startupNotice, packet.gameState, closeKSC);
                        KrakenScreenController.Instance.ShowModal<NotificationModalController>(args);
                    }
                }
                base.OnResume();
            },
            (data, message) => {
                Logging.LogError("Resume connection failed: {0}", message);
                ActivityIndicatorController.StopActivityIndicator(gameObject);
                JToken exception = null;
                string logMessage = KrakenUtility.LogFailure(data, message);

                // A failure whose data has an "exception" key shows an alert whose "Re-Login"
                // button calls Restart. Any other failure, including null data, retries after 10
                // seconds. Invoke looks up the method by name, so that string must match this
                // method's name.
                if (data != null && data.TryGetValue("exception", out exception)) {
                    KrakenScreenController.Instance.ShowAlertModal(
                        "Whoops!", logMessage,
                        SingletonBehaviour<AssetContainerController>.Instance.uiAsset.misc.errorIcon,
                        Restart,
                        "Re-Login");
                } else {
                    Logging.LogError("ResumeConnection will retry in 10s...");
                    Invoke("ResumeConnection", 10.0f);
                }
            },
            false);
    }
}
