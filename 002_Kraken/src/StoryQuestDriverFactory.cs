/*
 * Keeps one StoryQuestDriver per story quest instance id, in step with QuestStore. StartFactory
 * subscribes to store updates and runs one sync at once. Each sync creates and registers drivers
 * for new ids and passes every quest snapshot to its driver. It then unregisters drivers whose ids
 * no longer appear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using JALMELIO.Observation;

public class StoryQuestDriverFactory : BaseQuestDriverFactory
{
    public StoryQuestDriverFactory()
    {
    }

    #region QuestDriverFactory
    
    public override void StartFactory(BaseQuestHudController controller)
    {
        base.StartFactory(controller);
        Singleton<QuestStore>.Instance.observableQuestInfo.Observe(new ObserverCallback(OnQuestsUpdate));
        // The immediate sync makes quests already in the store show up without waiting for the
        // first change notification.
        OnQuestsUpdate();
    }

    #endregion
    
    public void OnQuestsUpdate()
    {
        HashSet<int> questInstanceIds = new HashSet<int>();
        foreach (StoryQuest storyQuest in Singleton<QuestStore>.Instance.questInfo.storyQuests)
        {
            BaseQuestDriver driver;
        
            // A missing id gets a new driver, registered with the controller and the map before
            // its first snapshot is passed in.
            if (!activeDrivers.TryGetValue(storyQuest.questInstanceId, out driver))
            {
                // New driver
                driver = new StoryQuestDriver();
                controller.AddDriver(driver);
                activeDrivers[storyQuest.questInstanceId] = driver;
            }

            (driver as StoryQuestDriver).OnQuestUpdate(storyQuest);
            questInstanceIds.Add(storyQuest.questInstanceId);
        }

        // Clear the drivers that are not around anymore
        List<int> keys = new List<int>(activeDrivers.Keys);
        // Iterating a copy of the keys allows entries to be removed from activeDrivers inside the
        // loop, which is not allowed while enumerating the dictionary itself.
        foreach (int questInstanceId in keys)
        {
            if (!questInstanceIds.Contains(questInstanceId))
            {
                BaseQuestDriver driver = activeDrivers[questInstanceId];
                activeDrivers.Remove(questInstanceId);
                controller.RemoveDriver(driver);
            }
        }
    }
}
