using UnityEngine;
using JALMELIO.Extension;
using System;
using JALMELIO.Utility;
using System.Collections.Generic;

/**
**BaseTextTimerDriver
	This is a base class for all timer display drivers, this class manages most of the functionality of displaying information on a tracker,
	including:
	-Connecting to a tracker
	-Connecting to tick updates
	-Connecting to tracker state updates
	-Setting up the text content style
	-Setting text styles per tracker state
*/
public abstract class BaseTextTimerDriver : MonoBehaviour
{
    //--- TimerStyleMap ---//
    //this class is used to simplify visual indication of states on the timer.
    [Serializable]
    public class TimerStyleMap
    {
        //the tracker State to apply this mapping based upon TimerState enums found in the Common.cs
        public TimerState state = TimerState.STATE_CLEANED;
        //the style/font to assign to the timer
        [Tooltip("When set to custom, font and color settings are used.")]
        public ProgressBarStyleEnum style;
        /// <summary>
        /// Replaces the tick text while this state is active; null or empty means the normal time
        /// text is shown.
        /// </summary>
        public string overrideText;
        //the color to use when the style is set to custom
        public Color color = Color.clear;
        //the font to use when the style is set to custom
        public Font font;

        /// <summary>
        /// Font is left null and colour clear so that, for a custom style, the renderer falls back
        /// to the asset font or to defaultColor.
        /// </summary>
        public static TimerStyleMap CreateMap(TimerState state, ProgressBarStyleEnum style, string overrideText = null)
        {
            var map = new TimerStyleMap();
            map.state = state;
            map.style = style;
            map.overrideText = overrideText;
            map.font = null;
            map.color = Color.clear;
            return map;
        }
    }

    //styles per state mapping
    public TimerStyleMap[] timerStyleMap = 
    {
        TimerStyleMap.CreateMap(TimerState.STATE_UNSTARTED, ProgressBarStyleEnum.PROGRESS_BAR_STYLE_YELLOW),
        TimerStyleMap.CreateMap(TimerState.STATE_HELPABLE,  ProgressBarStyleEnum.PROGRESS_BAR_STYLE_GREEN),
        TimerStyleMap.CreateMap(TimerState.STATE_RUNNING,   ProgressBarStyleEnum.PROGRESS_BAR_STYLE_YELLOW),
        TimerStyleMap.CreateMap(TimerState.STATE_FREE,      ProgressBarStyleEnum.PROGRESS_BAR_STYLE_PURPLE),
        TimerStyleMap.CreateMap(TimerState.STATE_FINISHED,  ProgressBarStyleEnum.PROGRESS_BAR_STYLE_PURPLE, 
            "FINISHED"),
        TimerStyleMap.CreateMap(TimerState.STATE_CLEANED,   ProgressBarStyleEnum.PROGRESS_BAR_STYLE_PURPLE, 
            "FINISHED"),
    };

    //the style hash table
    protected Dictionary<TimerState, TimerStyleMap> textStyles;

    //the timer tracker service we are driving NOTE: do not change this directly, use the Setup function.
    protected AbstractTimerTracker tracker;

    //override text, to force a display while not setting the tracker to a state state (for special display cases)
    protected string overrideText;

    //the default color to use when a TimerStyleMap specifies a color.clear on the color element.
    public Color? defaultColor;

    //the timer display style to use
    public TextTimerDriverDisplayType timerTextStyle = TextTimerDriverDisplayType.DISPLAY_TIME_PADDED;

    //the text format to use
    public string textFormat;

    //--- Content Access ---//
    //access to the text content to update
    public abstract string text { get; set; }

    //access to the text color
    public abstract Color color { get; set; }

    //access to the text font
    public abstract Font font { get; set; }

    private void Awake()
    {
        // Kept as a virtual hook so subclasses can extend setup while Awake itself stays private.
        OnAwake();
    }

    protected virtual void OnAwake()
    {
        // Later entries for the same state overwrite earlier ones, so duplicates in the inspector
        // array resolve to the last one.
        textStyles = new Dictionary<TimerState, TimerStyleMap>();
        foreach (TimerStyleMap map in timerStyleMap)
        {
            textStyles[map.state] = map;
        }
        // Clears any override so the first tick shows time until a state with override text
        // arrives.
        overrideText = null;
    }

    private void OnEnable()
    {
        // Setup calls this by hand, so the hierarchy check keeps an inactive object from
        // subscribing; the true argument pushes the current state straight away.
        if (gameObject.activeInHierarchy && tracker != null)
        {
            tracker.ObserveTicks(OnTickUpdate);
            tracker.ObserveState(OnStateUpdate, true);
        }
    }

    //make sure to remove our observations on disable
    private void OnDisable()
    {
        if (tracker != null)
        {
            // Both observations are removed so a later tracker does not leave duplicate callbacks
            // on the old one.
            tracker.RemoveStateObservation(OnStateUpdate);
            tracker.RemoveTickObservation(OnTickUpdate);
        }
    }

