using UnityEngine;
using JALMELIO.Extension;
using UnityEngine.UI;
using System.Collections.Generic;

/**ImageTimerDriver
    This class controls visualization of a timer tracker using the image style, this is primarily intended
    to be used for radial spawn timers and offer timers.
*/

[RequireComponent(typeof(Image))]
public class ImageTimerDriver : MonoBehaviour
{
    //--- ImageStyleMap ---//
    //this class is used to simplify visual indication of states on the timer.
    [System.Serializable]
    public class TimerImageMap
    {
        //the tracker State to apply this mapping based upon TimerState enums found in the Common.cs
        public TimerState state = TimerState.STATE_CLEANED;
        //the style/sprite to assign to the timer
        [Tooltip("When set to custom, color setting is used.")]
        public ProgressBarStyleEnum style;
        //the sprite to use when the style is set to custom
        public Sprite sprite;
        //the color to use when the style is set to custom
        public Color color = Color.clear;

        public static TimerImageMap CreateMap(TimerState state, ProgressBarStyleEnum style, Sprite icon = null)
        {
            // The colour starts clear so defaultColor or the asset colour decides when no colour
            // is chosen.
            return new TimerImageMap { state = state, style = style, sprite = icon, color = Color.clear };
        }
    }

    //the image we are driving
    protected Image imageView;
    //the default sprite to use when a TimerStyleMap does not specitify a sprite
    protected Sprite defaultSprite;
    //the default color to use when a TimerStyleMap specifies a color.clear on the color element.
    public Color? defaultColor;

    //the styles/sprites array per state
    public TimerImageMap[] timerImageMap = 
    {
        TimerImageMap.CreateMap(TimerState.STATE_UNSTARTED, ProgressBarStyleEnum.PROGRESS_BAR_STYLE_YELLOW),
        TimerImageMap.CreateMap(TimerState.STATE_HELPABLE,  ProgressBarStyleEnum.PROGRESS_BAR_STYLE_GREEN),
        TimerImageMap.CreateMap(TimerState.STATE_RUNNING,   ProgressBarStyleEnum.PROGRESS_BAR_STYLE_YELLOW),
        TimerImageMap.CreateMap(TimerState.STATE_FREE,      ProgressBarStyleEnum.PROGRESS_BAR_STYLE_PURPLE),
        TimerImageMap.CreateMap(TimerState.STATE_FINISHED,  ProgressBarStyleEnum.PROGRESS_BAR_STYLE_PURPLE),
        TimerImageMap.CreateMap(TimerState.STATE_CLEANED,   ProgressBarStyleEnum.PROGRESS_BAR_STYLE_PURPLE),
    };

    //our access to the image color
    public Color color
    {
        get
        {
            return imageView.color;
        }
        set
        {
            imageView.color = value;
        }
    }

    //our access to the image sprite
    public Sprite sprite
    {
        get
        {
            return imageView.sprite;
        }
        set
        {
            imageView.sprite = value;
        }
    }

    //our active tracker
    protected AbstractTimerTracker tracker;
    //our state mapping
    protected Dictionary<TimerState, TimerImageMap> imageStyles;

    private void Awake()
    {
        imageView = GetComponent<Image>();
        // The sprite set on the image at load time is used for any state without its own sprite.
        defaultSprite = imageView.sprite;

        //load our state mapping
        imageStyles = new Dictionary<TimerState, TimerImageMap>();
        foreach (TimerImageMap map in timerImageMap)
        {
            imageStyles[map.state] = map;
        }
    }

    private void OnEnable()
    {
        if (gameObject.activeInHierarchy && tracker != null)
        {
            // Only state is observed; this driver has no tick-based content.
            tracker.ObserveState(OnStateUpdate, true);
        }
    }

    private void OnDisable()
    {
        if (tracker != null)
        {
            tracker.RemoveStateObservation(OnStateUpdate);
        }
    }

    //bind the driver to a specific tracker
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
            // Runs for a null tracker and for the same tracker passed again, resetting to the
            // unstarted look.
            this.tracker = tracker;
            OnStateUpdate(TimerState.STATE_UNSTARTED);
        }
    }

    //update the content based upon state, we assume images on the border of the timer represent the state of the timer
    public void OnStateUpdate(TimerState state)
    {
        //setup our style
        TimerImageMap map = imageStyles.GetValueOrDefault(state);
        // A state missing from the map gives a null map here and throws.
        if (map.style != ProgressBarStyleEnum.PROGRESS_BAR_STYLE_NONE)
        {
            //update our style entry based upon our content
            UIAssetContainer.ProgressBarAsset asset = SingletonBehaviour<AssetContainerController>.Instance.uiAsset.GetProgressBarAsset(ProgressBarSizeEnum.PROGRESS_BAR_SIZE_NORMAL, map.style);
            imageView.color = asset.externalTextColor;
        }
        else
        {
            // defaultColor, when set, wins over the map colour.
            imageView.color = defaultColor.HasValue ? defaultColor.Value : map.color;
        }

        imageView.sprite = (map.sprite != null) ? map.sprite : defaultSprite;
    }
}
