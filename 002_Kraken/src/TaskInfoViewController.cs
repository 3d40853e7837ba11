/*
 * Fills a task info panel from a BaseQuest: title and subtitle, quest and character icons,
 * progress bar, swipe pages, a row of reward cells, reward expiry and the start, collect and
 * cancel buttons. SetupWithQuest is the entry point; it clears assets queried for this panel, then
 * routes either to SetupEmpty or to SetupWithBaseQuest, and both end in SetupDetailWithQuest,
 * which rebuilds rewards and actions. The button handlers call the quest services on the stored
 * quest and, on success, rebuild the panel with forceUpdate set. Assets queried on this panel's
 * behalf are released on disable, on each setup and in Clean.
 */
using Newtonsoft.Json.Linq;

using JALMELIO;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TaskInfoViewController : MonoBehaviour
{
	public GameObject defaultInfoView;

	public Image characterIcon;
	public Image taskIcon;
	public Image taskBackground;

	public Text taskTitleText;
	public Text taskSubtitleText;

	public ScrollViewController swipeView;
	public ScrollRect swipeViewScrollRect;

	public GameObject progressBarView;

	public ProgressBarStyleController taskProgressBar;
	public ProgressBarTimerDriver taskProgressDriver;
	public Text taskPartText;
	public Text taskDescriptionText;

	public GameObject rewardsView;
	public Text rewardsTitleText;
	public ItemCountController taskRewardPrefab;

	public GameObject rewardsExpiryView;
	public Text rewardsExpiryText;
	public Image rewardsExpiryClockIcon;
	public Text rewardsExpiryTimeText;

	public Button viewDetailsButton;
	public Image viewDetailsIcon;

	public GameObject actionsView;
	public Button collectButton;

	public RewardBurstingCollectingAnimationControllerDriver rewardBurstingDriver;

	public Button startButton;
	public Button cancelButton;

	/// <summary>
	/// The quest last passed to SetupWithQuest; the start, cancel and collect handlers act on it.
	/// </summary>
	protected BaseQuest _quest;

	/// <summary>
	/// How many reward cells SetupRewards builds at most; a negative value shows every reward.
	/// </summary>
	protected virtual int MAX_REWARDS_TO_SHOW { get { return 3; } }

	public virtual void OnEnable() { }

	public virtual void OnDisable()
	{
		AssetStore.Instance.ClearQueriedAssets(this);
	}

	public virtual void SetupWithQuest<T>(T quest) where T : BaseQuest
	{
		// True when there was no previous quest, the new one is null, or the quest type or
		// instance id differs. It only decides whether a started quest's swipe view jumps back to
		// page 0, so re-showing the same quest keeps the current page.
		bool forceUpdate = _quest == null || quest == null ||
									 _quest.GetQuestType() != quest.GetQuestType() ||
									 _quest.questInstanceId != quest.questInstanceId;

		AssetStore.Instance.ClearQueriedAssets(this);

		_quest = quest;

		if (quest == null) {
			SetupEmpty();
			// With no characterIcon, the character art goes into taskIcon instead; the
			// SetCharacterIcon call below then does nothing because its container is null.
			if (characterIcon == null)
				SetCharacterIcon(taskIcon, quest, typeof(T));
		} else
			SetupWithBaseQuest(quest, forceUpdate);

		SetCharacterIcon(characterIcon, quest, typeof(T));
	}

	protected virtual void SetupDetailWithQuest(BaseQuest quest)
	{
		// A null quest gets an empty list, so the reward row is emptied and the actions view is
		// hidden.
		SetupRewards(quest != null ? quest.rewards : new List<Reward>());
		if (quest != null)
			SetupActions(quest);
		else
			actionsView.SetActive(false);
	}

	protected virtual void SetupEmpty()
	{
		taskTitleText.text = "No task available!";
		taskTitleText.gameObject.SetActive(true);
		viewDetailsButton.gameObject.SetActive(false);
		swipeView.gameObject.SetActive(false);

		SetupDetailWithQuest(null);
	}

	protected virtual void SetupWithBaseQuest(BaseQuest quest, bool forceUpdate)
	{
		QuestAssetContainer questAssetContainer = AssetStore.Instance.GetQuestAssets(this);

		if (viewDetailsButton != null) {
			viewDetailsButton.gameObject.SetActive(false);
		}

		// These are exact type comparisons, so a subclass of CityQuest or StoryQuest matches
		// neither branch.
		if (quest.GetType() == typeof(CityQuest)) {
			viewDetailsButton.gameObject.SetActive(!quest.completed && !quest.rewardsPending);

			taskDescriptionText.text = quest.visibleLevelDescription;
		} else if (quest.GetType() == typeof(StoryQuest)) {
			taskDescriptionText.text = quest.visibleLevelDescription;
			// visibleLevel 2 and maxLevel 5 give "Part 2 of 5:".
			taskPartText.text = string.Format("Part {0} of {1}:", quest.visibleLevel, quest.maxLevel);

			// A taskTypeTitle on the quest overrides the default title from the string container.
			if (((StoryQuest)quest).properties.taskTypeTitle != null)
				taskTitleText.text = ((StoryQuest)quest).properties.taskTypeTitle;
			else
				taskTitleText.text = SingletonBehaviour<StringContainerController>.Instance
					.taskStringContainer.GetTaskStrings(quest).taskDefaultTitle;
		}

		var properties = quest.GetProperties();

		if (taskIcon != null) {
			if (properties == null || string.IsNullOrEmpty(properties.assetName)) {
				taskIcon.gameObject.SetActive(false);
			} else {
				taskIcon.gameObject.SetActive(true);
				taskIcon.sprite = questAssetContainer.GetQuestIcon(properties.assetName);
			}
		}

		// Only in this state is the bar set up, and visibleRequiredScore must then be non-null,
		// since .Value is read.
		if (quest.started && quest.rewardsPending == false && quest.completed == false) {
			taskProgressBar.gameObject.SetActive(true);
			taskProgressBar.SetDisplayStyle(ProgressBarDisplayType.PROGRESS_BAR_DISPLAY_INT);
			taskProgressBar.Setup(quest.visibleRequiredScore.Value);
			taskProgressBar.SetProgress(quest.visibleScore);
		}

		taskSubtitleText.text = quest.title;

		if (rewardsExpiryView != null)
			rewardsExpiryView.SetActive(false);

		// The swipe view starts hidden, with scrolling and the page indicator off, and the
		// branches below turn on only what each state needs.
		if (swipeView != null) {
			swipeView.gameObject.SetActive(false);
			swipeViewScrollRect.enabled = false;
			swipeView.pageIndicator.gameObject.SetActive(false);
		}

		// With rewards pending, the view is shown fixed on page 1, with scrolling and the page
		// indicator left off.
		if (quest.rewardsPending) {
			if (swipeView != null) {
				swipeView.gameObject.SetActive(true);
				swipeView.SetCurrentPage(1);
			}

			if (rewardsTitleText != null)
				rewardsTitleText.text = "Quest Complete!";

			if (rewardsExpiryView != null)
				rewardsExpiryView.SetActive(true);
		} else if (quest.started == true) {
			if (swipeView != null) {
				swipeView.gameObject.SetActive(true);

				if (forceUpdate)
					swipeView.SetCurrentPage(0);

				swipeViewScrollRect.enabled = true;
				swipeView.pageIndicator.gameObject.SetActive(true);
			}

			if (rewardsTitleText != null)
				rewardsTitleText.text = "Quest Rewards";
		} else {
			// A quest that has not started keeps the swipe view hidden and resets its page to 0.
			if (swipeView != null)
				swipeView.SetCurrentPage(0);
		}

		SetupDetailWithQuest(quest);
	}

	/// <summary>
	/// The padding takes at least 10 units of width and a flexible weight of 200. SetupRewards puts
	/// one before and one after the cells, so under a layout group the spare row width is shared
	/// between them.
	/// </summary>
	protected virtual GameObject CreateRewardPadding()
	{
		GameObject padding = new GameObject();
		var paddingLayoutElement = padding.AddComponent<LayoutElement>();
		paddingLayoutElement.minWidth = paddingLayoutElement.preferredWidth = 10;
		paddingLayoutElement.flexibleWidth = 200;
		return padding;
	}

	public void Clean()
	{
		AssetStore.Instance.ClearQueriedAssets(this);
		ClearRewardCells();
	}

	protected void ClearRewardCells()
	{
		// Every child goes, the padding objects included.
		foreach (Transform child in rewardsView.transform) {
			GameObject childGameObject = child.gameObject;
			ItemCountController itemCountController = childGameObject.GetComponent<ItemCountController>();

			// This shouldn't have to be the case, but it has to do with Unity issue of
			// OnDestroy being called at the end of the frame of Destroy
			if (itemCountController != null) {
				itemCountController.Clean();
			}

			Destroy(childGameObject);
		}
	}

	protected void SetupRewards(List<Reward> rewards)
	{
		// The row is rebuilt from scratch: expiry hidden, old cells cleared, then padding, the
		// cells and padding again. With a cap of 3, five rewards give 3 cells and two rewards give
		// 2.
		ShowRewardExpiry(null);
		ClearRewardCells();

		GameObject rewardPadding = CreateRewardPadding();
		rewardPadding.transform.SetParent(rewardsView.transform, false);

		int numberCondition;
		if (MAX_REWARDS_TO_SHOW < 0)
			numberCondition = rewards.Count;
		else
			numberCondition = Mathf.Min(MAX_REWARDS_TO_SHOW, rewards.Count);

		for (int i = 0; i < numberCondition; ++i) {
			Reward reward = rewards[i];

			ItemCountController rewardCountController = Instantiate(taskRewardPrefab, rewardsView.transform, false) as ItemCountController;
			rewardCountController.SetupForReward(reward, true);
			// The scale is reset to one so the cell does not take on the scale from its prefab or
			// parent.
			rewardCountController.transform.localScale = Vector3.one;
		}

		rewardPadding = CreateRewardPadding();
		rewardPadding.transform.SetParent(rewardsView.transform, false);
	}

	protected void SetupActions(BaseQuest quest)
	{
		// The actions view stays visible if any present button is active; unassigned buttons add
		// nothing.
		bool actionIsShown = false;

		if (startButton != null) {
			startButton.gameObject.SetActive(quest.startable);
			actionIsShown |= quest.startable;
		}

		if (collectButton != null) {
			collectButton.gameObject.SetActive(quest.rewardsPending);
			actionIsShown |= quest.rewardsPending;
		}

		if (cancelButton != null) {
			cancelButton.gameObject.SetActive(quest.cancellable);
			actionIsShown |= quest.cancellable;
		}

		actionsView.SetActive(actionIsShown);
	}

	protected void SetCharacterIcon(Image iconContainer, BaseQuest quest, Type type)
	{
		if (iconContainer != null)
		{
			string assetName = null;
			// The test uses the generic type argument, not the quest's runtime type, so
			// SetupWithQuest<BaseQuest> with a CityQuest leaves assetName null.
			if (type == typeof(CityQuest))
			{
				CityQuest cityQuest = quest as CityQuest;
				if (cityQuest != null && !string.IsNullOrEmpty(cityQuest.properties.questGiverAsset))
					assetName = cityQuest.properties.questGiverAsset;
			}
			else if (type == typeof(StoryQuest))
			{
				StoryQuest storyQuest = quest as StoryQuest;
				if (storyQuest != null && !string.IsNullOrEmpty(storyQuest.properties.questGiverAsset))
					assetName = storyQuest.properties.questGiverAsset;
			}

			// The load is requested even when assetName is null; the callback then shows the
			// container with the asset's questIcon.
			AssetBundleService.GetStoryCharacterAssetAsync(this, assetName,
				delegate(StoryCharacterAsset loadedAsset)
				{
					OnStoryCharacterAssetLoaded(iconContainer, loadedAsset);
				});
		}
	}

	private void OnStoryCharacterAssetLoaded(Image iconContainer, StoryCharacterAsset loadedAsset)
	{
		iconContainer.gameObject.SetActive(true);
		iconContainer.sprite = loadedAsset.questIcon;
	}

	/// <summary>
	/// Null hides the expiry view. Otherwise it shows "Expires" with the abbreviated time left and
	/// the clock icon while time remains, or "Expired" with the clock and time hidden once it has
	/// run out.
	/// </summary>
	public void ShowRewardExpiry(int? rewardExpiredDate)
	{
		if (rewardsExpiryView == null)
			return;

		if (rewardExpiredDate == null) {
			rewardsExpiryView.SetActive(false);
		} else {
			rewardsExpiryView.SetActive(true);

			TimeSpan timeLeft = Singleton<TimeSyncStore>.Instance.TimeRemained(rewardExpiredDate.Value);
			if (timeLeft.TotalSeconds > 0) {
				rewardsExpiryText.text = "Expires";

				rewardsExpiryTimeText.text = KrakenUtility.FormatAbbreviatedTimeSpan(timeLeft, true, 0);
				rewardsExpiryClockIcon.gameObject.SetActive(true);
				rewardsExpiryTimeText.gameObject.SetActive(true);
			} else {
				rewardsExpiryText.text = "Expired";

				rewardsExpiryClockIcon.gameObject.SetActive(false);
				rewardsExpiryTimeText.gameObject.SetActive(false);
			}
		}
	}

	public virtual void OnViewDetails()
	{
		AudioController.Instance.PlayInterfaceTasksViewDetailsButton();
	}

	public virtual void OnStartQuest()
	{
		AudioController.Instance.PlayInterfaceTasksStartButton();

		// The indicator is stopped in the success callback; on failure the gameObject is handed to
		// the default failure callback.
		ActivityIndicatorController.StartActivityIndicator(gameObject);

		QuestManager.StartQuest(_quest,
			delegate(JObject data)
			{
				ActivityIndicatorController.StopActivityIndicator(gameObject);

				// Passing true rebuilds with forceUpdate, so the swipe view goes back to page 0.
				SetupWithBaseQuest(_quest, true);
			}, KrakenUtility.GetDefaultFailureCallback(gameObject));
	}

	public virtual void OnCancelQuest()
	{
		AudioController.Instance.PlayInterfaceTasksCancelButton();

		ActivityIndicatorController.StartActivityIndicator(gameObject);

		QuestManager.CancelQuest(_quest,
			delegate(JObject data)
			{
				ActivityIndicatorController.StopActivityIndicator(gameObject);

				SetupWithBaseQuest(_quest, true);
			}, KrakenUtility.GetDefaultFailureCallback(gameObject)
			);
	}

	public virtual void OnCollectQuest()
	{
		AudioController.Instance.PlayInterfaceTasksCollectButton();

		// Unlike start and cancel, no activity indicator is started here; success rebuilds the
		// panel with forceUpdate.
		QuestService.CollectQuest(gameObject, _quest, rewardBurstingDriver, delegate
			{
				SetupWithBaseQuest(_quest, true);
			}, delegate(JObject data, string message)
			{
				// The default failure handler is built and called at once with the received data
				// and message.
				KrakenUtility.GetDefaultFailureCallback(gameObject)(data, message);

				// Update quests anyway
				QuestManager.GetQuests(null, KrakenUtility.GetDefaultFailureCallback());
			});
	}
}
