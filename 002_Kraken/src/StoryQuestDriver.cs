/*
 * Turns successive snapshots of one story quest into speech bubble messages. OnQuestUpdate
 * compares each new snapshot with the stored previous one (currentQuest). It queues STARTED or
 * REWARD_PENDING messages, removes messages the change made obsolete, stores the snapshot, and
 * refreshes the HUD if this driver is on screen. A null snapshot removes every queued message.
 * OnCollect sends the collect request for pending rewards, and Clean clears the queue before base
 * cleanup.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

public class StoryQuestDriver : BaseQuestDriver
{
    private StoryQuest currentQuest;
    /// <summary>
    /// Records whether the start message was already queued for the current run, so repeated
    /// snapshots of a started quest do not queue it again.
    /// </summary>
    private bool beginningSent = false;
    
    public StoryQuestDriver()
    {
        isObserving = false; // Don't keep listening to future progress updates from Quest Store
    }

    public StoryQuest CurrentQuest
    {
        get
        {
            return currentQuest;
        }
    }

    #region Quest Queueing functions

    public void OnQuestUpdate(StoryQuest newStoryQuest)
    {
        if (newStoryQuest != null)
        {
            // The start message is queued only once per run, and only while the quest is in
            // progress with nothing to collect.
            if (!beginningSent && newStoryQuest.started && !newStoryQuest.completed && !newStoryQuest.rewardsPending)
            {
                // Display story quest party started
                string msg = newStoryQuest.properties.availableMessage != null ? newStoryQuest.properties.availableMessage :  string.Format("{0} Part {1} has started!", newStoryQuest.title, newStoryQuest.level);
                string audioAsset = newStoryQuest.properties.availableMessageAudioAsset != null ? newStoryQuest.properties.availableMessageAudioAsset : newStoryQuest.properties.defaultAudioAsset;

                controller.EnqueueQuestInfo(new QuestInfoData(QuestInfoData.Type.STARTED, msg, this, audioAsset, false, newStoryQuest.level));
            }

            // Follows started, so a snapshot reporting not started resets the flag, and a later
            // start queues the message again.
            beginningSent = newStoryQuest.started;

            if (newStoryQuest.rewardsPending && currentQuest == null)
            {
                // Complete all quests rewards pending
                string audioAsset = newStoryQuest.properties.completeMessageAudioAsset != null ? newStoryQuest.properties.completeMessageAudioAsset : newStoryQuest.properties.defaultAudioAsset;

                // On the first snapshot with rewards pending, one collectable message is queued
                // per level. Example: uncollectedLevel 2 and completedLevel 4 queue parts 2, 3 and
                // 4, and only part 4 uses the quest's own completeMessage. This relies on
                // uncollectedLevel having a value.
                for (int i = newStoryQuest.uncollectedLevel.Value; i <= newStoryQuest.completedLevel; i++)
                {
                    string msg = string.Format(i == newStoryQuest.completedLevel && newStoryQuest.properties.completeMessage != null ? 
                        newStoryQuest.properties.completeMessage : "{0} Part {1} has completed!", newStoryQuest.title, i);
                    controller.EnqueueQuestInfo(new QuestInfoData(QuestInfoData.Type.REWARD_PENDING, msg, this, audioAsset, true, i));
                }
            }
            else if (newStoryQuest.rewardsPending && currentQuest != null &&
                (!currentQuest.rewardsPending || newStoryQuest.completedLevel > currentQuest.completedLevel))
            {
                // Display story quest party completed.
                string msg = string.Format(newStoryQuest.properties.completeMessage != null ? 
                    newStoryQuest.properties.completeMessage : "{0} Part {1} has completed!", newStoryQuest.title, newStoryQuest.completedLevel);
                // A known quest that has just gained pending rewards, or has completed a higher
                // level, queues one message for completedLevel only.
                string audioAsset = newStoryQuest.properties.completeMessageAudioAsset != null ? newStoryQuest.properties.completeMessageAudioAsset : newStoryQuest.properties.defaultAudioAsset;
                
                // Cleanup the queue as the party started information is obsolete
                controller.RemoveQuestInfoFromQueue(this, QuestInfoData.Type.STARTED, newStoryQuest.completedLevel);
                controller.EnqueueQuestInfo(new QuestInfoData(QuestInfoData.Type.REWARD_PENDING, msg, this, audioAsset, true, newStoryQuest.completedLevel));
            }
            else if (currentQuest != null && currentQuest.uncollectedLevel.HasValue && 
                (!newStoryQuest.uncollectedLevel.HasValue
                || currentQuest.uncollectedLevel.Value < newStoryQuest.uncollectedLevel.Value))
            {
                // The uncollected level rising or clearing means that level was collected, so its
                // reward message is removed. If nothing is left to collect and the quest is not
                // complete, the next part's start message is queued.
                controller.RemoveQuestInfoFromQueue(this, QuestInfoData.Type.REWARD_PENDING, currentQuest.uncollectedLevel.Value);

                if (!newStoryQuest.uncollectedLevel.HasValue && !newStoryQuest.completed)
                {
                    // Display story quest party started
                    string msg = newStoryQuest.properties.availableMessage != null ? newStoryQuest.properties.availableMessage :  string.Format("{0} Part {1} has started!", newStoryQuest.title, newStoryQuest.level);
                    string audioAsset = newStoryQuest.properties.availableMessageAudioAsset != null ? newStoryQuest.properties.availableMessageAudioAsset : newStoryQuest.properties.defaultAudioAsset;

                    controller.EnqueueQuestInfo(new QuestInfoData(QuestInfoData.Type.STARTED, msg, this, audioAsset, false, newStoryQuest.level));
                }
            }

            // A completed quest needs no start messages, and an expired one can no longer be
            // collected, so the matching messages are removed.
            if (newStoryQuest.completed)
            {
                controller.RemoveQuestInfoFromQueue(this, QuestInfoData.Type.STARTED);
            }

            if (newStoryQuest.expired)
            {
                controller.RemoveQuestInfoFromQueue(this, QuestInfoData.Type.REWARD_PENDING);
            }
        }
        else
        {
            // A null snapshot means the quest is gone, so every message from this driver is
            // removed.
            controller.RemoveQuestInfoFromQueue(this, QuestInfoData.Type.ALL);
        }

        currentQuest = newStoryQuest;

        // The snapshot is stored before the refresh, so the HUD reads the new state.
        if (IsDisplaying())
        {
            controller.RefreshQuestInfo();
        }
    }
    #endregion

    public override string GetCharacterName()
    {
        // The quest's own giver asset is used when set. Otherwise a fixed default name is
        // returned.
        if (currentQuest != null && currentQuest.properties.questGiverAsset != null)
        {
            return currentQuest.properties.questGiverAsset;
        }
        else
        {
            return "Quest_Giver_Braxx";
        }
    }

    #region Handle server requests

    public override void OnClick()
    {
    }

    public override void OnCollect(GameObject caller, RewardBurstingCollectingAnimationControllerDriver rewardBurstingDriver)
    {
        // The collect request is sent only when a positive uncollected level exists, and no
        // success callback is given. On failure, this driver's reward messages are removed before
        // the default failure handling runs.
        if (currentQuest.uncollectedLevel.HasValue && currentQuest.uncollectedLevel.Value > 0)
        {
            RemoteFailureCallback<JObject> failureCallback =  (data, message) =>
            {
                Debug.LogError("StoryQuestDriver - OnCollect - currentStoryQuest: " + currentQuest.questInstanceId + " failed to collect quest.");
                if (controller != null)
                {
                    controller.RemoveQuestInfoFromQueue(this, QuestInfoData.Type.REWARD_PENDING);
                }
                else
                {
                    Debug.LogError("StoryQuestDriver - OnCollect - currentStoryQuest: " + currentQuest.questInstanceId + " - controller is null. Should not happen now since Clean() will remove everything.");
                }
                
                KrakenUtility.GetDefaultFailureCallback(caller)(data, message);
            };
            
            QuestService.CollectQuest(caller, currentQuest, rewardBurstingDriver, null, failureCallback);
        }
        else
        {
            Debug.LogError("StoryQuestDriver - OnCollect - Collect button is clicked but currentStoryQuest: "+ currentQuest.questInstanceId + " has no uncollectedLevels. Should not happen");
        }
    }
    #endregion

    public override void Clean()
    {
        // Queued messages are removed first so none of them keep pointing at this driver after
        // base cleanup.
        controller.RemoveQuestInfoFromQueue(this, QuestInfoData.Type.ALL);

        base.Clean();
    }
}
