using UnityEngine;
using Newtonsoft.Json.Linq;
using JALMELIO.Extension;
using JALMELIO.Utility;

[RequireComponent(typeof(ProgressBarStyleController))]
public class ProgressBarTimerDriver : MonoBehaviour
{
    //the progress bar controller wired to only place on this GO
    private ProgressBarStyleController progressBar;

    //the active tracker we are driving
    private AbstractTimerTracker tracker;

    //toggle specific style for each non-running state, the style will defer to the default.
    public bool customStyles;
    //the style to use when our tracker is running
    public ProgressBarStyleEnum defaultStyle;
    //the style to use when our tracker is in the helpable state
    public ProgressBarStyleEnum helpStyle = ProgressBarStyleEnum.PROGRESS_BAR_STYLE_GREEN;
    public ProgressBarStyleEnum freeStyle = ProgressBarStyleEnum.PROGRESS_BAR_STYLE_PURPLE;
    public ProgressBarStyleEnum finishedStyle = ProgressBarStyleEnum.PROGRESS_BAR_STYLE_PURPLE;

    //the forced value (if we are overriding tracker state for progress bar values)
    private int? forcedValue;

    public string finishedOverride = "FINISHED";
    public string trackerNullOverride = string.Empty;

    //initialize our styles
    private void Awake()
    {
        progressBar = GetComponent<ProgressBarStyleController>();
        // A NONE style falls back to the controller's current style, so each state always has a
        // real style.
        defaultStyle = (defaultStyle == ProgressBarStyleEnum.PROGRESS_BAR_STYLE_NONE) ? progressBar.style : defaultStyle;
        helpStyle = (helpStyle == ProgressBarStyleEnum.PROGRESS_BAR_STYLE_NONE) ? progressBar.style : helpStyle;
        freeStyle = (freeStyle == ProgressBarStyleEnum.PROGRESS_BAR_STYLE_NONE) ? progressBar.style : freeStyle;
        finishedStyle = (finishedStyle == ProgressBarStyleEnum.PROGRESS_BAR_STYLE_NONE) ? progressBar.style : finishedStyle;
    }

    private void OnEnable()
    {
        if (gameObject.activeInHierarchy && tracker != null)
        {
            tracker.ObserveState(OnStateUpdate, true);
            // The tracker was already checked above, so this test always passes.
            if (tracker != null)
            {
                tracker.ObserveTicks(OnTickUpdate);
            }
        }
    }

    private void OnDisable()
    {
        // Runs even without a tracker so no finished text is left on the bar.
        progressBar.ClearTextOverride();
        if (tracker != null)
        {
            tracker.RemoveStateObservation(OnStateUpdate);
            tracker.RemoveTickObservation(OnTickUpdate);
        }
    }

    //bind this behavoir to a specific tracker
    public void Setup(AbstractTimerTracker tracker, int? forcedValue = null)
    {
        // Set first, so the state pushed by OnEnable below already uses the new forced value.
        this.forcedValue = forcedValue;

        if (this.tracker != null && this.tracker != tracker)
        {
            OnDisable();
            this.tracker = null;
        }

        if (this.tracker == null && tracker != null)
        {
            this.tracker = tracker;
            OnEnable();
        }
        else if (tracker == null)
        {
            this.tracker = tracker;
            // A length of 1 with zero progress shows an empty bar without dividing by a zero
            // duration.
            progressBar.Setup(1);
            progressBar.SetProgress(0);
            OnStateUpdate(TimerState.STATE_UNSTARTED);
        }
    }

    //update the progress bar based upon tracker remaining time
    public void UpdateProgressBar()
    {
        if (forcedValue.HasValue)
        {
            // With a forced length the bar shows the elapsed share, for example 30 left of 120
            // gives 0.75.
            progressBar.SetProgressNormalized(1f - (tracker.GetTimeRemaining() / (float)tracker.GetDuration()));
        }
        else
        {
            if (float.IsNaN(tracker.GetTimeRemaining()))
            {
                KrakenApplication.Instance.feedbackManager.SendDebugInfo("devuser - ProgressBarTimerDriver - UpdateProgressBar - tracker.GetTimeRemaining() is NaN - " + tracker.GetTimeRemaining(), null, null, true);
            }
            progressBar.SetRemainder(tracker.GetTimeRemaining());
        }
    }

    public void OnTickUpdate()
    {
        if (tracker != null)
        {
            UpdateProgressBar();
        }
        else
        {
            Logging.LogError("Tick Update Called on ProgressBarTimerDriver without a timer tracker instance.");
        }
    }

    //update the progress bar style based upon state
    public void OnStateUpdate(TimerState state)
    {
        if (tracker != null)
        {
            //need to check here isn't perfect since this is a state change and not a setup, but may serve to help debug.
            if (!forcedValue.HasValue)
            {
                //track progress bar duration nan error
                if (float.IsNaN(tracker.GetDuration()))
                {
                    KrakenApplication.Instance.feedbackManager.SendDebugInfo("devuser - ProgressBarTimerDriver - OnStateUpdate - tracker.GetDuration() is NaN - " + tracker.GetDuration(), null, null, true);
                }

                // Duration is clamped to at least 1 second so a zero duration cannot give an empty
                // range.
                progressBar.Setup(Mathf.Max((float)tracker.GetDuration(), 1f));
            }
            else
            {
                progressBar.Setup(forcedValue.Value);
            }

            progressBar.SetDisplayStyle(ProgressBarDisplayType.PROGRESS_BAR_DISPLAY_TIME_ABBREVIATED);
        }

        switch (state)
        {
            case TimerState.STATE_UNSTARTED:
                progressBar.SetStyle(defaultStyle, progressBar.background);
                progressBar.SetProgressNormalized(0);
                progressBar.ClearTextOverride();
                break;

            case TimerState.STATE_CLEANED:
                // OnDisable unsubscribes and clears text, and the tracker is then dropped, so the
                // finished case below runs without one.
                OnDisable();
                tracker = null;
                goto case TimerState.STATE_FINISHED;

            case TimerState.STATE_FINISHED:
                // With no tracker, or when the tracker has a finished state, the finished style is
                // used; a tracker that can be free uses the free style; otherwise the style stays
                // as it is.
                if (tracker == null || tracker.HasFinishedState())
                {
                    progressBar.SetStyle(finishedStyle, progressBar.background);
                }
                else if (tracker.CanBeFree())
                {
                    progressBar.SetStyle(freeStyle, progressBar.background);
                }

                progressBar.SetProgressNormalized(1);
                progressBar.SetTextOverride(finishedOverride);
                break;

            case TimerState.STATE_HELPABLE:
                progressBar.SetStyle(helpStyle, progressBar.background);
                progressBar.ClearTextOverride();
                break;

            case TimerState.STATE_RUNNING:
                progressBar.SetStyle(defaultStyle, progressBar.background);
                progressBar.ClearTextOverride();
                break;

            case TimerState.STATE_FREE:
                progressBar.SetStyle(freeStyle, progressBar.background);
                progressBar.ClearTextOverride();
                break;
        }

        if (tracker != null)
        {
            UpdateProgressBar();
        }
        else
        {
            // Without a tracker this text replaces any finished override set above.
            progressBar.SetTextOverride(trackerNullOverride);
        }
    }
}
