/*
 * Queues banner messages for one competition instance: a started notice, an ending-soon notice,
 * and one reward notice per uncollected level. UpdateCompetition compares the new instance and
 * user progress with the values kept from the previous call, enqueues or removes messages in the
 * shared quest info manager, then stores the new values and subscribes to the competition's timer
 * tracker. Each timer state change re-runs UpdateCompetition with the stored values, so the
 * time-based notices can appear without new store data. OnCollect asks the server to collect the
 * first uncollected level and drops that level's notice if the request fails.
 */
using UnityEngine;
using System;
using Newtonsoft.Json.Linq;
public class EventQuestCompetitionDriver : BaseQuestDriver
{
    /// <summary>
    /// Values from the previous UpdateCompetition call; the reward branches compare the new
    /// progress against them.
    /// </summary>
    CompetitionInstance currentCompetitionInstance;
    UserCompetition currentUserCompetition;
    CompetitionTimerTracker tracker;
    float endingWarningTime;
    float beginningWarningTime;
    /// <summary>
    /// Whether the instance was inside each warning window on the last call, so each notice is
    /// queued once per entry into its window.
    /// </summary>
    bool beginningSent;
    bool endingSent;
    /// <summary>
    /// Warning times are in seconds, matching the TotalSeconds comparisons below.
    /// </summary>
    public EventQuestCompetitionDriver(float endingWarningTime, float beginningWarningTime)
    {
        isObserving = false;
        this.endingWarningTime = endingWarningTime;
        this.beginningWarningTime = beginningWarningTime;
    }
    public CompetitionInstance CurrentCompetitionInstance { 
        get {
            return currentCompetitionInstance;
        } 
    }
    public UserCompetition CurrentUserCompetition {
        get {
            return currentUserCompetition;
        }
    }

    public CompetitionTimerTracker Tracker { 
        get {
            return tracker;
        }
    }

