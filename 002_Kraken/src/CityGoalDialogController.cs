using System.Text;
using TMPro;
using UnityEngine;

/// <summary>
/// The current city goal in full: its title and level, what to do, progress towards it and its
/// rewards, with a collect button once it is done (QuestService.CollectQuest). Follows the quest
/// store while shown.
/// </summary>
public class CityGoalDialogController : KrakenDialogController
{
    public TMP_Text titleText;
    public TMP_Text descriptionText;
    public TMP_Text progressText;
    public TMP_Text rewardsText;
    public ProgressBarStyleController progressBar;
    public GameObject collectButton;
    public RewardBurstingCollectingAnimationControllerDriver rewardBurstingDriver;

    private CityQuest quest;

    public override void OnShow()
    {
        base.OnShow();
        QuestStore.Instance.observableQuestInfo.Observe(OnQuestUpdate);
        OnQuestUpdate();
    }

    public override void OnHide()
    {
        if (QuestStore.Instance != null)
        {
            QuestStore.Instance.observableQuestInfo.RemoveObservation(OnQuestUpdate);
        }
        base.OnHide();
    }

    private void OnQuestUpdate()
    {
        var cityQuests = QuestStore.Instance.questInfo.cityQuests;
        quest = cityQuests != null && cityQuests.Count > 0 ? cityQuests[0] : null;
        if (quest == null)
        {
            // No goal is left to show.
            KrakenScreenController.Instance.HideDialog<CityGoalDialogController>();
            return;
        }

        if (titleText != null)
        {
            titleText.text = quest.title;
        }
        if (descriptionText != null)
        {
            descriptionText.text = string.IsNullOrEmpty(quest.visibleLevelDescription) ? quest.description : quest.visibleLevelDescription;
        }
        ulong required = quest.visibleRequiredScore.HasValue ? quest.visibleRequiredScore.Value : 0;
        if (progressText != null)
        {
            progressText.text = required > 0 ? string.Format("{0}/{1}", quest.visibleScore, required) : string.Empty;
        }
        if (progressBar != null)
        {
            progressBar.Setup(required > 0 ? required : 1);
            progressBar.SetProgress(quest.visibleScore);
        }
        if (rewardsText != null)
        {
            rewardsText.text = DescribeRewards(quest);
        }
        if (collectButton != null)
        {
            collectButton.SetActive(quest.rewardsPending);
        }
    }

    private static string DescribeRewards(BaseQuest quest)
    {
        StringBuilder builder = new StringBuilder();
        if (quest.rewards != null)
        {
            foreach (Reward reward in quest.rewards)
            {
                if (builder.Length > 0)
                {
                    builder.Append('\n');
                }
                builder.AppendFormat("{0} x{1}", Reward.GetName(reward.rewardType, reward.rewardId), reward.amount);
            }
        }
        return builder.ToString();
    }

    public void OnCollectButtonClicked()
    {
        if (quest == null || !quest.rewardsPending)
        {
            return;
        }
        if (collectButton != null)
        {
            collectButton.SetActive(false);
        }
        QuestService.CollectQuest(gameObject, quest, rewardBurstingDriver);
    }
}
