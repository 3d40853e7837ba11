/*
 * Runs the quest HUD for event competitions. On each timed tick, ProcessQuestInfoQueue takes at
 * most one branch: it requeues a bubble that cannot be shown, swaps a reward-pending message for
 * the next other message, shows the next queued QuestInfoData, or, with an empty queue, finds a
 * live competition to show. DisplayQuestDriverInfo then fills the QuestInfoViewController with a
 * progress bar and timer, an expiry countdown, or an empty view. The choice depends on whether the
 * driver's competition instance has started, has ended or still owes rewards. The queue, the
 * running driver list, the active driver and the speech bubble are inherited state shared with the
 * base class. Asset callbacks write to the same view whenever their asset arrives.
 */
using UnityEngine;
using System.Collections.Generic;

public class EventQuestHudController : BaseQuestHudController
{
    public QuestInfoViewController view;

    public EventQuestCompetitionDriver ActiveDriver
    {
        // The cast uses as, so this reads null whenever the inherited active driver is not an
        // EventQuestCompetitionDriver.
        get { return activeDriver as EventQuestCompetitionDriver; }
        set { activeDriver = value; }
    }

    #region Unity

    protected override void OnEnable()
    {
        // A default character name is filled in only when none is set, and it is set before
        // base.OnEnable runs so the base logic sees a name.
        if (currentCharacterName == null)
        {
            currentCharacterName = "Quest_Giver_Todd";
        }
        
        base.OnEnable();
    }

    #endregion

    #region BaseQuestHudController

    protected override void ProcessQuestInfoQueue()
    {
        // Returning here skips ResetTimedUpdate at the end, so this call schedules no further
        // tick.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        
        if (!CanDisplaySpeechBubble())
        {
            // Current display item is quest info, requeue it and dismiss it.
            if (speechBubbleController.DisplayedQuestInfoData != null)
            {
                RequeueQuestInfo(speechBubbleController.DisplayedQuestInfoData); // Requeue current UI element to be displayed later
                DismissSpeechBubble(false);
            }
        }
        // Reward pending quest info animation cannot be interrupted
        else if (HasQueuedQuestInfo() &&
            speechBubbleController.DisplayedQuestInfoData != null &&
            speechBubbleController.DisplayedQuestInfoData.infoType == QuestInfoData.Type.REWARD_PENDING)
        {
            // Finds the first queued item that is not itself reward pending. If every queued item
            // is reward pending, nothing is found and the displayed reward message stays up.
            QuestInfoData nextQuestInfo = questInfoQueue.Find((qiq) => qiq.infoType != QuestInfoData.Type.REWARD_PENDING);
            if (nextQuestInfo != null)
            {
                // The displayed reward message is requeued before it is dismissed so it is shown
                // again later. The chosen item is removed from the queue so it is not shown twice.
                RequeueQuestInfo(speechBubbleController.DisplayedQuestInfoData);
                DismissQuestInfo();
                questInfoQueue.Remove(nextQuestInfo);
                DisplayQuestDriverInfo(nextQuestInfo.driver);
                speechBubbleController.SetContent(nextQuestInfo);
            }
        }
        // Queue has quest info to display
        else if (HasQueuedQuestInfo() && speechBubbleController.DisplayedQuestInfoData == null)
        {
            QuestInfoData newElement = DequeueQuestInfo();
            BaseQuestDriver newDriver = newElement.driver;
            // Current driver view is on screen for another one queued
            if (activeDriver != null && activeDriver.IsDisplaying() && activeDriver != newDriver)
            {
                // Dismissing first runs view.Clean through DismissDriverInfo, so the old driver's
                // widgets are cleared before the new driver fills the view.
                DismissDriverInfo();
                DisplayQuestDriverInfo(newDriver);
            }
            // Last driver finished being displayed
            else if (activeDriver == null || !activeDriver.IsDisplaying())
            {
                DisplayQuestDriverInfo(newDriver);
            }
            // Else -> driver is already on view with the same driver as the new one. Just need to set new info
            
            speechBubbleController.SetContent(newElement);
        }
        // Go over running quest that can be displayed
        else if (!HasQueuedQuestInfo() && runningDrivers.Count > 0 && activeDriver == null)
        {
            // Takes the first running driver, in list order, whose competition instance exists,
            // has started and has not ended.
            EventQuestCompetitionDriver driver = runningDrivers.Find((rd) => (rd as EventQuestCompetitionDriver).CurrentCompetitionInstance != null &&
                (rd as EventQuestCompetitionDriver).CurrentCompetitionInstance.started &&
                !(rd as EventQuestCompetitionDriver).CurrentCompetitionInstance.ended) as EventQuestCompetitionDriver;
            
            if (driver != null)
            {
                DisplayQuestDriverInfo(driver);
                driver.OnTrackerTimerStateUpdate(TimerState.STATE_RUNNING);
            }
        }

        // Rearms the tick on every path that reaches the end, so the queue is checked again after
        // questInfoProcessingInterval.
        ResetTimedUpdate(questInfoProcessingInterval);
    }

