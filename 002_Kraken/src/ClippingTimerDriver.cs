using UnityEngine;
using UnityEngine.UI;

//this driver simply sets a slice value on a mask image to create a kind of 'pie' timer
public class ClippingTimerDriver : MonoBehaviour
{
    protected Image imageView;
    protected AbstractTimerTracker tracker;

    public bool countdown;
    public AnimationCurve timerToClippingCurve;

    private void Awake()
    {
        // Fill only has an effect when the image type uses filling.
        imageView = GetComponent<Image>();
    }

    private void OnEnable()
    {
        if (gameObject.activeInHierarchy && tracker != null)
        {
            tracker.ObserveTicks(OnTick);
            tracker.ObserveState(OnStateUpdate, true);
        }
    }

    private void OnDisable()
    {
        if (tracker != null)
        {
            tracker.RemoveTickObservation(OnTick);
            tracker.RemoveStateObservation(OnStateUpdate);
        }
    }

    //binds this behavior to a single timer tracker, if a null tracker is passed
    //this behavior will go into an unsubscribed state
    public void Setup(AbstractTimerTracker tracker)
    {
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
        else
        {
            // Also reached for the same tracker passed again, which resets the display to
            // unstarted without unsubscribing.
            this.tracker = tracker;
            OnStateUpdate(TimerState.STATE_UNSTARTED);
        }
    }

    public void OnStateUpdate(TimerState state)
    {
        if (state == TimerState.STATE_CLEANED)
        {
            // Setup(null) unsubscribes and resets, so no further ticks reach OnTick after
            // cleaning.
            Setup(null);
        }
    }

    public void OnTick()
    {
        float fillAmount = 0f;
        // Countdown fills with the remaining share; otherwise with the elapsed share, for example
        // 30 left of 120 gives 0.75.
        if (!countdown)
        {
            fillAmount = 1f - ((float)tracker.GetTimeRemaining() / (float)tracker.GetDuration());
        }
        else
        {
            fillAmount = (float)tracker.GetTimeRemaining() / (float)tracker.GetDuration();
        }


        // The curve reshapes the 0..1 ratio before it is applied to the fill.
        if (timerToClippingCurve != null)
        {
            imageView.fillAmount = timerToClippingCurve.Evaluate(fillAmount);
        }
        else
        {
            imageView.fillAmount = fillAmount;
        }
    }
}
