/*
 * Binds a progress bar timer driver to the active-duration tracker of one city or clan timer
 * quest, chosen by tab and quest instance id. SetColor tints the bar and its icon together.
 */
using UnityEngine;
using UnityEngine.UI;

public class TimerQuestProgressBarController : MonoBehaviour
{
    public ProgressBarTimerDriver timerDriver;
    public ProgressBarStyleController styleController;
    public Image icon;

    public void Setup(TimerQuestDialogController.ViewState viewState, int questInstanceId)
    {
        if (viewState == TimerQuestDialogController.ViewState.CityTimerQuests) {
            var activeTimer = SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(TimerType.QUESTING_CITY_DURATION_QUEST_ACTIVE, questInstanceId);
            timerDriver.Setup(activeTimer);
        }
        else if (viewState == TimerQuestDialogController.ViewState.ClanTimerQuests) {
            var activeTimer = SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(TimerType.QUESTING_CLAN_DURATION_QUEST_ACTIVE, questInstanceId);
            timerDriver.Setup(activeTimer);
        }
        else {
            // The None view gives the driver a null tracker.
            timerDriver.Setup(null);
        }
    }

    public void SetColor(Color color)
    {
        // The bar is tinted through its style multiplier, and the icon color is set directly.
        styleController.SetColorMultiplier(color);
        icon.color = color;
    }
}
