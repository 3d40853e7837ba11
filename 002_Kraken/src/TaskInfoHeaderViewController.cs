/*
 * Header row for the task list. It shows centered text alone or, when given a timer tracker,
 * right-aligned text with an icon and a countdown of the tracker's remaining time. It follows the
 * tracker's ticks, dropping the subscription while the row is disabled.
 */
using System;
using TMPro;
using JALMELIO.Observation;
using JALMELIO.Utility;
using UnityEngine;
using UnityEngine.UI;

public class TaskInfoHeaderViewController : MonoBehaviour {
    public Text headerText;
    public Image headerIcon;
    public Text timerText;

    private AbstractTimerTracker tracker;

    /// <summary>
    /// The old tick observer is removed first, so switching trackers leaves no callback on the
    /// previous one. A null tracker clears it and shows text only.
    /// </summary>
    public void Setup(string header, AbstractTimerTracker timerTracker)
    {
        if (tracker != null)
        {
            tracker.RemoveTickObservation(OnTickUpdate);
        }
        tracker = timerTracker;
        if (timerTracker != null)
        {
            tracker.ObserveTicks(OnTickUpdate);
        }

        if (timerTracker == null)
        {
            headerText.text = header;
            headerText.alignment = TextAnchor.MiddleCenter;
            headerIcon.gameObject.SetActive(false);
            timerText.gameObject.SetActive(false);
        }
        else
        {
            headerText.text = header;
            headerText.alignment = TextAnchor.MiddleRight;
            headerIcon.gameObject.SetActive(true);
            timerText.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Subscribes again when re-enabled; OnDisable drops the subscription so hidden headers are not
    /// updated.
    /// </summary>
    void OnEnable()
    {
        if (tracker != null)
        {
            tracker.ObserveTicks(OnTickUpdate);
        }
    }

    void OnDisable()
    {
        if (tracker != null)
        {
            tracker.RemoveTickObservation(OnTickUpdate);
        }
    }

    public void OnTickUpdate()
    {
        if (tracker != null)
        {
            // Negative remaining time is clamped, so an expired timer shows zero; -5 becomes 0.
            int remainingSeconds = Math.Max(0, tracker.GetTimeRemaining());
            var timespan = TimeSpan.FromSeconds(remainingSeconds);

            var output = KrakenUtility.FormatAbbreviatedTimeSpan( timespan );

            timerText.text = output;
        }
        else
        {
            Logging.LogError("Tick Update Called on TaskInfoHeaderViewController without a timer tracker instance.");
        }
    }
}
