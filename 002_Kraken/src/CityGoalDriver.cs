/*
 * Turns the quest store's list of city quests into one banner update for the HUD controller. On
 * every store change, OnQuestUpdate takes the first city quest and compares it with the copy
 * remembered from the previous update under the same instance id. From that it picks a
 * reward-pending or progress message and its audio asset, and the controller shows it, or resets
 * when the list is empty. Initialize must be called before StartObserving, because StartObserving
 * runs an update at once and that update calls the controller.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class CityGoalDriver : BaseQuestDriver
{
    /// <summary>
    /// Last seen copy of each city quest, keyed by questInstanceId and filled at the end of each
    /// update, so the next update can compare old against new. Entries are overwritten; nothing
    /// here removes them.
    /// </summary>
    public Dictionary<int, CityQuest> cityQuestDictionary = new Dictionary<int, CityQuest>();
    CityGoalHUDController controller;
    /// <summary>
    /// Quest the banner shows: the first entry of the store list, or null when the list is empty.
    /// GetCharacterName reads it.
    /// </summary>
    CityQuest currentQuest;

    /// <summary>
    /// Observe City Quest From Store
    /// </summary>
    public override void StartObserving()
    {
        QuestStore.Instance.observableQuestInfo.Observe(OnQuestUpdate);
        
        //once we start observing, also try to update it immediately
        OnQuestUpdate();
    }

    /// <summary>
    /// Stop observing City Quest From Store
    /// </summary>
    public override void StopObserving()
    {
        QuestStore.Instance.observableQuestInfo.RemoveObservation(OnQuestUpdate);
    }

    public void Initialize(CityGoalHUDController controller)
    {
        this.controller = controller;
    }

    void OnQuestUpdate()
    {
        List<CityQuest> cityQuests = QuestStore.Instance.questInfo.cityQuests;

        currentQuest = null;

        // Only the first quest in the list is shown; the rest are just recorded in the dictionary
        // below.
        if (cityQuests.Count > 0) {
            currentQuest = cityQuests[0];

            CityQuest oldQuest = null;
            QuestInfoData updatedQuestInfo = null;
            // A remembered copy means the quest was seen before, so the message describes what
            // changed since then.
            if (cityQuestDictionary.TryGetValue(currentQuest.questInstanceId, out oldQuest)) {
                // A reward message when rewards are waiting or a level was finished since last
                // time, e.g. completedLevel going from 2 to 3. The text comes from the old copy,
                // which still describes the level just finished.
                if (currentQuest.rewardsPending || currentQuest.completedLevel > oldQuest.completedLevel) {
                    string completeMessage = oldQuest.properties.completeMessage != null ? oldQuest.properties.completeMessage : oldQuest.visibleLevelDescription + " completed!";
                    string completeMessageAudioAsset = oldQuest.properties.completeMessageAudioAsset != null ? oldQuest.properties.completeMessageAudioAsset : oldQuest.properties.defaultAudioAsset;
                    updatedQuestInfo = new QuestInfoData(QuestInfoData.Type.REWARD_PENDING, completeMessage, this, completeMessageAudioAsset);
                }
                else if (currentQuest.level == oldQuest.level && currentQuest.properties.AreInDifferentThresholds(oldQuest.score, currentQuest.score)) {
                    // Same level, but the score crossed one of the quest's thresholds between the
                    // old and new score: a progress message built from the old copy.
                    string progressMessage = oldQuest.properties.progressMessage != null ? oldQuest.properties.progressMessage : oldQuest.visibleLevelDescription + " progress!";
                    string progressMessageAudioAsset = oldQuest.properties.progressMessageAudioAsset != null ? oldQuest.properties.progressMessageAudioAsset : oldQuest.properties.defaultAudioAsset;
                    updatedQuestInfo = new QuestInfoData(QuestInfoData.Type.PROGRESS_UPDATE, progressMessage, this, progressMessageAudioAsset);
                }
                else {
                    // No notable change: the current quest's own progress message, falling back to
                    // its levelDescription.
                    string progressMessage = currentQuest.properties.progressMessage != null ? currentQuest.properties.progressMessage : currentQuest.levelDescription;
                    string progressMessageAudioAsset = currentQuest.properties.progressMessageAudioAsset != null ? currentQuest.properties.progressMessageAudioAsset : currentQuest.properties.defaultAudioAsset;
                    updatedQuestInfo = new QuestInfoData(QuestInfoData.Type.PROGRESS_UPDATE, progressMessage, this, progressMessageAudioAsset);
                }
            }
            else if (currentQuest.rewardsPending && currentQuest.completedLevel > 0) {
                // First time this quest is seen: if it already has rewards waiting for a completed
                // level, the reward message shows at once; completedLevel 0 falls through to the
                // progress message.
                string completeMessage = currentQuest.properties.completeMessage != null ? currentQuest.properties.completeMessage : currentQuest.visibleLevelDescription + " completed!";
                string completeMessageAudioAsset = currentQuest.properties.completeMessageAudioAsset != null ? currentQuest.properties.completeMessageAudioAsset : currentQuest.properties.defaultAudioAsset;
                updatedQuestInfo = new QuestInfoData(QuestInfoData.Type.REWARD_PENDING, completeMessage, this, completeMessageAudioAsset);
            }
            else {
                string progressMessage = currentQuest.properties.progressMessage != null ? currentQuest.properties.progressMessage : currentQuest.visibleLevelDescription;
                string progressMessageAudioAsset = currentQuest.properties.progressMessageAudioAsset != null ? currentQuest.properties.progressMessageAudioAsset : currentQuest.properties.defaultAudioAsset;
                updatedQuestInfo = new QuestInfoData(QuestInfoData.Type.PROGRESS_UPDATE, progressMessage, this, progressMessageAudioAsset);
            }
            
            if (updatedQuestInfo != null) {
                controller.SetupGoalDisplayInfo(currentQuest, updatedQuestInfo);
            }
        } else {
            controller.ResetUI();
        }
        // Recorded after the comparison above, so the next update compares against this update's
        // values; null entries are skipped.
        for (int i = 0; i < cityQuests.Count; i++) {
            if (cityQuests[i] != null)
            {
                cityQuestDictionary[cityQuests[i].questInstanceId] = cityQuests[i];
            }
        }
    }

    public override void OnClick()
    {
        // The banner click opens the city goal dialog.
        KrakenScreenController.Instance.ShowDialog<CityGoalDialogController>();
    }

    public override string GetCharacterName()
    {
        if(currentQuest != null && currentQuest.properties.questGiverAsset != null) {
            return currentQuest.properties.questGiverAsset;
        }
        // Default quest-giver asset when there is no current quest or it names no asset.
        return "Quest_Giver_Olga";
    }
}