    protected override void DisplayQuestDriverInfo(BaseQuestDriver driver)
    {
        base.DisplayQuestDriverInfo(driver);
        // Base display runs first. After that the active driver becomes this driver, and the view
        // choice below reads from it.
        ActiveDriver = driver as EventQuestCompetitionDriver;
        
        ActiveDriver.Display();
        
        UserCompetition current = ActiveDriver.CurrentUserCompetition;
        CompetitionInstance instance = ActiveDriver.CurrentCompetitionInstance;
        
        if (instance != null && current != null)
        {
            // Example: an instance that has started and not ended shows the live timer. An ended
            // instance whose user still has rewards pending shows the expiry countdown. An ended
            // instance with nothing pending gets a clean view.
            if (instance.started && !instance.ended)
            {
                DisplayTimerState();
            }
            else if (current.HasRewardsPending())
            {
                // Active quest is completed
                DisplayExpiryTimerState();
            }
            else
            {
                view.Clean();
            }
            
            // This check is separate from the choice above, so a running competition with rewards
            // pending shows both the live timer and the reward tier or rank.
            if (current.HasRewardsPending())
            {
                // So we can claim the rewards
                DisplayRewardTierRank();
            }
        }
        else
        {
            view.Clean();
        }
    }

    #endregion
    
    private void DisplayRewardTierRank()
    {
        UserCompetition current = ActiveDriver.CurrentUserCompetition;
        // Reads the first uncollected level, so it depends on uncollectedLevels holding at least
        // one entry.
        CompetitionReward reward = ActiveDriver.CurrentCompetitionInstance.GetCompetitionReward(current.classId, current.uncollectedLevels[0]);
        
        // All rank and tier widgets are hidden before the asynchronous loads start. This keeps
        // icons from a previous driver off screen while the new asset is pending or if it fails to
        // load.
        view.competitionRankContainer.SetActive(false);
        view.competitionTierImage.gameObject.SetActive(false);
        view.competitionRankImage.gameObject.SetActive(false);
        view.competitionRankText.gameObject.SetActive(false);
        
        if (reward.thresholdType == CompetitionRewardThresholdType.SCORE_ABSOLUTE)
        {
            // For score rewards, the container and tier icon appear only after the asset arrives
            // and is non-null.
            AssetBundleService.GetQuestRewardTierHUDAssetAsync(this, reward.properties.assetName, (tierConfig) =>
                { 
                    if (tierConfig != null)
                    {
                        view.competitionRankContainer.SetActive(true);
                        view.competitionTierImage.gameObject.SetActive(true);
                        view.competitionTierImage.sprite = tierConfig.hudIcon;
                    }
                });
        }
        else if (reward.thresholdType == CompetitionRewardThresholdType.RANK)
        {
            // For rank rewards, the rank text shows at once and the rank icon appears later, when
            // its asset loads. A rank without a value is shown as "Unknown".
            view.competitionRankContainer.SetActive(true);
            view.competitionRankText.gameObject.SetActive(true);
            view.competitionRankText.text = current.rank.HasValue ? current.rank.Value.FormatOrdinal() : "Unknown";
            
            AssetBundleService.GetQuestRewardTierHUDAssetAsync(this, reward.properties.assetName, (tierConfig) =>
                {
                    if (tierConfig != null)
                    {
                        view.competitionRankImage.gameObject.SetActive(true);
                        view.competitionRankImage.sprite = tierConfig.hudIcon;
                    }
                });
        }
    }

