/*
 * Shows the countdown until the city or clan timer quests refresh, as abbreviated time text.
 * StartTimerTracking picks the refresh tracker for the tab and subscribes to its state and ticks.
 * Disabling or destroying the object unsubscribes, and re-enabling subscribes again for the same
 * tab.
 */
using JALMELIO.Observation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TimerQuestRefreshTimerController : MonoBehaviour
{
    [HeaderAttribute("Timer text")]
    public TextMeshProUGUI counter;

    private AbstractTimerTracker refreshTracker;
    private TimerQuestDialogController.ViewState view;

    private void OnEnable()
    {
        // Only re-subscribes after StartTimerTracking has set a tracker, and reuses the stored
        // tab.
        if (refreshTracker != null) {
            StartTimerTracking(view);
        }
    }

    private void OnDisable()
    {
        StopTimerTracking();
    }

    private void OnDestroy()
    {
        StopTimerTracking();
    }

    public void StartTimerTracking(TimerQuestDialogController.ViewState view)
    {
        // Earlier subscriptions are dropped first, so two trackers never write to the same
        // counter.
        StopTimerTracking();
        this.view = view;
        // Refresh trackers are looked up with instance id 0 for both tabs.
        int instanceId = 0;
        TimerTrackingController trackingController = SingletonBehaviour<TimerTrackingController>.Instance;

        if (view == TimerQuestDialogController.ViewState.CityTimerQuests) {
            refreshTracker = trackingController.GetTracker(TimerType.QUESTING_CITY_DURATION_QUEST_REFRESH, instanceId);
        }
        else if (view == TimerQuestDialogController.ViewState.ClanTimerQuests) {
            refreshTracker = trackingController.GetTracker(TimerType.QUESTING_CLAN_DURATION_QUEST_REFRESH, instanceId);
        }
        else {
            // The None view clears the tracker and subscribes to nothing, so the counter keeps its
            // previous text.
            refreshTracker = null;
            return;
        }

        // A state change updates the text at once only when the timer is running; ticks update it
        // after that.
        refreshTracker.ObserveState(OnTimerStateUpdate, true);
        refreshTracker.ObserveTicks(OnTimerTickUpdate);
    }

    private void StopTimerTracking()
    {
        if (refreshTracker != null) {
            refreshTracker.RemoveStateObservation(OnTimerStateUpdate);
            refreshTracker.RemoveTickObservation(OnTimerTickUpdate);
        }
    }

    private void OnTimerStateUpdate(TimerState state)
    {
        if (state == TimerState.STATE_RUNNING) {
            OnTimerTickUpdate();
        }
    }

    private void OnTimerTickUpdate()
    {
        if (refreshTracker != null) {
            int secondsLeft = refreshTracker.GetTimeRemaining();
            counter.text = KrakenUtility.FormatAbbreviatedTimeSpan(System.TimeSpan.FromSeconds(secondsLeft));
        }
    }
}
