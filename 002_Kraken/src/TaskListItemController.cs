/*
 * Renders one card of the task list from an ITaskViewAdapter. SetupWithData first drops the
 * previous adapter's and timer's subscriptions and sprites, then starts async theme and character
 * loads and subscribes to timer ticks and progress changes; both of those, and the initial setup,
 * go through UpdateFromData, which hides every optional subview and turns on only the ones for the
 * adapter's current state. The ongoing state fills a tiered progress bar and per-tier callouts.
 * Collecting a single reward level sets the owning dialog's isRewardAnimating until the adapter's
 * callback runs, so SetDialog must be called before any collect.
 */
using System.Linq;
using JALMELIO;
using JALMELIO.Extension;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class TaskListItemController : MonoBehaviour, ITaskListItem
{
	[Header("Theme")]
	public Image frame;
	public Image background;
	public Image banner;

	[Header("Character")]
	public Image character;

	[Header("Title")]
	public TMP_Text title;

	[Header("Badge")]
	public GameObject badgeView;

	[Header("Timer")]
	public GameObject timerView;
	public TMP_Text timerPrefix;
	public TMP_Text timerTime;

	[Header("Expiry Timer (red)")]
	public GameObject expiryTimerView;
	public TMP_Text expiryTimerPrefix;
	public TMP_Text expiryTimerTime;

	[Header("Message")]
	public GameObject messageView;
	public TMP_Text messageText;

	[Header("Progress Bar")]
	public GameObject progressBarView;
	public ProgressBarStyleController progressBar;
	public TMP_Text progressBarLabel;
	public GameObject progressBarCalloutContainer; // where to store prefab instances of callouts
	public CompetitionDetailProgressBarCalloutController progressBarCalloutPrefab; // the callout prefab to instantiate

	[Header("Leaderboard Center Icon")]
	public GameObject leaderboardIconView;
	public Image leaderboardIcon;
	public Image leaderboardIconBackground;

	[Header("Lower Right View")]
	public GameObject lowerRightView;
	public TMP_Text lowerRightTitle;
	public TMP_Text lowerRightMessage;

    [Header("Join Clan View")]
    public GameObject joinClanView;
	public TMP_Text joinClanMessage;
	public Button joinClanButton;

    [Header("Non Participant View")]
    public GameObject nonParticipantView;

    [Header("Collect Button")]
    public GameObject collectView;
    public ButtonStyleController collectButton;
    public CompetitionDetailProgressBarCalloutController collectCallout;
    public RewardBurstingCollectingAnimationControllerDriver rewardBurstingDriver;

    // Data
    private ITaskViewAdapter adapter = null;
    /// <summary>
    /// Kept, like adapter, so that Clean can remove exactly the tick and progress handlers that
    /// SetupWithData added.
    /// </summary>
    private AbstractTimerTracker currentTimer = null;

    // Dialog
    private TaskListDialogController dialog;

    // OPERATIONS

    #region LIFECYCLE
	private void OnDestroy()
    {
        // Removing the handlers here stops the timer or adapter from calling into a card that has
        // been destroyed.
        Clean();
    }

	public GameObject GetGameObject()
	{
		return gameObject;
	}

    public void SetDialog(TaskListDialogController dialog)
    {
        this.dialog = dialog;
    }

	/// <summary>
	/// Re-enables the collect button that OnCollect disables during a single-level collect, so a
	/// card set up with new data never starts out locked.
	/// </summary>
	public void Reset()
	{
		collectButton.Actionable = true;
		collectButton.interactable = true;
	}

	public void Clean()
    {
        // Cleanup old data
        if (currentTimer != null)
        {
            currentTimer.RemoveTickObservation(OnTimerTick);
        }

        if (adapter != null)
        {
            adapter.ProgressUpdated -= OnProgressUpdated;
        }

        // Clear out old sprite references
        frame.sprite = null;
        background.sprite = null;
        banner.sprite = null;
        character.sprite = null;
        leaderboardIcon.sprite = null;
        leaderboardIconBackground.sprite = null;

        // Uses this card as the key, the same owner passed to every AssetBundleService request in
        // this class.
        AssetStore.Instance.ClearQueriedAssets(this);
    }

	public void SetupWithData(ITaskViewAdapter adapter)
	{
        // Reset
        Reset();
        // Must run before this.adapter is replaced, because Clean unsubscribes through the field
        // and would otherwise miss the old adapter.
        Clean();

        // Update with new data
        this.adapter = adapter;
        adapter.ProgressUpdated += OnProgressUpdated;
		
		AssetBundleService.GetQuestThemeAsset(this, adapter.GetThemeAssetName(), theme =>
		{
            // The callback can arrive after later setup; a null theme leaves the sprites as Clean
            // cleared them.
            if (theme != null)
            {
                frame.sprite = theme.frame;
                background.sprite = theme.background;
                banner.sprite = theme.banner;
            }
        });

		AssetBundleService.GetStoryCharacterAssetAsync(this, adapter.GetCharacterAssetName(), characterAsset =>
		{
            if (characterAsset != null)
            {
                character.sprite = characterAsset.questIcon;
            }
        });

		title.text = adapter.GetTitle();
		currentTimer = adapter.GetTimer();
		// Each tick re-runs UpdateFromData as well as rewriting the timer text, so state changes
		// show up without a progress event.
		currentTimer.ObserveTicks(OnTimerTick);

		UpdateFromData();
	}
	#endregion

	private void OnProgressUpdated()
	{
		UpdateFromData();
	}

	private void UpdateFromData()
	{
		badgeView.SetActive(adapter.GetBadgeShown());
		// Every optional view is hidden first so a card that changes state keeps nothing from the
		// previous one; a state with no case shows only the badge.
		timerView.SetActive(false);
		expiryTimerView.SetActive(false);
		messageView.SetActive(false);
		progressBarView.SetActive(false);
		leaderboardIconView.SetActive(false);
		lowerRightView.SetActive(false);
        joinClanView.SetActive(false);
        nonParticipantView.SetActive(false);
        collectView.SetActive(false);
		switch (adapter.GetState())
		{
			case TaskListItemState.UNSTARTED:
				timerView.SetActive(true);
				lowerRightView.SetActive(true);
				lowerRightTitle.text = string.Empty;
				lowerRightMessage.text = "New Quest!";
				break;

			case TaskListItemState.ONGOING:
				timerView.SetActive(true);
				progressBarView.SetActive(true);
				UpdateProgressBar();
				UpdateProgressBarCallouts();
				break;

			case TaskListItemState.ONGOING_LEADERBOARD:
				timerView.SetActive(true);
				lowerRightView.SetActive(true);
				lowerRightTitle.text = "Leaderboard Rank";
				lowerRightMessage.text = adapter.GetUserLeaderboardRank();
				// The icon view was just hidden and is turned back on only if the tier asset
				// loads, so a card without a tier asset name shows no icon.
				if (adapter.GetUserLeaderboardTierAssetName() != null)
				{
					AssetBundleService.GetQuestRewardTierDialogAssetAsync(this, adapter.GetUserLeaderboardTierAssetName(), tierConfig =>
					{
                        if (tierConfig != null)
                        {
                            leaderboardIconView.SetActive(true);
                            leaderboardIcon.sprite = tierConfig.rewardPanelDisplayIcon;
                            leaderboardIconBackground.sprite = tierConfig.background;
						}
                    });
				}
				break;

			case TaskListItemState.COLLECTABLE:
				TaskViewRewardTier level = adapter.GetCollectableLevel();

				// While the event still has time left the reward name is shown; after the end the
				// red expiry timer appears instead, and OnTimerTick fills its text.
				if (adapter.GetTimeToEnd().TotalSeconds > 0)
				{
					messageView.SetActive(true);
					messageText.text = level.rewardName;
				}
				else
				{
					expiryTimerView.SetActive(true);
				}

				collectView.SetActive(true);
				AssetBundleService.GetQuestRewardTierDialogAssetAsync(this, level.assetName, tierConfig => 
                {
                    if (tierConfig != null)
                    {
					    collectCallout.SetImage(true, tierConfig.calloutIcon);
					}
				});
				break;

            case TaskListItemState.LOCKED:
                nonParticipantView.SetActive(true);
                break;

            case TaskListItemState.LOCKED_JOIN_CLAN:
                joinClanView.SetActive(true);
                joinClanButton.gameObject.SetActive(true);
                // A user who already has a group id gets no button, only the message for the next
                // event.
                if (GroupStore.Instance.groupId.HasValue)
                {
                    // Make it sound less like a button to declare participation in an open event.
                    joinClanButton.gameObject.SetActive(false);
                    joinClanMessage.text = "You will be part of the next clan event!";
                }
                else
                {
                    joinClanMessage.text = "Join a clan before the event starts to participate.";
                }
                break;
        }
    }
    private void UpdateProgressBar()
    {
        // The bar is split into equal sections, one per reward tier, whatever the gap between
        // thresholds.
        progressBar.SetDisplayStyle(ProgressBarDisplayType.PROGRESS_BAR_DISPLAY_INT);
        progressBar.Setup(adapter.GetProgressBarMax());

        var currentBase = 0f; // lower bound of reward tier
        var currentRatio = 1f; // percent of the way through reward tier interval, but defaults to 100% reward filled

        var userProgress = adapter.GetUserProgress();
        var rewardTiers = adapter.GetFixedRewardTiers();
        var index = 0;
        // Walks the tiers in the order the adapter returns them, with each thresholdMin as the
        // upper bound of its section and the previous one as the lower bound.
        foreach (var rewardTier in rewardTiers)
        {
            var currentMax = rewardTier.thresholdMin; // upper bound of reward tier

            if (userProgress <= currentMax)
            {
                // We found us
                // Get progress within tier (rewardTiers are inclusive at top bracket. E.g., if we have 100/200/300 tiers, then
                // a user at 200 is at 100/100 of the second tier, not 0/100 of the third tier.)
                currentRatio = ((float)userProgress - currentBase) / (currentMax - currentBase);
                // Example with thresholds 100/200/300 and 150 points: the first tier fails, so
                // base becomes 100 and index 1; the second gives (150-100)/(200-100) = 0.5.
                break;
            }

            // Next tier
            currentBase = currentMax;
            index++;
        }

        // Calculate total progress
        var sectionMax = 1f / rewardTiers.Count; // full progress height for this section (e.g., 20/40/60/80/100 div into 5 sections)
        // Continuing the example: (1/3) * (1 + 0.5) = 0.5 of the bar.
        progressBar.SetProgressNormalized(sectionMax * (index + currentRatio));

        // Show raw progress number underneath
        progressBarLabel.text = KrakenUtility.FormatDecimal(userProgress) + " PTS";
	}

	public void UpdateProgressBarCallouts()
	{
		// Callouts are rebuilt from scratch on every call, and UpdateFromData calls this on each
		// tick while ongoing.
		foreach (Transform child in progressBarCalloutContainer.transform)
		{
			Destroy(child.gameObject);
		}

		var progressBarWidth = progressBarCalloutContainer.GetComponent<RectTransform>().rect.width;
		// The sprite's left and right nine-slice borders, in pixels, are converted to units and
		// scaled by 100 before being taken as a fraction of the bar's width.
		var barBorderLeft = progressBar.progressBar.sprite.border.x * 100f / progressBar.progressBar.sprite.pixelsPerUnit;
		var barBorderRight = progressBar.progressBar.sprite.border.z * 100f / progressBar.progressBar.sprite.pixelsPerUnit;
		var barBorderTotalNormalized = (barBorderLeft + barBorderRight) / ((progressBar.transform as RectTransform).rect.size.x);

		// Without a prefab, the error is logged and reported and the old callouts stay destroyed
		// with none created.
		if (progressBarCalloutPrefab == null)
		{
			Debug.LogError("Timer issue debug - Progress bar callout prefab is null.  WHY???");
			Debug.LogError("Is it REALLY null? " + ReferenceEquals(progressBarCalloutPrefab, null));
			KrakenApplication.Instance.feedbackManager.SendDebugInfo("Progress bar callout prefab is null.  Current timer is null? " + (currentTimer == null) + " REALLY null? " + ReferenceEquals(progressBarCalloutPrefab, null));
			return;
		}

		// Positions use each threshold's rank in ascending order, not the order the tiers come in;
		// equal thresholds share one rank because IndexOf returns the first match.
		var sortedValues = adapter.GetFixedRewardTiers().Select(o => o.thresholdMin).ToList();
		var userScore = adapter.GetUserProgress();
		sortedValues.Sort();
		foreach (var rewardTier in adapter.GetFixedRewardTiers())
		{
			// Setup data offset
			var index = sortedValues.IndexOf(rewardTier.thresholdMin);
			var xMin = (float)(index + 1) / (float)sortedValues.Count;
			// Example with 4 tiers and a border fraction of 0.1: the second-lowest tier gets 2/4 =
			// 0.5, then 0.1 + 0.5 * 0.9 = 0.55.
			xMin = barBorderTotalNormalized + (xMin * (1f - barBorderTotalNormalized));

			var calloutGameObject = Instantiate(progressBarCalloutPrefab, new Vector3(0f, 0f, 0f), Quaternion.identity) as CompetitionDetailProgressBarCalloutController;
			var rectTransform = calloutGameObject.GetComponent<RectTransform>();
			rectTransform.anchorMin = new Vector2(xMin, 0f);
			rectTransform.anchorMax = new Vector2(xMin, 0f);

			AssetBundleService.GetQuestRewardTierDialogAssetAsync(this, rewardTier.assetName, tierConfig =>
            {
                if (tierConfig != null)
                {
                    // The first argument is true once the user's score has reached this tier's
                    // threshold.
                    calloutGameObject.SetImage(userScore >= rewardTier.thresholdMin, tierConfig.calloutIcon);
				}
            }, sendRequestImmediately: false);

			// Passing false keeps the anchors set above relative to the container instead of
			// holding the world position.
			calloutGameObject.transform.SetParent(progressBarCalloutContainer.transform, false);
		}
	}

	private void OnTimerTick()
	{
		UpdateFromData();

		// Before the start the timer counts to the start; a collectable card counts to reward
		// expiry in the red timer; any other state counts to the end.
		if (currentTimer.State == TimerState.BEFORE_NEXT)
		{
			timerPrefix.text = "Starts in";
			timerTime.text = KrakenUtility.FormatAbbreviatedTimeSpan(adapter.GetTimeToStart(), truncateSingleUnit: true, minUnitWidth: 0);
		}
		else if (adapter.GetState() == TaskListItemState.COLLECTABLE)
		{
			expiryTimerPrefix.text = "Rewards expire in";
			expiryTimerTime.text = KrakenUtility.FormatAbbreviatedTimeSpan(adapter.GetTimeToExpiry(), truncateSingleUnit: true, minUnitWidth: 0);
		}
		else
		{
			timerPrefix.text = "Ends in";
			timerTime.text = KrakenUtility.FormatAbbreviatedTimeSpan(adapter.GetTimeToEnd(), truncateSingleUnit: true, minUnitWidth: 0);
		}
	}

    // Join clan buttons
    public void OnFindClan()
    {
        KrakenScreenController.Instance.ShowDialog<ClanJoinDialogController>();
    }
    
    // Collect rewards
    public void OnCollect()
    {
        var levels = adapter.GetNumCollectableLevels();
        // With several levels the collect runs without touching the dialog or the button.
        if (levels > 1)
        {
            // just animate, no dialogs
            adapter.Collect(rewardBurstingDriver, () => { });
        }
        else
        {
            // While this is true the dialog only marks list rebuilds as pending; setting it back
            // to false in the callback runs any rebuild that was held back.
            dialog.isRewardAnimating = true;
            collectButton.Actionable = false;
            collectButton.interactable = false;
            adapter.Collect(rewardBurstingDriver, () =>
            {
                if (dialog != null)
                {
                    dialog.isRewardAnimating = false;
                }
                if (collectButton != null)
                {
                    collectButton.Actionable = true;
                    collectButton.interactable = true;
                }
                // The card may be destroyed before the callback runs; Unity's null comparison on a
                // destroyed component skips the refresh then.
                if (this != null)
                {
                    UpdateFromData();
                }
            });
        }
    }

    // View Details
    public void OnViewDetails()
    {
        // Tapping a collectable card collects instead of opening details.
        if (adapter.GetState() == TaskListItemState.COLLECTABLE)
        {
            OnCollect();
        }
        else
        {
            adapter.ViewDetails();
        }
    }
}