    //the setup function binds the behavior to a specific tracker
    public void Setup(AbstractTimerTracker tracker, string textFormat = null)
    {
        // A passed format always wins; otherwise an empty format falls back to "{0}" so
        // string.Format below never gets an empty pattern.
        if (textFormat != null)
        {
            this.textFormat = textFormat;
        }
        else if (string.IsNullOrEmpty(this.textFormat))
        {
            this.textFormat = "{0}";
        }

        //if we currently have a tracker, remove ourselves from it.
        if (this.tracker != null && this.tracker != tracker)
        {
            // Unsubscribes from the old tracker before replacing it; rebinding the same tracker
            // skips this and keeps the single subscription.
            OnDisable();
            this.tracker = null;
        }

        //if we do not have a tracker and are not being set to null, bind the observations
        if (this.tracker == null && tracker != null)
        {
            this.tracker = tracker;
            OnEnable();
        }
        //if we are being set to null, reset the display. This will cause a state of 'unsubscribed' in the UI.
        else if (tracker == null)
        {
            this.tracker = tracker;

            //this should really be set in the specific driver subclasses, but
            //it can't hurt to put it here as a redundancy.
            this.text = string.Empty;
            // With no tracker, OnStateUpdate only restyles and skips the tick, so the empty text
            // set above stays.
            OnStateUpdate(TimerState.STATE_UNSTARTED);
        }
    }

    public void OnTickUpdate()
    {
        if (tracker != null)
        {
			if(tracker.GetTimerType() == TimerType.SHIELD_EXPIRY)
			{
				Debug.LogWarning("OnTickUpdate");
			}
            //override display
            if (overrideText == null)
            {
                // Unstarted timers show the format with an empty value, for example "{0}" gives an
                // empty label.
                string displayText = string.Empty;

                //calc the display string
                if (tracker.State != TimerState.STATE_UNSTARTED)
                {
                    // Any display type not listed leaves the time text empty.
                    switch (timerTextStyle)
                    {
                        case TextTimerDriverDisplayType.DISPLAY_TIME:
                            {
                                displayText = KrakenUtility.FormatTimeSpan(TimeSpan.FromSeconds(tracker.GetTimeRemaining()), false, true);
                            }
                            break;
                        case TextTimerDriverDisplayType.DISPLAY_TIME_PADDED:
                            {
                                displayText = KrakenUtility.FormatTimeSpan(TimeSpan.FromSeconds(tracker.GetTimeRemaining()), true, true);
                            }
                            break;
                        case TextTimerDriverDisplayType.DISPLAY_TIME_ABBREVIATED:
                            {
                                displayText = KrakenUtility.FormatAbbreviatedTimeSpan(TimeSpan.FromSeconds(tracker.GetTimeRemaining()), true, 0);
                            }
                            break;
                    }
                }

                //display
                text = string.Format(textFormat, displayText);
            }
            else
            {
                text = overrideText;
            }
        }
        else
        {
            Logging.LogError("Tick Update Called on TextTimerDriver without a timer tracker instance.");
        }
    }

    public void OnStateUpdate(TimerState state)
    {
        //setup our style
        TimerStyleMap style = textStyles.GetValueOrDefault(state);
        // A state missing from the map keeps the current font and colour and only clears the
        // override.
        if (style != null)
        {
            if (style.style != ProgressBarStyleEnum.PROGRESS_BAR_STYLE_NONE)
            {
                //update our style entry based upon our content
                UIAssetContainer.ProgressBarAsset asset = SingletonBehaviour<AssetContainerController>.Instance.uiAsset.GetProgressBarAsset(ProgressBarSizeEnum.PROGRESS_BAR_SIZE_NORMAL, style.style);

                // An explicit font in the map beats the asset font, but colour always comes from
                // the asset here.
                font = (style.font == null) ? asset.externalFont : style.font;
                color = asset.externalTextColor;
            }
            else
            {
                font = style.font;
                // defaultColor, when set, wins over the map colour even when that colour is not
                // clear.
                color = defaultColor.HasValue ? defaultColor.Value : style.color;
            }

            //not an allocation happy way, but, this should only happen when we change states (no reason for this to get called every tick)
            this.overrideText = (style.overrideText != null && style.overrideText.Length > 0) ? style.overrideText : null;
            // An empty but non-null override still refreshes here, while a null one waits for the
            // next tick.
            if(style.overrideText != null && tracker != null)
            {
                OnTickUpdate();
            }
        }
        else
        {
            this.overrideText = null;

            if (tracker != null)
            {
                // Refreshes straight away so the cleared override does not linger until the next
                // tick.
                OnTickUpdate();
            }
        }
    }
}
