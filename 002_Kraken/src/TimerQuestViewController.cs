/*
 * SetupWithQuest stores the dialog, view state and duration quest, then Refresh fills the texts
 * and rarity styling and picks the action from two facts: whether the quest has started and
 * whether Finished holds. Update checks every frame while the collect button is hidden and
 * refreshes once the completion time passes, so a running card turns to collect without outside
 * calls. Start and collect requests go to DurationQuestManager with a spinner on this card.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Card of one duration (timer) quest: its title, description and rewards in the quest's rarity
/// style, and one action by state: start it, follow its progress bar while it runs, or collect
/// its rewards once done (game/duration_quests/{start,collect}_{city,clan}_quest/).
/// </summary>
public class TimerQuestViewController : MonoBehaviour
{
    public TMP_Text titleText;
    public TMP_Text descriptionText;
    public TMP_Text rewardsText;
    public Image background;
    public Outline stroke;
    public TimerQuestProgressBarController progressBar;
    public Button startButton;
    public Button collectButton;

    private TimerQuestDialogController parent;
    private TimerQuestDialogController.ViewState viewState;
    private DurationQuest quest;

    public void SetupWithQuest(TimerQuestDialogController parent, TimerQuestDialogController.ViewState viewState, DurationQuest quest)
    {
        this.parent = parent;
        this.viewState = viewState;
        this.quest = quest;
        Refresh();
    }

    /// <summary>
    /// True only for a started quest with a completion date whose remaining time is zero or less; a
    /// completion ten seconds past gives TotalSeconds of -10 and counts as finished.
    /// </summary>
    private bool Finished
    {
        get
        {
            return quest != null && quest.Started && quest.completionDate.HasValue
                && Singleton<TimeSyncStore>.Instance.TimeRemained(quest.completionDate.Value).TotalSeconds <= 0;
        }
    }

    private void Refresh()
    {
        if (quest == null)
        {
            return;
        }
        BaseQuest details = quest.quest;
        if (titleText != null)
        {
            titleText.text = details != null ? details.title : string.Empty;
        }
        if (descriptionText != null)
        {
            descriptionText.text = details != null ? details.description : string.Empty;
        }
        if (rewardsText != null)
        {
            rewardsText.text = DescribeRewards(details);
        }
        // Without the parent's rarity asset the background and stroke keep whatever look they had.
        if (parent != null && parent.rarityAsset != null)
        {
            if (background != null)
            {
                background.sprite = parent.rarityAsset.BackgroundForQuest(quest);
            }
            if (stroke != null)
            {
                stroke.effectColor = parent.rarityAsset.StrokeForQuest(quest);
            }
        }

        // Finished is read once so buttons and bar agree: unstarted shows start, started and
        // running shows the bar set to this quest's id, finished shows collect.
        bool finished = Finished;
        if (startButton != null)
        {
            startButton.gameObject.SetActive(!quest.Started);
        }
        if (collectButton != null)
        {
            collectButton.gameObject.SetActive(finished);
        }
        if (progressBar != null)
        {
            progressBar.gameObject.SetActive(quest.Started && !finished);
            if (quest.Started && !finished)
            {
                progressBar.Setup(viewState, quest.id);
            }
        }
    }

    private void Update()
    {
        // The card turns to collect by itself when the quest's time is up.
        if (quest != null && collectButton != null && !collectButton.gameObject.activeSelf && Finished)
        {
            // After this refresh the collect button is active, so the check stops matching and the
            // refresh is not repeated every frame.
            Refresh();
        }
    }

    /// <summary>
    /// One line per reward as its name, " x" and the amount; amounts 3 and 5 give two lines ending
    /// " x3" and " x5".
    /// </summary>
    private static string DescribeRewards(BaseQuest details)
    {
        if (details == null || details.rewards == null)
        {
            return string.Empty;
        }
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        foreach (Reward reward in details.rewards)
        {
            if (builder.Length > 0)
            {
                builder.Append('\n');
            }
            builder.AppendFormat("{0} x{1}", Reward.GetName(reward.rewardType, reward.rewardId), reward.amount);
        }
        return builder.ToString();
    }

    /// <summary>
    /// Ignored for a missing or already started quest; the result goes to KrakenUtility's default
    /// callbacks for this card.
    /// </summary>
    public void OnStartClicked()
    {
        if (quest == null || quest.Started)
        {
            return;
        }
        GameObject requester = gameObject;
        ActivityIndicatorController.StartActivityIndicator(requester, true);
        DurationQuestManager.StartQuest(quest, KrakenUtility.GetDefaultSuccessCallback(requester), KrakenUtility.GetDefaultFailureCallback(requester));
    }

    public void OnCollectClicked()
    {
        if (quest == null || !Finished)
        {
            return;
        }
        GameObject requester = gameObject;
        ActivityIndicatorController.StartActivityIndicator(requester, true);
        // On success the spinner stops and the collect button is hidden.
        DurationQuestManager.CollectQuest(quest, delegate(RewardCollectingPacket data)
        {
            ActivityIndicatorController.StopActivityIndicator(requester);
            if (collectButton != null)
            {
                collectButton.gameObject.SetActive(false);
            }
        }, KrakenUtility.GetDefaultFailureCallback(requester));
    }
}
