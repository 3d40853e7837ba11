/*
 * Runs as the persistent application singleton. Awake keeps the first instance across scene loads
 * and destroys any duplicate. PreInitialize builds the HTTPS remote client, the feedback manager
 * and the observer controller, and Initialize runs one frame later. The same remote client carries
 * the subscription connection: StartSubscription opens it, and OnSubscriptionDisconnected re-opens
 * it through Invoke after a backoff delay, while a successful connect resets that backoff. Unity
 * pause and quit callbacks are routed to OnPause, OnResume and OnQuit, which disconnect, force a
 * reconnect, or tear everything down through Clean.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections;
using System.Collections.Generic;
using JALMELIO.Utility;
using Newtonsoft.Json;
using BestHTTP;
using JALMELIO.Observation;

public abstract class BaseApplication : SingletonBehaviour<BaseApplication>
{
    public abstract RemoteClientConfiguration serverConfiguration { get; }
    public event Action OnApplicationPaused;
    public event Action OnApplicationResumed;
    public virtual string packageName
    {
        // Takes the text after the last '.' of ClientId and caches it, so "com.example.game" gives
        // "game", and an id with no dot is returned whole. The cache is filled on first access, so
        // later ClientId changes are not seen here.
        get
        {
            if (_packageName == null)
            {
                var parts = ClientId.Split('.');
                _packageName = parts[parts.Length - 1];
            }
            return _packageName;
        }
    }
    string _packageName;

    private string getBundleIdentifier()
    {
        return Application.bundleIdentifier;
    }

    public virtual string BundleId
    {
        get { return getBundleIdentifier(); }
    }

    public virtual string ClientId
    {
        get { return getBundleIdentifier(); }
    }

    public virtual string Version
    {
        get { return Application.version; }
    }

    public virtual string ClientVersion
    {
        get { return Version; }
    }

    public virtual int ChannelId
    {
        // Every platform but Android, iOS included, gets 12; only Android gets 16.
        get
        {
            int channelId = 12;
            if (Application.platform == RuntimePlatform.Android)
            {
                channelId = 16;
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                channelId = 12;
            }
            return channelId;
        }
    }

    public RemoteClient remoteClient { get; private set; }
    public FeedbackManager feedbackManager { get; private set; }

    public ObserverController observerController;

    /// <summary>
    /// Supplies the delay, in seconds, for each reconnect scheduled by OnSubscriptionDisconnected;
    /// it is advanced after every scheduled retry and reset on a successful or forced connect.
    /// </summary>
    readonly ExponentialBackoff subscriptionReconnectBackoff = new ExponentialBackoff(8, 2.0f, 100);

    /// <summary>
    /// Holds the last pause state seen by OnApplicationPause; it starts false, so the first
    /// unpaused callback does not trigger OnResume.
    /// </summary>
    protected bool applicationPaused;

    void Awake()
    {
        // A second copy destroys its own GameObject and skips all initialization, so only the
        // first instance survives scene loads.
        if (BaseApplication.Instance != null && BaseApplication.Instance != this)
        {
            Destroy(this.gameObject);
        }
        else
        {
            DontDestroyOnLoad(this.gameObject);

            PreInitialize();
            StartCoroutine(InitializeCoroutine());
        }
    }

    /// <summary>
    /// Awake method to prepare with minimal components
    /// </summary>
    protected virtual void PreInitialize()
    {
        // This only logs when the CoroutineRunner is missing; initialization continues either way.
        CheckForCoroutineRunner();

        HTTPManager.Setup();

        // The remote client must exist before the feedback manager, which takes it in its
        // constructor.
        remoteClient = CreateHttpsClient();
        feedbackManager = new FeedbackManager(remoteClient);
        InstantiatePreferenceStore();
        InstantiateAuthStore();
        InstantiateUserStore();
        InstantiateAllyStore();

        // Clean stops this observation again during teardown.
        observerController = CreateObserverController();
        observerController.StartObservation();
    }

    /// <summary>
    /// One frame after awake to allow components to setup
    /// </summary>
    IEnumerator InitializeCoroutine()
    {
        yield return null;
        Initialize();
    }

    /// <summary>
    /// Application initilization
    /// </summary>
    protected virtual void Initialize()
    {
    }

    void CheckForCoroutineRunner()
    {
        if (CoroutineRunner.Instance == null)
        {
            Logging.LogError("CoroutineRunner was not present when running the lifecyce hook. Did you forget it or forget to set up your script execution order?");
        }
    }

    protected virtual BasePreferenceStore InstantiatePreferenceStore()
    {
        return new BasePreferenceStore();
    }

    protected virtual BaseAuthStore InstantiateAuthStore()
    {
        return new BaseAuthStore();
    }

    protected virtual BaseUserStore InstantiateUserStore()
    {
        return new BaseUserStore();
    }

    protected virtual BaseAllyStore InstantiateAllyStore()
    {
        return new BaseAllyStore();
    }

    /// <summary>
    /// Differs from CreateHttpsClient only in the second constructor argument.
    /// </summary>
    protected virtual RemoteClient CreateHttpClient()
    {
        return new BestHttpRemoteClient(serverConfiguration, false, true, 5, false);
    }

    protected virtual RemoteClient CreateHttpsClient()
    {
        return new BestHttpRemoteClient(serverConfiguration, true, true, 5, false);
    }

    protected virtual ObserverController CreateObserverController()
    {
        return new ObserverController();
    }


    // EVENT HANDLERS

    public virtual void OnLogin()
    {
    }

    public virtual void OnPause()
    {
        // Subclasses get the disconnecting hook before the client drops its connection.
        OnSubscriptionDisconnecting();

        remoteClient.Disconnect();

        if (OnApplicationPaused != null)
        {
            OnApplicationPaused();
        }
    }

    public virtual void OnResume()
    {
        // Forcing the restart disconnects any existing subscription and resets the backoff, so the
        // first retry after resume uses the initial delay.
        RestartSubscription(true);

        if (OnApplicationResumed != null)
        {
            // A failing resume handler is logged here rather than thrown out into Unity's pause
            // callback.
            try
            {
                OnApplicationResumed();
            }
            catch (Exception e)
            {
                Logging.LogException(e, "Error triggerring OnApplicationResumed: {0}\n{1}", e.Message, e.StackTrace);
            }
        }
    }

    public virtual void OnQuit()
    {
        // FindObjectsOfType returns only active behaviours. Disabling them stops their Update
        // callbacks before Clean disconnects and destroys the application object.
        var monoBehaviours = GameObject.FindObjectsOfType<MonoBehaviour>();
        foreach (var monoBehaviour in monoBehaviours)
        {
            monoBehaviour.enabled = false;
        }
        Clean();
    }

    void OnApplicationPause(bool paused)
    {
        // Acting only on a change of state means repeated pause or unpause callbacks neither
        // disconnect nor reconnect twice.
        if (paused)
        {
            if (!applicationPaused)
            {
                OnPause();
            }
        }
        else
        {
            if (applicationPaused)
            {
                // The runner check runs again on every resume and, as before, only logs if the
                // runner is missing.
                CheckForCoroutineRunner();
                OnResume();
            }
        }

        applicationPaused = paused;
    }

    void OnApplicationQuit()
    {
        OnQuit();
    }

    // SCENE MANAGEMENT

    public void ApplicationLoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
    {
        SceneManager.LoadScene(sceneBuildIndex, mode);
        // The name is taken from the scene path in the build settings, because loading by index
        // gives no name.
        OnSceneChanged(System.IO.Path.GetFileNameWithoutExtension(SceneUtility.GetScenePathByBuildIndex(sceneBuildIndex)));
    }

    public void ApplicationLoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
    {
        SceneManager.LoadScene(sceneName, mode);
        OnSceneChanged(sceneName);
    }

    public virtual void OnSceneChanged(string sceneName)
    {
    }

    // CLEAN UP

    public virtual void Clean()
    {
        // Teardown order: stop observation, signal subclasses, disconnect, then destroy the
        // singleton object and clear the static reference, so that a later instance passes the
        // check in Awake.
        observerController.StopObservation();

        OnSubscriptionDisconnecting();

        remoteClient.Disconnect();

        Destroy(BaseApplication.Instance.gameObject);
        SingletonBehaviour<BaseApplication>.Instance = null;
    }

    // Remote Client

    public virtual void StartSubscription()
    {
        Logging.Log("Starting orca connection...");

        remoteClient.Connect(OnSubscriptionConnected, OnSubscriptionDisconnected);
    }

    /// <summary>
    /// This parameterless overload is what Invoke("RestartSubscription") calls, because Invoke
    /// calls by name with no arguments.
    /// </summary>
    public void RestartSubscription()
    {
        RestartSubscription(false);
    }

    public virtual void RestartSubscription(bool force)
    {
        // Cancelling any queued retry keeps a forced or manual restart from being followed by a
        // second scheduled Connect.
        CancelInvoke("RestartSubscription");

        // A forced restart drops the current connection and resets the backoff. An unforced one
        // does nothing while remoteClient reports IsSubscribing.
        if (force)
        {
            remoteClient.Disconnect(true);
            subscriptionReconnectBackoff.Reset();
        }
        else if (remoteClient.IsSubscribing)
        {
            return;
        }

        Logging.Log("Restarting orca connection...");

        remoteClient.Connect(OnSubscriptionConnected, OnSubscriptionDisconnected);
    }

    public virtual void OnSubscriptionConnected()
    {
        Logging.Log("Orca connection established.");

        subscriptionReconnectBackoff.Reset();
    }

    public virtual void OnSubscriptionDisconnecting()
    {
    }

    public virtual void OnSubscriptionDisconnected()
    {
        // A retry is scheduled only while remoteClient.Disconnecting is false. The delay is read
        // before MoveNext advances the backoff, so the first drop after a reset waits the initial
        // value.
        if (!remoteClient.Disconnecting)
        {
            Invoke("RestartSubscription", subscriptionReconnectBackoff.Current);

            subscriptionReconnectBackoff.MoveNext();
        }
    }
}
