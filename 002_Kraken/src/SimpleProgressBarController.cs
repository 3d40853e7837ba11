/*
 * Shows a countdown bar between two timestamps, filling the currentProgress image by its right
 * anchor and printing the time left, measured against the synchronized server clock. Setup starts
 * the countdown; SetupEmpty and SetupFull stop it at a fixed fill.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SimpleProgressBarController : MonoBehaviour
{
  public Image currentProgress;
  public Text timeLeftText;

  private DateTime completionDateTime;
  private int totalDuration;

  private bool running;
  private bool complete;

  public void Setup(int startDate, int completionDate)
  {
    running = true;
    complete = false;
    completionDateTime = KrakenUtility.TimestampToDateTime(completionDate);
    // At least 1 so the ratio in Update never divides by zero; it is compared with delta, which is
    // counted in seconds.
    totalDuration = Mathf.Max(completionDate - startDate, 1);
  }

  public void SetupEmpty()
  {
    running = false;
    SetProgress(0);
    timeLeftText.text = string.Empty;
  }

  public void SetupFull()
  {
    running = false;
    SetProgress(1.0f);
    timeLeftText.text = string.Empty;
  }

  void Update()
  {
    if (!running)
    {
      return;
    }

    DateTime now = Singleton<TimeSyncStore>.Instance.CurrentServerTime;

    int delta = (int)(completionDateTime - now).TotalSeconds;

    if (delta > 0)
    {
      var remaining = new TimeSpan(0, 0, delta);
      var text = remaining.ToString();
      // Bar and text change only when the whole-second string changes. Example: totalDuration 100
      // and delta 25 give a fill of 0.75.
      if (text != this.timeLeftText.text)
      {
        var position = Mathf.Clamp(1.0f - (float)delta / (float)totalDuration, 0, 1);
        SetProgress(position);

        timeLeftText.text = text;
      }
    }
    else if (!complete)
    {
      // the timer just finished
      complete = true;
      // Runs once when the countdown ends, leaving the bar full and the text at zero.
      SetProgress(1.0f);
      timeLeftText.text = new TimeSpan().ToString();
    }
  }

  public void SetProgress(float progress)
  {
    currentProgress.rectTransform.anchorMax = new Vector2(progress, currentProgress.rectTransform.anchorMax.y);
  }
}
