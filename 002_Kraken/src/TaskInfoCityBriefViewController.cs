/*
 * Shows one quest as a brief row that can expand to reveal its rewards and actions, and sets its
 * own LayoutElement height to fit. SetupWithBaseQuest fills in the icon, the progress bar and the
 * details button, derives the expanded state from the quest, then fills the expansion and resizes
 * the row. Toggling details flips the expanded flag and resizes again. The height is the brief
 * view's height plus, when expanded, the expansion view's height.
 */
using JALMELIO.Utility;
using UnityEngine;
using UnityEngine.UI;

public class TaskInfoCityBriefViewController : TaskInfoViewController
{
    public GameObject expansionView;

    private bool _expandable;
    protected bool _expanded;

    protected override int MAX_REWARDS_TO_SHOW { get { return -1; } }

    /// <summary>
    /// Set this before applying a quest. When it is false, quest data never changes the expanded
    /// state, and the details icon and button stay hidden and disabled.
    /// </summary>
    public bool expandable {
        get {
            return _expandable;
        }

        set {
            _expandable = value;
        }
    }

    /// <summary>
    /// ResizeToFit runs again after the base setup so the height matches the current expanded
    /// state.
    /// </summary>
    public void SetupWithQuest<T>(T quest) where T : BaseQuest
    {
        base.SetupWithQuest<T>(quest);
        ResizeToFit();
    }

    /// <summary>
    /// Does nothing when there is no expansion view. A null quest hides the expansion. Otherwise
    /// rewards and actions are filled in even while collapsed, so a later expand only needs
    /// ResizeToFit.
    /// </summary>
    protected virtual void SetupExpansion(BaseQuest quest)
    {
        if( this.expansionView == null ) {
            return;
        }

        if (quest == null) {
            expansionView.SetActive(false);
        }
        else {
            SetupRewards(quest.rewards);
            SetupActions(quest);

            if (!_expanded) {
                expansionView.SetActive(false);
            }
            else {
                expansionView.SetActive(true);
            }
        }
    }

    protected override void SetupWithBaseQuest(BaseQuest quest, bool forceUpdate)
    {
        base.SetupWithBaseQuest(quest, forceUpdate);

        var qa = AssetStore.Instance.GetQuestAssets(this);

        var qp = quest.GetProperties();

        // A quest with no properties, or with an empty asset name, gets no icon.
        if( qp == null || string.IsNullOrEmpty(qp.assetName)) {
            this.taskIcon.gameObject.SetActive(false);
        }
        else {
            this.taskIcon.gameObject.SetActive(true);
            this.taskIcon.sprite = qa.GetQuestIcon(qp.assetName);
        }

        // An expandable row opens when its quest has rewards pending and closes once it has none.
        // A non-expandable row keeps whatever _expanded already held.
        if( this._expandable ) {
            this._expanded = quest.rewardsPending;
        }
           
        taskProgressBar.gameObject.SetActive(true);
        taskProgressBar.SetDisplayStyle(ProgressBarDisplayType.PROGRESS_BAR_DISPLAY_INT);
        // The bar shows integer progress. Example: a required score of 10 and a score of 4 show as
        // 4 of 10.
        taskProgressBar.Setup(quest.visibleRequiredScore.Value);
        taskProgressBar.SetProgress(quest.visibleScore);

        // The details control is shown and clickable only for expandable rows whose quest has
        // rewards or is actionable.
        viewDetailsIcon.gameObject.SetActive(_expandable && (quest.rewards.Count > 0 || quest.actionable));
        viewDetailsButton.interactable = _expandable && (quest.rewards.Count > 0 || quest.actionable);

        SetupExpansion(quest);

        ResizeToFit();
    }

    protected void ResizeToFit()
    {
        // Padding of 3 above and 3 below the row. Example: a brief of 80 with an expansion of 120
        // gives 206 when expanded and 86 when collapsed.
        var rowPadding = 3f;

        var brief = this.defaultInfoView.gameObject.transform as RectTransform;
        var totalHeight = 0f;

        if( this.expansionView != null ) {
            // Expansion visibility follows _expanded before any measuring happens.
            this.expansionView.SetActive(this._expanded);
        }

        if (!this._expanded || this.expansionView == null ) {
            totalHeight = brief.sizeDelta.y + rowPadding * 2;
            this.viewDetailsIcon.sprite = SingletonBehaviour<AssetContainerController>.Instance.uiAsset.misc.arrowExpand;
        }
        else {
            // need to force update before we read values
            LayoutRebuilder.ForceRebuildLayoutImmediate(this.expansionView.gameObject.transform as RectTransform);

            var expansion = this.expansionView.gameObject.transform as RectTransform;
            totalHeight = brief.sizeDelta.y + expansion.sizeDelta.y + rowPadding * 2;
            this.viewDetailsIcon.sprite = SingletonBehaviour<AssetContainerController>.Instance.uiAsset.misc.arrowCollapse;
        }

        // The row needs a LayoutElement. Setting both min and preferred height makes the parent
        // layout give it exactly totalHeight.
        var layoutElement = GetComponent<LayoutElement>();
        layoutElement.minHeight = totalHeight;
        layoutElement.preferredHeight = totalHeight;

    }

    /// <summary>
    /// A spacer with a min and preferred width of 10 and a flexible width weight of 200, so it
    /// takes most of the spare horizontal space between rewards.
    /// </summary>
    protected override GameObject CreateRewardPadding()
    {
        var container = new GameObject();

        var layoutElement = container.AddComponent<LayoutElement>();
        layoutElement.minWidth = 10;
        layoutElement.preferredWidth = 10;
        layoutElement.flexibleWidth = 200;

        return container;
    }

    /// <summary>
    /// Resizing also swaps the arrow sprite and shows or hides the expansion. The sound chosen
    /// matches the new state.
    /// </summary>
    public override void OnViewDetails()
    {
        _expanded = !_expanded;
        ResizeToFit();

        if (_expanded) {
            AudioController.Instance.PlayInterfaceGenericDetailExpand();
        }
        else {
            AudioController.Instance.PlayInterfaceGenericDetailCollapse();
        }
    }


    public override void OnCollectQuest()
    {
        AudioController.Instance.PlayInterfaceTasksCollectButton();
        // Passes this row's game object and the reward burst driver along with the quest.
        QuestService.CollectQuest(this.gameObject, _quest, rewardBurstingDriver);
    }

}
