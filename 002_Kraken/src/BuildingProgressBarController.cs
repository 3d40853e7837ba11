/*
 * Binds a land's progress bar to one timer tracker and tints the bar and its icon. Setup picks the
 * tracker from whichever activity on the land is set, and SetColor can be called on its own at any
 * time.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuildingProgressBarController : MonoBehaviour
{
    public ProgressBarTimerDriver timerDriver;

    public ProgressBarStyleController styleController;
    public Image icon;

    /// <summary>
    /// The order of the checks sets the priority, so a land with both a construction and an
    /// exploration shows only the construction timer.
    /// </summary>
    public void Setup(int landId)
    {
        // Check to see if a timer exists for the relevant land then setup the timer, turns off the
        // progress bar if no timer found
        if (LandStore.Instance.lands[landId].construction != null)
        {
            var tracker = SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(TimerType.CONSTRUCTION, landId);
            timerDriver.Setup(tracker);
        }
        else if (LandStore.Instance.lands[landId].exploration != null)
        {
            var tracker = SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(TimerType.EXPLORATION, landId);
            timerDriver.Setup(tracker);
        }
        else if (LandStore.Instance.lands[landId].landCombat != null)
        {
            var tracker = SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(TimerType.CITY_COMBAT, landId);
            timerDriver.Setup(tracker);
        }
        else
        {
            timerDriver.Setup(null);
        }
    }

    /// <summary>
    /// The same color goes to the style controller as a multiplier and straight onto the icon, so
    /// the two stay matched.
    /// </summary>
    public void SetColor(Color color)
    {
        styleController.SetColorMultiplier(color);
        icon.color = color;
    }
}
