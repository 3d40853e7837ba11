/*
 * Drives a styled button from a timer tracker. Each state the tracker reports sets the button
 * style, the left and right images, the label text and whether the button can be clicked, and
 * clicks go to the callback for the tracker's current state. Setup stores the callbacks and binds
 * the tracker, while OnEnable and OnDisable add and remove the state observation. Tick observation
 * is added only while NeedTicks is on, which happens only in the running state when the speedup
 * cost is dynamic; each tick then rewrites the label with that cost. A cleaned state unsubscribes
 * and drops the tracker.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using JALMELIO.Observation;
using JALMELIO.Utility;

/// <summary>
/// The attribute makes Unity add a ButtonStyleController, but Awake still logs an error if none is
/// found.
/// </summary>
[RequireComponent(typeof(ButtonStyleController))]
public class ButtonStyleTimerDriver : MonoBehaviour
{
    //access to the left image (the icon)
    public GameObject leftImageContainer;
    public Image leftImage;

    //access to the text content
    public Text textContent;
    public TMPro.TMP_Text tmpContent;

    //access to the right image
    public GameObject rightImageContainer;
    public Image rightImage;

    //our font to use
    public Font font;

    //our help sprite
    public Sprite helpSprite;

    //our speedup sprite
    public Sprite speedupSprite;

    //our button controller
    protected ButtonStyleController buttonController;

    //our timer tracker
    protected AbstractTimerTracker tracker;

    //need ticks toggle
    protected bool _needTicks;

    //--- Config ---//
    public ButtonStyleEnum unstartedStyle = ButtonStyleEnum.BUTTON_STYLE_ROUND_GREEN;
    /// <summary>
    /// These labels are NonSerialized, so Unity does not save them and they always start from these
    /// initializers or from values set in code.
    /// </summary>
    [NonSerialized]
    public string unstartedText = "UNSTARTED";
    [NonSerialized]
    public string startText = "START";

    public ButtonStyleEnum helpStyle = ButtonStyleEnum.BUTTON_STYLE_ROUND_GREEN;
    [NonSerialized]
    public string helpText = "HELP";

    public ButtonStyleEnum speedupStyle = ButtonStyleEnum.BUTTON_STYLE_ROUND_YELLOW;
    [NonSerialized]
    public string runningText = "RUNNING";
    [NonSerialized]
    public string speedupText = "SPEEDUP";

    public ButtonStyleEnum freeStyle = ButtonStyleEnum.BUTTON_STYLE_ROUND_PURPLE;
    [NonSerialized]
    public string freeText = "FREE!";

    public ButtonStyleEnum completeStyle = ButtonStyleEnum.BUTTON_STYLE_ROUND_PURPLE;
    [NonSerialized]
    public string completeText = "COLLECT!";

    //our callbacks
    protected ObserverCallback onStartClick;
    protected ObserverCallback onHelpClick;
    protected ObserverCallback onSpeedupClick;
    protected ObserverCallback onFreeClick;
    protected ObserverCallback onCompleteClick;
    protected ObserverCallback onTimerComplete;
    /// <summary>
    /// When true, the running state shows the fixed speedupText with no cost image and no tick
    /// updates.
    /// </summary>
    private bool linkSpeedupToInventory;

    //set the text content
    public void SetContentText(string text)
    {
        // The label is written to the legacy Text and to the TextMeshPro text, whichever is
        // assigned, so either reference may be left null.
        if (textContent != null)
        {
            textContent.text = text;
        }

        if (tmpContent != null)
        {
            tmpContent.text = text;
        }
    }

    //controls the visible state of all our content
    protected bool _visible;
    public bool Visible
    {
        get
        {
            return _visible;
        }
        set
        {
            // Components are toggled only when the value changes. Because _visible starts true,
            // the first Visible = false really disables them.
            if (value != _visible)
            {
                _visible = value;
                leftImage.enabled = _visible;
                if (textContent != null)
                {
                    textContent.enabled = _visible;
                }

                if (tmpContent != null)
                {
                    tmpContent.enabled = _visible;
                }
                rightImage.enabled = _visible;

                // The button's own background Image is toggled too, so a hidden button shows
                // nothing at all.
                if (buttonController.GetComponent<Image>() != null)
                {
                    buttonController.GetComponent<Image>().enabled = _visible;
                }
            }
        }
    }

    //the property used to turn on/off tick listening
    protected bool NeedTicks
    {
        get
        {
            return _needTicks;
        }
        set
        {
            // While a tracker is bound, the tick subscription changes at once. With no tracker,
            // only the flag is kept, and OnEnable subscribes later if it is still set.
            if (_needTicks != value)
            {
                _needTicks = value;
                if (tracker != null)
                {
                    if (value)
                    {
                        tracker.ObserveTicks(OnTickUpdate);
                    }
                    else
                    {
                        tracker.RemoveTickObservation(OnTickUpdate);
                    }
                }
            }
        }
    }

    private void Awake()
    {
        buttonController = GetComponent<ButtonStyleController>();
        if (buttonController == null)
        {
            Logging.LogError("ButtonTimerDriver missing ButtonStyleController to drive!");
        }

        //setup the text font
        if (textContent != null)
        {
            textContent.font = font;
        }
        _needTicks = false;
        _visible = true;

        //store the asked for content parents
        leftImageContainer = (leftImageContainer == null) ? leftImage.gameObject : leftImageContainer;
        // If no separate parent is assigned, each container falls back to its image's own
        // GameObject, so SetActive on the container still hides the image.
        rightImageContainer = (rightImageContainer == null) ? rightImage.gameObject : rightImageContainer;
    }

    private void OnEnable()
    {
        if (gameObject.activeInHierarchy && tracker != null)
        {
            // Ticks are re-observed only if NeedTicks was on. This mirrors OnDisable, which
            // removes them under the same condition.
            if (NeedTicks)
            {
                tracker.ObserveTicks(OnTickUpdate);
            }

            tracker.ObserveState(OnStateUpdate, true);
        }
    }

    private void OnDisable()
    {
        if (tracker != null)
        {
            tracker.RemoveStateObservation(OnStateUpdate);
            if (NeedTicks)
            {
                tracker.RemoveTickObservation(OnTickUpdate);
            }
        }

        // Releases assets queried with this behaviour as owner, such as the reward sprite
        // requested in the running state.
        AssetStore.Instance.ClearQueriedAssets(this);
    }

    //setup function
    public void Setup(AbstractTimerTracker tracker = null, 
                      ObserverCallback onStartClick = null,
                      ObserverCallback onHelpClick = null,
                      ObserverCallback onSpeedupClick = null,
                      ObserverCallback onFreeClick = null,
                      ObserverCallback onCompleteClick = null,
                      ObserverCallback onTimerComplete = null,
                      bool linkSpeedupToInventory = false)
    {
        //store our actions
        this.onStartClick = onStartClick;
        this.onHelpClick = onHelpClick;
        this.onSpeedupClick = onSpeedupClick;
        this.onFreeClick = onFreeClick;
        this.onCompleteClick = onCompleteClick;
        this.onTimerComplete = onTimerComplete;
        // Every Setup call replaces all callbacks, so any callback left out becomes null and its
        // click or state branch does nothing.
        this.linkSpeedupToInventory = linkSpeedupToInventory;

        //if we already have a tracker, remove ourselves
        if (this.tracker != null && this.tracker != tracker)
        {
            // Unsubscribes from the old tracker before it is replaced; this also clears the assets
            // queried with this behaviour as owner.
            OnDisable();
            this.tracker = null;
        }

        //if we don't have a tracker and are not being set to null
        if (this.tracker != tracker)
        {
            // Passing the tracker that is already bound skips this block, so the call refreshes
            // the callbacks but pushes no new state.
            this.tracker = tracker;
            //start observations
            if (tracker != null)
            {
                OnEnable();
            }
            //set to null inits us to an inactive state
            else
            {
                // A null tracker shows the unstarted look. Whether onStartClick was given decides
                // between the START layout and the HELP layout.
                OnStateUpdate(TimerState.STATE_UNSTARTED);
            }
        }
    }

    //update our content
    public void OnTickUpdate()
    {
        if (tracker != null && NeedTicks)
        {
            // The cost shown is at least 1; a tracker reporting 0 shows as 1.
            int speedupCost = Mathf.Max(tracker.GetSpeedupCost(), 1);
            SetContentText(KrakenUtility.FormatDecimal(speedupCost, true, true));
        }
        else
        {
            // This branch also runs when a tracker is bound but NeedTicks is off.
            Logging.LogError("Tick Update Called on ProgressBarTimerDriver without a timer tracker instance.");
        }
    }

    //update our content/style based upon the state
    public void OnStateUpdate(TimerState state)
    {
        //setup our content/style
        switch (state)
        {
            case TimerState.STATE_UNSTARTED:
                // With a start callback, the button is a clickable START with no icon. Without
                // one, it shows the unstarted label with the help icon and help style, and cannot
                // be clicked.
                NeedTicks = false;

                //handle whether we are simply waiting for
                //a start time or if we need to call HELP
                if (onStartClick != null)
                {
                    leftImageContainer.SetActive(false);
                    SetContentText(startText);
                    buttonController.SetStyle(unstartedStyle);
                    buttonController.interactable = true;
                }
                else
                {
                    leftImageContainer.SetActive(true);
                    leftImage.sprite = helpSprite;
                    SetContentText(unstartedText);
                    buttonController.SetStyle(helpStyle);
                    buttonController.interactable = false;
                }

                rightImageContainer.SetActive(false);
                break;

            case TimerState.STATE_CLEANED:
                // Both observations are removed and the tracker is dropped before falling through.
                // NeedTicks = false in the finished case then only resets the flag, and OnClick
                // ignores any later clicks.
                tracker.RemoveStateObservation(OnStateUpdate);
                tracker.RemoveTickObservation(OnTickUpdate);
                tracker = null;
                goto case TimerState.STATE_FINISHED;

            case TimerState.STATE_FINISHED:
                NeedTicks = false;
                // Without onCompleteClick, the finished state keeps the previous state's visuals.
                // onTimerComplete runs on finished and again on cleaned, since cleaned falls
                // through to here.
                if (onCompleteClick != null)
                {
                    leftImageContainer.SetActive(false);
                    rightImageContainer.SetActive(false);
                    SetContentText(completeText);
                    buttonController.SetStyle(completeStyle);
                    buttonController.interactable = true;
                }
                if (onTimerComplete != null)
                {
                    onTimerComplete();
                }
                break;

            case TimerState.STATE_HELPABLE:
                NeedTicks = false;
                leftImageContainer.SetActive(true);
                leftImage.sprite = helpSprite;
                rightImageContainer.SetActive(false);
                SetContentText(helpText);
                buttonController.SetStyle(helpStyle);
                buttonController.interactable = true;
                break;

            case TimerState.STATE_RUNNING:
                leftImageContainer.SetActive(true);
                leftImage.sprite = speedupSprite;
                if (linkSpeedupToInventory)
                {
                    NeedTicks = false;
                    SetContentText(speedupText);
                    rightImageContainer.SetActive(false);
                }
                else
                {
                    // Ticks are wanted only when the tracker can be sped up and its cost changes
                    // over time. A fixed cost is written once below, and a tracker that cannot be
                    // sped up shows runningText with both images hidden.
                    NeedTicks = tracker.CanBeSpedUp() && tracker.IsDynamicSpeedupCost();
                    rightImageContainer.SetActive(true);
                    // The jewel sprite is requested before the checks below, so it is fetched even
                    // when the right container is hidden right after.
                    rightImage.sprite = AssetStore.Instance.GetRewardBtnAsset(this, Reward.Type.JEWEL, 1, SizeVarientSprite.Size.NONE);

                    if (!tracker.CanBeSpedUp())
                    {
                        SetContentText(runningText);
                        leftImageContainer.SetActive(false);
                        rightImageContainer.SetActive(false);
                    }
                    else if (!tracker.IsDynamicSpeedupCost())
                    {
                        SetContentText(string.Format("{0}", tracker.GetSpeedupCost()));

                    }
                }

                buttonController.SetStyle(speedupStyle);
                // Whether the button can be clicked follows CanBeSpedUp in both modes, including
                // when the speedup is linked to inventory.
                buttonController.interactable = tracker.CanBeSpedUp();
                break;

            case TimerState.STATE_FREE:
                NeedTicks = false;
                leftImageContainer.SetActive(false);
                rightImageContainer.SetActive(false);
                SetContentText(freeText);
                buttonController.SetStyle(freeStyle);
                buttonController.interactable = true;
                break;
        }
    }

    //handle the click events based upon the tracker state
    public void OnClick()
    {
        if (tracker != null)
        {
            // Clicks are routed by the tracker's state at click time, not by the last state drawn.
            // A missing callback or an unhandled state such as cleaned makes the click do nothing.
            switch (tracker.State)
            {
                case TimerState.STATE_UNSTARTED:
                    if(onStartClick != null)
                    {
                        onStartClick();
                    }
                    break;
                case TimerState.STATE_HELPABLE:
                    if(onHelpClick != null)
                    {
                        onHelpClick();
                    }
                    break;
                case TimerState.STATE_RUNNING:
                    if(onSpeedupClick != null)
                    {
                        onSpeedupClick();
                    }
                    break;
                case TimerState.STATE_FREE:
                    if(onFreeClick != null)
                    {
                        onFreeClick();
                    }
                    break;
                case TimerState.STATE_FINISHED:
                    if(onCompleteClick != null)
                    {
                        onCompleteClick();
                    }
                    break;
            }
        }
    }
}
