/*
 * Drives the story-quest HUD's speech bubble on a timer. Each pass of ProcessQuestInfoQueue takes
 * one of three actions. When bubbles can't display, a shown bubble goes back on the queue.
 * Otherwise the next queued entry is shown and the displayed driver switches to its owner. With
 * nothing queued and no active driver, it shows the first running story driver whose current quest
 * is started and not completed. The pass then schedules the next one.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class StoryQuestHudController : BaseQuestHudController
{

    private StoryQuestDriverFactory storyQuestDriverFactory;

    /// <summary>
    /// The getter casts with as, so a driver that is not a StoryQuestDriver reads as null.
    /// </summary>
    public StoryQuestDriver ActiveDriver
    {
        get
        {
            return activeDriver as StoryQuestDriver;
        }
        set
        {
            activeDriver = value;
        }
    }

    protected override void ProcessQuestInfoQueue()
    {
        // Returning here skips ResetTimedUpdate, so an inactive HUD schedules no further pass from
        // this method.
        if (!gameObject.activeInHierarchy) { return; }
        if (!CanDisplaySpeechBubble())
        {
            if (speechBubbleController.DisplayedQuestInfoData != null)
            {
                RequeueQuestInfo(speechBubbleController.DisplayedQuestInfoData);
                DismissSpeechBubble(false);
            }

        }
        //If we can process, process the next QuestInfoData
        else if (HasQueuedQuestInfo() && speechBubbleController.DisplayedQuestInfoData == null)
        {
            QuestInfoData questInfoData = DequeueQuestInfo();
            BaseQuestDriver driver = questInfoData.driver;
            // A different driver that is already showing is dismissed first, so one driver's info
            // is displayed at a time.
            if (activeDriver != null && activeDriver.IsDisplaying() && activeDriver != driver)
            {
                DismissDriverInfo();
                DisplayQuestDriverInfo(driver);
            }
            else if (activeDriver == null || !activeDriver.IsDisplaying())
            {
                DisplayQuestDriverInfo(driver);
            }
            speechBubbleController.SetContent(questInfoData, false);
        }
        else if (!HasQueuedQuestInfo() && runningDrivers.Count > 0 && activeDriver == null)
        {
            StoryQuestDriver questDriver = runningDrivers.Find(rd => (rd as StoryQuestDriver).CurrentQuest != null &&(rd as StoryQuestDriver).CurrentQuest.started && !(rd as StoryQuestDriver).CurrentQuest.completed) as StoryQuestDriver;
            if (questDriver != null){
                DisplayQuestDriverInfo(questDriver);
                // Passes the driver's current quest to its update handler right after the driver
                // is displayed.
                questDriver.OnQuestUpdate(questDriver.CurrentQuest);
            }
        }
        ResetTimedUpdate(questInfoProcessingInterval);
    }

    public override void OnDisplayClicked()
    {
        base.OnDisplayClicked();
        DismissSpeechBubble(true);
        // A click goes to the bubble's driver first, then to the active driver, then to the first
        // running driver.
        if (speechBubbleController.DisplayedQuestInfoData != null)
        {
            speechBubbleController.DisplayedQuestInfoData.driver.OnClick();
        }
        else if (ActiveDriver != null)
        {
            ActiveDriver.OnClick();
        }
        else if (runningDrivers.Count > 0)
        {
            runningDrivers[0].OnClick();
        }
    }
}
