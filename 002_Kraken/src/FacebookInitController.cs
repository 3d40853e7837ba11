/*
 * Initializes the Facebook SDK when the object wakes and again on each resume from pause,
 * reporting an app activation once the SDK is ready; the object survives scene loads so the pause
 * hook keeps firing.
 */
using UnityEngine;
using Facebook.Unity;
using JALMELIO.Utility;


public class FacebookInitController : MonoBehaviour {

    void Awake()
    {
        InitializeAndReportActivate();
        DontDestroyOnLoad(gameObject);
    }
    
    private void OnApplicationPause(bool isPaused)
    {
        if (!isPaused)
        {
            InitializeAndReportActivate();
        }
    }

    private void InitializeAndReportActivate()
    {
        // The first call initializes and activation waits for OnFacebookInitialized; once
        // initialized, later calls, such as on resume, activate directly.
        if (!FB.IsInitialized)
        {
            // Initialize the Facebook SDK
            FB.Init(OnFacebookInitialized, OnHideUnity);
        }
        else
        {
            // Since we have initialized the SDK we will just activate the app.
            FB.ActivateApp();
        }
    }

    private void OnFacebookInitialized()
    {
        AndroidJNIHelper.debug = false;
        if (FB.IsInitialized)
        {
            FB.ActivateApp();
        }
        else
        {
            Logging.LogError(Logging.GetLogPrefix(this) + ": Failed to Initialize the Facebook SDK");
        }
    }

    private void OnHideUnity(bool isGameShown)
    {
        Logging.LogWarning(Logging.GetLogPrefix(this) + ": OnHideUnity " + isGameShown);
    }

}