    public void UpdateCompetition(CompetitionInstance competitionInstance, UserCompetition userCompetition)
    {
        //if competitionInstance is null return empty to remove anything in the queue
        if (competitionInstance != null) {
            
            // Inside the beginning window while the competition runs and the negated timeToStart
            // is below beginningWarningTime, e.g. timeToStart of -30 s gives 30, inside a 60 s
            // window.
            bool shouldBeBeginning = competitionInstance.started && !competitionInstance.ended && -competitionInstance.timeToStart().TotalSeconds < beginningWarningTime;
            // Inside the ending window while fewer than endingWarningTime seconds remain, e.g. 100
            // s left with a 300 s window.
            bool shouldBeEnding = competitionInstance.started && !competitionInstance.ended && competitionInstance.timeToEnd().TotalSeconds < endingWarningTime;
            //if the beginning is not sent and it should send then
            if (!beginningSent && shouldBeBeginning && !shouldBeEnding) {
                //only when there are no rewards pending
                if ((userCompetition == null || !userCompetition.HasRewardsPending())) {
                    // The started notice is skipped while the ending window is open and while
                    // rewards are waiting.
                    String msg = competitionInstance.competition.properties.startedMessage != null ? competitionInstance.competition.properties.startedMessage : string.Format("{0} has started!", competitionInstance.competition.title);
                    String audioAsset = competitionInstance.competition.properties.startedMessageAudioAsset != null ? competitionInstance.competition.properties.startedMessageAudioAsset : competitionInstance.competition.properties.defaultAudioAsset;

                    questInfoManager.EnqueueQuestInfo(new QuestInfoData(QuestInfoData.Type.STARTED, msg, this, audioAsset));
                }
            }
            // Set even when the notice was skipped, so staying in the window sends nothing more,
            // while leaving and re-entering it can send again.
            beginningSent = shouldBeBeginning;

            if (!endingSent && shouldBeEnding) {
                String msg = string.Format("{0} is ending soon!", competitionInstance.competition.title);
                String audioAsset = competitionInstance.competition.properties.endingMessageAudioAsset != null ? competitionInstance.competition.properties.endingMessageAudioAsset : competitionInstance.competition.properties.defaultAudioAsset;

                // An ending notice replaces any queued started notice.
                questInfoManager.RemoveQuestInfoFromQueue(this, QuestInfoData.Type.STARTED);
                questInfoManager.EnqueueQuestInfo(new QuestInfoData(QuestInfoData.Type.ENDING, msg, this, audioAsset));
            }
            endingSent = shouldBeEnding;
            // Rewards seen with no previous progress: one reward notice per uncollected level,
            // each tagged with its level so it can be removed on its own.
            if (userCompetition != null && userCompetition.HasRewardsPending() && currentUserCompetition == null) {
                String audioAsset = competitionInstance.competition.properties.rewardMessageAudioAsset != null ? competitionInstance.competition.properties.rewardMessageAudioAsset : competitionInstance.competition.properties.defaultAudioAsset;

                // lastIndex holds the last level value. Only that level uses the competition's
                // rewardMessage; the others use the built-in text, e.g. levels [1, 2, 3] give
                // rewardMessage only for level 3.
                int lastIndex = userCompetition.uncollectedLevels[userCompetition.uncollectedLevels.Count -1];
                
                foreach(int lvl in userCompetition.uncollectedLevels) {
                    CompetitionReward reward = competitionInstance.GetCompetitionReward(userCompetition.classId, lvl);

                    string msg = reward != null ? String.Format((lvl == lastIndex && competitionInstance.competition.properties.rewardMessage != null) ? competitionInstance.competition.properties.rewardMessage : "You earned a {0} reward!" , reward.properties.rankName) : "You earned a reward!";
                    //old quest info is null because current doesn't have uncollectedLevels
                    questInfoManager.EnqueueQuestInfo(new QuestInfoData(QuestInfoData.Type.REWARD_PENDING, msg, this, audioAsset, true, lvl));
                }
            } else if (userCompetition != null && userCompetition.HasRewardsPending() && currentUserCompetition != null && (!currentUserCompetition.HasRewardsPending() || userCompetition.uncollectedLevels.Count > currentUserCompetition.uncollectedLevels.Count)) {
                //if it has more reward pending then remove current reward pending, and add the full list
                questInfoManager.RemoveQuestInfoFromQueue(this, QuestInfoData.Type.STARTED);

                // Reached when rewards appeared after none were waiting, or more levels are
                // waiting than before: queued started notices are dropped and a notice is enqueued
                // for every uncollected level, each using rewardMessage when it is set.
                for (int i = 0; i < userCompetition.uncollectedLevels.Count; ++i)
                {
                    int lvl = userCompetition.uncollectedLevels[i];
                    CompetitionReward reward = competitionInstance.GetCompetitionReward(userCompetition.classId, lvl);
                    string msg;

                    if (reward != null) {
                        msg = competitionInstance.competition.properties.rewardMessage != null ? string.Format(competitionInstance.competition.properties.rewardMessage, reward.properties.rankName) : string.Format("You earned a {0} reward!", reward.properties.rankName);
                    } else {
                        msg = string.Format("You earned a reward!");
                    }

                    String audioAsset = competitionInstance.competition.properties.rewardMessageAudioAsset != null ? competitionInstance.competition.properties.rewardMessageAudioAsset : competitionInstance.competition.properties.defaultAudioAsset;
                    questInfoManager.EnqueueQuestInfo(new QuestInfoData(QuestInfoData.Type.REWARD_PENDING, msg, this, audioAsset, true, lvl));
                }
            } else if (currentUserCompetition != null && userCompetition == null) {
                //progress is gone, nothing is left to collect
                questInfoManager.RemoveQuestInfoFromQueue(this, QuestInfoData.Type.REWARD_PENDING);
            } else if (currentUserCompetition != null && currentUserCompetition.uncollectedLevels.Count > userCompetition.uncollectedLevels.Count) {
                //remove from front
                questInfoManager.RemoveQuestInfoFromQueue(this, QuestInfoData.Type.REWARD_PENDING, currentUserCompetition.uncollectedLevels[0]);
            }

            // Once ended, time notices are dropped; reward notices stay until the instance
            // expires.
            if (competitionInstance.ended) {
                questInfoManager.RemoveQuestInfoFromQueue(this, QuestInfoData.Type.STARTED);
                questInfoManager.RemoveQuestInfoFromQueue(this, QuestInfoData.Type.ENDING);
            }

            if (competitionInstance.expired) {
                //collectable will be expired too, might as well clean out everything
                questInfoManager.RemoveQuestInfoFromQueue(this, QuestInfoData.Type.REWARD_PENDING);
            }
        } else {
            // A null instance clears every message of this driver.
            questInfoManager.RemoveQuestInfoFromQueue(this, QuestInfoData.Type.ALL);
        }

        // Stored before StartObserving, which needs the instance id to find the tracker; while
        // already subscribed, StartObserving does nothing.
        currentCompetitionInstance = competitionInstance;
        currentUserCompetition = userCompetition;
        StartObserving();

        //QuestInfo won't call refresh unless it receives an update via updatefromobservation
        if (isObserving && IsDisplaying()) {
            // Refreshes only when this driver's message is on screen, so the change shows without
            // waiting for another store update.
            questInfoManager.RefreshQuestInfo();
        }
    }

