/*
 * Runs a timed roll of a styled progress bar. StartAccumulating shows the start value at once,
 * Update moves it linearly toward the end value each frame, and Finish snaps to the end value and
 * runs the callbacks once. ForceDisplayValue cancels a roll and its callbacks. When no bar is
 * assigned, the bar on this object is used.
 */
using UnityEngine;

/// <summary>
/// Rolls a progress bar from one value to another over a duration. When the roll ends, onFull
/// runs first if the bar ended full, then onComplete.
/// </summary>
public class ProgressBarAnimationController : MonoBehaviour
{
    public delegate void Callback();

    public ProgressBarStyleController progressBar;

    private float startValue;
    private float endValue;
    private float duration;
    private float elapsed;
    private bool accumulating;
    private Callback onComplete;
    private Callback onFull;

    private ProgressBarStyleController Bar
    {
        get
        {
            if (progressBar == null)
            {
                progressBar = GetComponent<ProgressBarStyleController>();
            }
            return progressBar;
        }
    }

    /// <summary>
    /// Shows a value at once, stopping any roll without its callbacks.
    /// </summary>
    public void ForceDisplayValue(float value)
    {
        accumulating = false;
        onComplete = null;
        onFull = null;
        if (Bar != null)
        {
            Bar.SetProgress(value);
        }
    }

    public void StartAccumulating(float startValue, float endValue, float duration, Callback onComplete = null, Callback onFull = null)
    {
        this.startValue = startValue;
        this.endValue = endValue;
        this.duration = Mathf.Max(0f, duration);
        this.onComplete = onComplete;
        this.onFull = onFull;
        elapsed = 0f;
        accumulating = true;
        if (Bar != null)
        {
            Bar.SetProgress(startValue);
        }
        // A zero or negative duration finishes within this call, so both callbacks can run before
        // StartAccumulating returns.
        if (this.duration <= 0f)
        {
            Finish();
        }
    }

    private void Update()
    {
        if (!accumulating)
        {
            return;
        }
        elapsed += Time.deltaTime;
        if (elapsed >= duration)
        {
            Finish();
            return;
        }
        if (Bar != null)
        {
            // Example: start 0, end 100 and duration 2 give 25 after 0.5 s have elapsed. The
            // duration is above zero here, since a zero one already finished at start.
            Bar.SetProgress(Mathf.Lerp(startValue, endValue, elapsed / duration));
        }
    }

    private void Finish()
    {
        accumulating = false;
        if (Bar != null)
        {
            Bar.SetProgress(endValue);
        }
        // The callbacks are taken and cleared before they run, so a callback that starts a new
        // roll keeps that roll's own callbacks.
        Callback full = onFull;
        Callback complete = onComplete;
        onFull = null;
        onComplete = null;
        if (full != null && Bar != null && endValue >= Bar.MaxValue)
        {
            full();
        }
        if (complete != null)
        {
            complete();
        }
    }
}
