/*
 * Starts quests and collects their rewards through QuestManager, wrapping each server call in an
 * activity indicator on the calling object. StartQuest goes through OnActionBegin, which starts
 * the indicator and calls the quest method through QuestDelegate. Its success callback stops the
 * indicator and plays the start sound. CollectQuest handles its own success path, playing the
 * collect sound and the reward burst animation.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Logging = JALMELIO.Utility.Logging;

public class QuestService : AbstractPointsService {
    delegate void QuestDelegate(BaseQuest baseQuest, RemoteSuccessCallback<JObject> onSuccess, RemoteFailureCallback<JObject> onFail, bool retry = true);

    /// <summary>
    /// With no view state given, the timer quest dialog opens on the city timer quests.
    /// </summary>
    public static void TimerQuestLink() {
        TimerQuestLink(TimerQuestDialogController.ViewState.CityTimerQuests);
    }

    public static void TimerQuestLink(TimerQuestDialogController.ViewState viewState) {
        KrakenScreenController.Instance.ShowDialog<TimerQuestDialogController>(viewState);
    }

    public static void StartQuest(GameObject caller, BaseQuest quest) {
        OnActionBegin(
            caller,
            quest,
            QuestManager.StartQuest,
            QuestSuccessRemoteCallback(caller)
        );
    }

    public static void CollectQuest(GameObject caller, BaseQuest quest, RewardBurstingCollectingAnimationControllerDriver rewardBurstingDriver, Action callback = null, RemoteFailureCallback<JObject> onFail = null) {
        ActivityIndicatorController.StartActivityIndicator(caller);
        // A supplied onFail replaces the default failure callback, which is bound to the caller.
        QuestManager.CollectQuestRewards(
            quest,
            (data) => {
                ActivityIndicatorController.StopActivityIndicator(caller);
                AudioController.Instance.PlayInterfaceCityCollect();
                // The burst animation needs both the response and a driver; missing either skips
                // it, but the callback still runs.
                if (data != null && rewardBurstingDriver != null) {
                    rewardBurstingDriver.PlayBurstingCollectingAnimation(data.collectedRewards);
                }
                if(callback != null){
                    callback();
                }
            },
            (onFail == null)? KrakenUtility.GetDefaultFailureCallback(caller) : onFail
        );
    }

    private static RemoteSuccessCallback<JObject> QuestSuccessRemoteCallback(GameObject caller, Action callback = null) {
        return new RemoteSuccessCallback<JObject>((data) => {
            ActivityIndicatorController.StopActivityIndicator(caller);
            AudioController.Instance.PlayInterfaceTasksStartButtonStarted();
            if (callback != null) {
                callback();
            }
        });
    }

    private static void OnActionBegin(GameObject caller, BaseQuest quest, QuestDelegate questDelegate, RemoteSuccessCallback<JObject> onSuccess) {
        ActivityIndicatorController.StartActivityIndicator(caller);
        // The retry parameter of QuestDelegate is left at its default of true.
        questDelegate(
            quest,
            onSuccess,
            KrakenUtility.GetDefaultFailureCallback(caller)
        );
    }
}
