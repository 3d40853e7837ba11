using System;
using TMPro;
using UnityEngine;

/// <summary>
/// Progress bar filled by the time elapsed between two server timestamps, with the time left as
/// text. When the time is up the bar shows full and the finish callback, if any, runs once.
/// </summary>
public class ProgressBarTimeDriver : MonoBehaviour
{
    public ProgressBarStyleController progressBar;
    public TMP_Text timeText;

    private int startDate;
    private int completionDate;
    private Action onFinished;
    private bool running;

    public void Setup(int startDate, int completionDate, Action onFinished = null)
    {
        this.startDate = startDate;
        this.completionDate = completionDate;
        this.onFinished = onFinished;
        running = true;
        UpdateProgress();
    }

    /// <summary>
    /// An empty bar with no time, for when nothing runs.
    /// </summary>
    public void SetupEmpty()
    {
        running = false;
        onFinished = null;
        if (progressBar != null)
        {
            progressBar.SetProgressNormalized(0f);
        }
        if (timeText != null)
        {
            timeText.text = string.Empty;
        }
    }

    private void Update()
    {
        if (running)
        {
            UpdateProgress();
        }
    }

    private void UpdateProgress()
    {
        TimeSpan remaining = Singleton<TimeSyncStore>.Instance.TimeRemained(completionDate);
        float duration = Mathf.Max(1f, completionDate - startDate);
        float remainingSeconds = Mathf.Max(0f, (float)remaining.TotalSeconds);
        if (progressBar != null)
        {
            progressBar.SetProgressNormalized(Mathf.Clamp01(1f - remainingSeconds / duration));
        }
        if (timeText != null)
        {
            timeText.text = KrakenUtility.FormatTimeSpan(TimeSpan.FromSeconds(Mathf.Ceil(remainingSeconds)));
        }
        if (remainingSeconds <= 0f)
        {
            running = false;
            Action finished = onFinished;
            onFinished = null;
            if (finished != null)
            {
                finished();
            }
        }
    }
}