    public override void StartObserving()
    {
        if(!isObserving && currentCompetitionInstance != null) {
            // If no tracker exists for the instance, isObserving stays false and the next
            // UpdateCompetition tries again.
            tracker = (CompetitionTimerTracker)TimerTrackingController.Instance.GetTracker(TimerType.COMPETITION, currentCompetitionInstance.instanceId);

            if(tracker != null) {
                // Set before subscribing, so a callback during ObserveState that re-enters
                // UpdateCompetition does not subscribe a second time.
                isObserving = true;
                tracker.ObserveState(OnTrackerTimerStateUpdate, true);
            }
        }       
    }

    public override void StopObserving()
    {
        if (tracker != null) {
            isObserving = false;
            tracker.RemoveStateObservation(OnTrackerTimerStateUpdate);
        }
    }

    public void OnTrackerTimerStateUpdate (TimerState state)
    {
        // Timer changes re-evaluate the stored values; this is what opens and closes the beginning
        // and ending windows.
        UpdateCompetition(currentCompetitionInstance, currentUserCompetition);
    }

    public override string GetCharacterName()
    {
        if (currentCompetitionInstance != null && !string.IsNullOrEmpty(currentCompetitionInstance.competition.properties.questGiverAsset)) {
            return currentCompetitionInstance.competition.properties.questGiverAsset;
        }
        // Default quest-giver asset when the competition names none.
        return "Quest_Giver_Todd";
    }

    public override void OnClick()
    { 
        KrakenScreenController.Instance.ShowDialog<TaskListDialogController>();
    }

    public override void OnCollect(GameObject caller, RewardBurstingCollectingAnimationControllerDriver rewardBurstingDriver)
    {
        //get front
        if (currentUserCompetition.uncollectedLevels.Count > 0) {
            // The front level is copied into a local, so the failure callback removes the notice
            // for that level even after currentUserCompetition has been replaced.
            int uncollectedLevel = currentUserCompetition.uncollectedLevels[0];
            ActivityIndicatorController.StartActivityIndicator(caller, true);

            CompetitionManager.CollectRewards(currentCompetitionInstance.instanceId, currentUserCompetition.participantId.Value, currentUserCompetition.uncollectedLevels[0], KrakenUtility.GetDefaultSuccessCallback(caller, (RewardCollectingPacket data) => {
                // On success this plays the sound and the reward animation but leaves the queue
                // alone.
                AudioController.Instance.PlayInterfaceCityCollect();
                if (data != null && rewardBurstingDriver != null) {
                    rewardBurstingDriver.PlayBurstingCollectingAnimation(data.collectedRewards);
                }
            }), KrakenUtility.GetDefaultFailureCallback(caller, (JObject data, string message) => {
                //start collecting the next item in questInfoManager
                questInfoManager.RemoveQuestInfoFromQueue(this, QuestInfoData.Type.REWARD_PENDING, uncollectedLevel);
            }));
        } else {
            Debug.LogError("EventQuestCompetitionDriver - OnCollect - Collect button is clicked but currentUserCompetition: " + currentUserCompetition.competitionInstanceId + " has no uncollectedLevels. Should not happen");
            // With no levels left, every reward notice of this driver is removed.
            questInfoManager.RemoveQuestInfoFromQueue(this, QuestInfoData.Type.REWARD_PENDING);
        }
    }

    public override void Clean()
    {
        // Removes this driver's messages before the base cleanup.
        questInfoManager.RemoveQuestInfoFromQueue(this, QuestInfoData.Type.ALL);
        base.Clean();
    }
}
