/*
 * Drives startup from server login to loading the main scene. Start first clears the asset or tech
 * tree caches if asked to, then login is tried and retried with growing delays until a packet
 * arrives. That packet either sends a new user to a dialog, or applies config and moves through an
 * optional startup notice to the asset download. Once a download starts, Update polls the asset
 * store each frame, mirrors its status into the progress UI, and on completion loads the Main
 * scene or shows the error panel. The shouldUpdate flag links the download start to this polling,
 * and the other screen transitions clear it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JALMELIO;
using JALMELIO.Utility;
using Kraken;
using Kraken.Utility;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Logging = JALMELIO.Utility.Logging;

public class LoginController : MonoBehaviour {
    public GameObject downloadContainer;
    public TextMeshProUGUI downloadText;
    public TextMeshProUGUI downloadProgressText;
    public ProgressBarStyleController downloadProgressBar;
    public GameObject errorContainer;
    public TextMeshProUGUI downloadError;
    public ButtonStyleController clearCacheButton;
    public NotificationModalController notificationModal;

    /// <summary>
    /// Inspector switch that forces a full cache clear at Start, in addition to the persisted
    /// clearCache preference.
    /// </summary>
    public bool clearAssetCache = false;

    /// <summary>
    /// Set only by DownloadAssets; while true, Update polls the asset store every frame.
    /// </summary>
    private bool shouldUpdate = false;
    private bool newUser = false;
    /// <summary>
    /// Makes the initial master volume apply once, on the first frame where
    /// AudioController.Instance is non-null.
    /// </summary>
    private bool firstUpdate = true;
    /// <summary>
    /// Kept across failed attempts and set back to null on a successful login, so a later login
    /// starts again from the first delay.
    /// </summary>
    private ExponentialBackoff loginBackOff;

    /// <summary>
    /// Opened in DownloadAssets and closed in Update when the asset store reports done; passed by
    /// ref so the metrics calls can update it in place.
    /// </summary>
    private Metrics.TimingMetricContext assetDownloadContext;

    private AssetStore assetStore {
        get {
            return AssetStore.Instance;
        }
    }

    private PreferenceStore preferenceStore {
        get {
            return PreferenceStore.Instance;
        }
    }

    private TechTreeStore techTreeStore {
        get {
            return TechTreeStore.Instance;
        }
    }

    private BaseAuthStore authStore {
        get {
            return BaseAuthStore.Instance;
        }
    }

    private ConfigStore configStore {
        get {
            return ConfigStore.Instance;
        }
    }

    private LoginStringContainer loginStrings {
        get {
            return StringContainerController.Instance.loginStringContainer;
        }
    }

    private void Start() {
        errorContainer.SetActive(false);

        // A cache clear implies a tech tree clear, so clearTechTree is true whenever clearCache
        // is.
        var clearCache = clearAssetCache || preferenceStore.clearCache;
        var clearTechTree = clearCache || preferenceStore.clearTechTree;

        if (clearCache) {
            // The one-shot preference is reset before clearing, so the clear happens on this
            // launch only.
            preferenceStore.clearCache = false;
            assetStore.ClearCache();
        }

        if (clearTechTree) {
            preferenceStore.clearTechTree = false;
            techTreeStore.ClearCache();
        }

        EnterLoginScreen();
    }

    private void Update() {
        if (firstUpdate && AudioController.Instance != null) {
            firstUpdate = false;
            AudioController.Instance.SetInitialMasterVolume();
        }

        if (shouldUpdate) {
            // While the store is not done, only text and progress refresh; the completion branch
            // runs once because both EnterMainScene and EnterAssetBundleErrorScreen clear
            // shouldUpdate.
            if (!assetStore.done) {
                UpdateStatus(assetStore.status);
            } else {
                var success = assetStore.status.status == AssetDownloadStatus.Status.SUCCESS;

                // Timing ends before the outcome is handled, so it covers only the download
                // itself.
                KrakenApplication.Instance.loadTimeMetrics.EndContext(ref assetDownloadContext);

                if (success) {
                    TutorialManager.ReportDownloadStep(true, KrakenUtility.GetDefaultSuccessCallback(), KrakenUtility.GetDefaultFailureCallback());
                    EnterMainScene();
                } else {
                    Debug.LogError("Error " + assetStore.status.status);
                    EnterAssetBundleErrorScreen();
                }
            }
        }
    }

    public void EnterLoginScreen() {
        downloadContainer.SetActive(true);
        downloadProgressBar.gameObject.SetActive(false);
        clearCacheButton.gameObject.SetActive(false);
        notificationModal.gameObject.SetActive(false);
        errorContainer.SetActive(false);

        downloadText.text = loginStrings.serverLoginMessage;
        // Stops any polling left from an earlier download when login is re-entered.
        shouldUpdate = false;

        LoginWithRetry();
    }

    void EnterNewUserScreen() {
        ActiveKrakenScreenController.Instance.ShowDialog<NewUserDialogController>(this);

        downloadContainer.SetActive(false);
        downloadProgressBar.gameObject.SetActive(false);
        clearCacheButton.gameObject.SetActive(false);
        notificationModal.gameObject.SetActive(false);

        shouldUpdate = false;

        PreferenceStore.Instance.ResetUnfoldings();
    }

    void EnterStartupNoticeScreen(StartupNotice startupNotice, GameState gameState) {
        ActiveKrakenScreenController.Instance.HideAll();

        downloadContainer.SetActive(false);
        downloadProgressBar.gameObject.SetActive(false);
        clearCacheButton.gameObject.SetActive(false);
        notificationModal.gameObject.SetActive(true);

        shouldUpdate = false;

        // The asset download starts only after the player closes the notice.
        UnityAction afterClose = () => {
            EnterAssetDownloadScreen(gameState);
        };

        var args = KrakenUtility.GetStartupNoticeArgs(startupNotice, gameState, afterClose);
        notificationModal.Setup(args);
    }

    void EnterAssetDownloadScreen(GameState gameState) {
        ActiveKrakenScreenController.Instance.HideAll();

        // The clear-cache button shows only when the server configuration enables debug buttons.
        clearCacheButton.gameObject.SetActive(KrakenConfig.Instance.serverConfiguration.enableDebugButtons);
        notificationModal.gameObject.SetActive(false);
        downloadText.text = loginStrings.defaultAssetBundleMessage;
        downloadProgressBar.gameObject.SetActive(true);

        var requiredBundles = GetUserRequiredAssetBundles(gameState);

        // Bundles must be registered with the store before DownloadAssets starts it.
        assetStore.AddRequiredBundles(requiredBundles);

        // The static reporter is replaced each time this screen is entered, sending downloader
        // errors to the feedback manager as debug info.
        AssetDownloader.ERROR_REPORTER = (error) => {
            KrakenApplication.Instance.feedbackManager.SendDebugInfo(error);
        };

        DownloadAssets();
    }

    void EnterAssetBundleErrorScreen() {
        shouldUpdate = false;
        downloadContainer.gameObject.SetActive(false);
        errorContainer.SetActive(true);
        // Shows the localized message for the final status, with any details appended on a new
        // line.
        var transText = loginStrings.GetMessage(assetStore.status);
        if (!String.IsNullOrEmpty(assetStore.status.details)) {
            transText += "\n" + assetStore.status.details;
        }
        downloadError.text = transText;
    }

    public void DownloadAssetsBypassingSpaceCheck() {
        // This static flag is not reset here, so it stays set for any later download in this
        // process.
        AssetDownloader.BYPASS_EXCEPTION = true;
        DownloadAssets();
    }

    public void DownloadAssets() {
        // Also the public retry entry point from the error screen; it re-enables polling and
        // reopens the timing context.
        shouldUpdate = true;
        errorContainer.SetActive(false);
        downloadContainer.SetActive(true);

        TutorialManager.ReportDownloadStep(false, KrakenUtility.GetDefaultSuccessCallback(), KrakenUtility.GetDefaultFailureCallback());

        // The context name must be set before StartContext.
        assetDownloadContext.name = "login_times.download_assets";
        KrakenApplication.Instance.loadTimeMetrics.StartContext(ref assetDownloadContext);
        assetStore.DownloadAssets();
    }

    private void EnterRestartScreen() {
        ActiveKrakenScreenController.Instance.HideAll();
        downloadContainer.SetActive(true);
        downloadProgressBar.gameObject.SetActive(false);
        clearCacheButton.gameObject.SetActive(false);
        notificationModal.gameObject.SetActive(false);
        // Only shows a message and stops polling; nothing else is started from this screen.
        downloadText.text = loginStrings.restartMessage;
        shouldUpdate = false;
    }

    private void EnterMainScene() {
        ActiveKrakenScreenController.Instance.HideAll();
        downloadContainer.SetActive(true);
        downloadProgressBar.gameObject.SetActive(true);
        clearCacheButton.gameObject.SetActive(false);
        notificationModal.gameObject.SetActive(false);
        downloadText.text = loginStrings.gameLoadingMessage;
        // The bar is reused for scene loading, so it is reset to zero instead of keeping the
        // download's final value.
        downloadProgressBar.SetProgressNormalized(0.0f);
        downloadProgressText.text = "0.0%";
        shouldUpdate = false;

        AudioController.Instance.LoadEventMap();

        KrakenApplication.Instance.ApplicationLoadScene("Main", LoadSceneMode.Single);
    }

    public void ClearCache() {
        // Only flags the clear; the cache is actually cleared in Start on the next launch.
        preferenceStore.clearCache = true;
        EnterRestartScreen();
    }

    private void LoginWithRetry() {
        Logging.Log("{0}: Logging in...", Logging.GetLogPrefix(this));

        // The backoff is kept across retries so the delay grows with each failed attempt.
        if (loginBackOff == null) {
            loginBackOff = new ExponentialBackoff(5.0f, 2.0f, 120.0f);
        }
        // The failure callback uses this local copy, so it still has a backoff to advance even
        // after a success elsewhere nulls the field.
        var backOff = loginBackOff;
        
        KrakenAnswers.Instance.StartLogin("login");

        SharedAuthManager.Login<LoginPacket>(
            (packet) => {
                // The forced log location is cleared on both success and failure.
                SingletonBehaviour<BaseApplication>.Instance.remoteClient.forceResponseLogLocation = null;
                loginBackOff = null;

                // For analytics, a login counts as successful only when the packet has a non-empty
                // access token.
                var loginSuccess = !String.IsNullOrEmpty(packet.accessToken);
                KrakenAnswers.Instance.EndLogin("login", true, loginSuccess);
                // Processing is deferred by one frame through ProcessLoginPacketCoroutine rather
                // than run inside the auth callback.
                StartCoroutine(ProcessLoginPacketCoroutine(packet));

            },
            (data, message) => {
                SingletonBehaviour<BaseApplication>.Instance.remoteClient.forceResponseLogLocation = null;

                KrakenAnswers.Instance.EndLogin("login", false);
                Logging.LogError("Error when logging in: {0}", message);
                // TLS errors are replaced with a generic message before being shown.
                if (message.Contains("Internal TLS error")) {
                    message = "Failed to establish connection";
                }
                downloadText.text = string.Format("{0}, retrying...", message);
                // Advances the backoff, then calls this method again by name after Current
                // seconds; this method sets no limit on the number of attempts.
                backOff.MoveNext();
                Invoke("LoginWithRetry", backOff.Current);
            });
    }

    public IEnumerator ProcessLoginPacketCoroutine(LoginPacket packet) {
        yield return null;
        ProcessLoginPacket(packet);
    }

    public void ProcessLoginPacket(LoginPacket packet) {
        Logging.Log("{0}: Processing login response (user_id={1})...",
            Logging.GetLogPrefix(this), (packet.user == null ? 0 : packet.user.userId));

        // A false result from the auth store is treated as a new user that needs the setup dialog.
        var loggedIn = authStore.ProcessLoginPacket(packet);
        newUser = !loggedIn;

        if (newUser) {
            EnterNewUserScreen();
        } else {
            // Config is applied before the subscription starts and before either next screen is
            // chosen.
            configStore.UpdateConfig(packet.config);
            configStore.UpdateDeviceConfig(packet.deviceConfig);

            KrakenApplication.Instance.StartSubscription();

            if (packet.startupNotice != null) {
                EnterStartupNoticeScreen(packet.startupNotice, packet.gameState);
            } else {
                EnterAssetDownloadScreen(packet.gameState);
            }

            // Observers and OnLogin get the packet's game state after the next screen has been
            // entered.
            GameStateObserver.OnGameStateUpdate(packet.gameState);
            KrakenApplication.Instance.OnLogin();
        }

        // The login override is cleared for both new and returning users.
        BaseAuthStore.overrideLogin = null;
    }

    private void UpdateStatus(AssetDownloadStatus status) {
        downloadText.text = loginStrings.GetMessage(status);

        if (status.download != null) {
            var progressValue = status.download.progress;

            // For example, progress 0.4235 shows as "42.4%", while the bar gets the raw 0.4235.
            downloadProgressText.text = string.Format("{0:F1}%", progressValue * 100);
            downloadProgressBar.SetProgressNormalized(progressValue);
        }
    }

    private List<string> GetUserRequiredAssetBundles(GameState gameState) {
        var requiredBundles = new List<string>();

        return requiredBundles;
    }
}
