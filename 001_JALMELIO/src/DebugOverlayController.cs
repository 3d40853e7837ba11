/*
 * Shows a frame-rate and memory readout plus a console text line, enabled at start only in debug
 * builds. Start makes this the instance and calls SetEnabled, which activates the object and
 * starts a coroutine that polls Android process memory every MEMORY_UPDATE_INTERVAL seconds.
 * Update formats the latest value each frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class DebugOverlayController : SingletonBehaviour<DebugOverlayController>
{
    public const float MEMORY_UPDATE_INTERVAL = 5f;

    /// <summary>
    /// Produces text such as "59.9 fps 200.0 MB total mem".
    /// </summary>
    private const string debugTextFormat = "{0:0.0} fps {1:0.0} MB total mem";

    public UnityEngine.UI.Text info;

    public UnityEngine.UI.Text console;

    private double mem = 0;
    private Coroutine memoryUsageCoroutine;

    #region Monobehavior Methods
    void Start()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(Instance);
        }
        _instance = this;
        SetEnabled(Debug.isDebugBuild);
    }

    bool first = true;
    /// <summary>
    /// On the first frame the object moves to the last sibling so it draws above its siblings. fps
    /// is 1 / smoothDeltaTime, so 0.02 s gives 50.
    /// </summary>
    void Update()
    {
        if (first)
        {
            transform.SetAsLastSibling();
            first = false;
        }
        if (info != null)
        {
            float fps = 1 / Time.smoothDeltaTime;
            info.text = string.Format(debugTextFormat, fps, mem);
        }
    }

    /// <summary>
    /// Waits one frame between Android calls, which spreads the work over frames. It then sums the
    /// three kilobyte PSS fields, each divided by 1024 with integer division, so a dalvikPss of
    /// 204800 contributes 200.
    /// </summary>
    IEnumerator UpdateMemoryUsage()
    {
        while(true)
        {
            yield return new WaitForEndOfFrame();
            var process = Process.GetCurrentProcess();
            yield return new WaitForEndOfFrame();
            var unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            yield return new WaitForEndOfFrame();
            var unityPlayerActivity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");
            yield return new WaitForEndOfFrame();
            var androidActivityManager = unityPlayerActivity.Call<AndroidJavaObject>("getSystemService", "activity");
            yield return new WaitForEndOfFrame();
            var processes = androidActivityManager.Call<AndroidJavaObject[]>("getProcessMemoryInfo", new int[] { process.Id });
            yield return new WaitForEndOfFrame();
            var dalvikPss = processes[0].Get<int>("dalvikPss") / (1024);
            var nativePss = processes[0].Get<int>("nativePss") / (1024);
            var otherPss = processes[0].Get<int>("otherPss") / (1024);
            mem = dalvikPss + nativePss + otherPss;
            yield return new WaitForSeconds(MEMORY_UPDATE_INTERVAL);
        }
    }
    #endregion

    /// <summary>
    /// Activates the object before starting the coroutine, since a coroutine cannot start on an
    /// inactive object. Disabling stops the coroutine and clears the handle so a later enable
    /// starts it again.
    /// </summary>
    public void SetEnabled(bool enabled)
    {
        gameObject.SetActive(enabled);
        if (enabled)
        {
            if (memoryUsageCoroutine == null)
            {
                memoryUsageCoroutine = StartCoroutine(UpdateMemoryUsage());
            }
            if (console != null)
            {
                console.text = "Console enabled.";
            }
        }
        else
        {
            if (memoryUsageCoroutine != null)
            {
                StopCoroutine(memoryUsageCoroutine);
                memoryUsageCoroutine = null;
            }
        }
    }

    public void SetConsoleMessage(string message)
    {
        if (console != null)
        {
            console.text = message;
        }
    }
}