    private void DisplayTimerState()
    {
        UserCompetition current = ActiveDriver.CurrentUserCompetition;
        
        // The progress bar is re-enabled here because view.Clean leaves it inactive.
        view.progressBarStyle.gameObject.SetActive(true);
        view.progressBarStyle.SetStyle(ProgressBarStyleEnum.PROGRESS_BAR_STYLE_UPGRADING, ProgressBarBackgroundEnum.PROGRESS_BAR_BACKGROUND_UPGRADING);
        view.progressBarText.gameObject.SetActive(false);
        
        view.timerIcon.gameObject.SetActive(true);
        
        // Show the progress bar of the current score
        int thresholdType;
        List<CompetitionReward> scoreRewards = new List<CompetitionReward>();
        List<CompetitionReward> rankRewards = new List<CompetitionReward>();
        ActiveDriver.CurrentCompetitionInstance.GetCompetitionRewardTiers(current, out thresholdType, scoreRewards, rankRewards);
        
        // Find the tier we're at currently
        float tierMinScore = 0;
        float tierMaxScore = 0;
        string tierAssetName = null;
        // Walks the score rewards in list order, keeping the previous threshold as the lower
        // bound, and stops at the first threshold above the score. Example with thresholds 100,
        // 250, 500 and score 300: the bounds go 0–100, then 100–250, then 250–500, where the loop
        // breaks. The bar spans 250 to 500, and the tier asset comes from the 250 reward. With an
        // empty list both bounds stay 0.
        foreach (CompetitionReward reward in scoreRewards)
        {
            tierMinScore = tierMaxScore;
            tierMaxScore = reward.thresholdMin;
            
            if (reward.thresholdMin > current.score)
            {
                break;
            }
            
            // The asset is only taken from rewards whose threshold the score has reached, so a
            // score below the first threshold leaves tierAssetName null and no tier icon is shown.
            tierAssetName = reward.properties != null ? reward.properties.assetName : null;
        }

        view.progressBarStyle.Setup(tierMinScore, tierMaxScore);
        view.progressBarStyle.SetProgress(current.score);
        
        view.competitionRankContainer.SetActive(false);
        view.competitionTierImage.gameObject.SetActive(false);
        view.competitionRankImage.gameObject.SetActive(false);
        view.competitionRankText.gameObject.SetActive(false);
        
        // Without a rank, the current score tier icon is shown. With a rank, the ordinal text and
        // the icon of the matching rank reward are shown instead.
        if (!current.rank.HasValue)
        {
            // Show tier icon
            if (tierAssetName != null)
            {
                AssetBundleService.GetQuestRewardTierHUDAssetAsync(this, tierAssetName, (tierConfig) =>
                    { 
                        if (tierConfig != null)
                        {
                            view.competitionRankContainer.SetActive(true);
                            view.competitionTierImage.gameObject.SetActive(true);
                            view.competitionTierImage.sprite = tierConfig.hudIcon;
                        }
                    });
            }
        }
        else
        {
            view.competitionRankContainer.SetActive(true);
            view.competitionRankText.gameObject.SetActive(true);
            view.competitionRankText.text = current.rank.HasValue ? current.rank.Value.FormatOrdinal() : "Unknown";
            // Resets the sprite before the asynchronous load, so a stale rank icon is not reused.
            view.competitionRankImage.sprite = null;
            
            // Show rank icon
            if (current.rank.HasValue)
            {
                foreach (CompetitionReward reward in rankRewards)
                {
                    // A rank matches when thresholdMin ≤ rank ≤ thresholdMax, and a missing max
                    // leaves the range open. Example: rank 7 matches a reward with min 4 and no
                    // max. The break means only the first match loads an icon.
                    if (reward.thresholdMin <= current.rank.Value && (!reward.thresholdMax.HasValue || reward.thresholdMax >= current.rank.Value))
                    {
                        string rankAssetName = reward.properties != null ? reward.properties.assetName : null;
                        AssetBundleService.GetQuestRewardTierHUDAssetAsync(this, rankAssetName, (tierConfig) =>
                            { 
                                if (tierConfig != null)
                                {
                                    view.competitionRankImage.gameObject.SetActive(true);
                                    view.competitionRankImage.sprite = tierConfig.hudIcon;
                                }
                            });
                        break;
                    }
                }
            }
        }
        
        // Show timer state
        view.timerDriver.gameObject.SetActive(true);
        // The countdown text is bound to the active driver's tracker.
        view.timerDriver.Setup(ActiveDriver.Tracker);
    }

    private void DisplayExpiryTimerState()
    {
        view.competitionExpiryTimerContainer.SetActive(true);
        // Counts down to the instance's reward end date, converted from a timestamp to a DateTime.
        view.competitionExpiryTimer.StartTicking(ActiveDriver.CurrentCompetitionInstance.rewardEndDate.TimestampToDateTime());
    }
    
    protected override void DismissDriverInfo()
    {
        base.DismissDriverInfo();
        
        // Clears the view on every dismissal, so the next driver starts from the empty state.
        view.Clean();
    }

    #region Event handlers

    public override void OnDisplayClicked()
    {
        base.OnDisplayClicked();

        // After dismissing the bubble, the click goes to the first candidate that exists. The
        // order is the displayed message's driver, then the active driver, then the first running
        // driver. If none exist, the task list dialog opens.
        DismissSpeechBubble();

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
        else
        {
            KrakenScreenController.Instance.ShowDialog<TaskListDialogController>();
        }
    }

    #endregion
}
