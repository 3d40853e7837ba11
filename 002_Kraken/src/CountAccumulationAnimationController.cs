/*
 * StartAccumulating shows the start value and arms Update, which each frame interpolates from
 * start to end by elapsed time and rounds. Finish writes the end value and runs the callback once,
 * and ForceDisplayValue disarms the count.
 */
using System;
using UnityEngine;

/// <summary>
/// Counts a number up (or down) on a text over a duration, written with a format string ("{0}"),
/// then runs its callback.
/// </summary>
public class CountAccumulationAnimationController : MonoBehaviour
{
    public TMPro.TMP_Text countText;

    private int startValue;
    private int endValue;
    private float duration;
    private float elapsed;
    private string format = "{0}";
    private bool accumulating;
    private Action onComplete;

    /// <summary>
    /// Shows a value at once, stopping any count without its callback.
    /// </summary>
    public void ForceDisplayValue(int value, string format)
    {
        accumulating = false;
        onComplete = null;
        this.format = string.IsNullOrEmpty(format) ? "{0}" : format;
        Display(value);
    }

    public void StartAccumulating(int startValue, int endValue, float duration, string format, Action onComplete = null)
    {
        this.startValue = startValue;
        this.endValue = endValue;
        this.duration = Mathf.Max(0f, duration);
        this.format = string.IsNullOrEmpty(format) ? "{0}" : format;
        this.onComplete = onComplete;
        elapsed = 0f;
        accumulating = true;
        Display(startValue);
        // A zero or negative duration ends within this call, callback included.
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
        // Example: counting 0 to 100 over 2 seconds, at 0.5 seconds the ratio is 0.25 and 25 is
        // shown.
        Display(Mathf.RoundToInt(Mathf.Lerp(startValue, endValue, elapsed / duration)));
    }

    private void Finish()
    {
        accumulating = false;
        Display(endValue);
        // The callback is taken and cleared before it runs, so a callback that starts a new count
        // keeps that count's own callback.
        Action complete = onComplete;
        onComplete = null;
        if (complete != null)
        {
            complete();
        }
    }

    private void Display(int value)
    {
        if (countText != null)
        {
            // The number is formatted first and passed as argument 0 of the format.
            countText.text = string.Format(format, KrakenUtility.FormatDecimal(value, false, false));
        }
    }
}
