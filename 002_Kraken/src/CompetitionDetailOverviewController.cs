/*
 * Fills a reusable table cell that summarizes one competition: a themed header, the title, a
 * countdown line, the list of point-earning actions, one callout per reward tier placed along a
 * progress bar, and the bar's fill for the user's score. UpdateWithInfo calls Clean first, stores
 * its three inputs, asks for theme and tier assets asynchronously, and subscribes OnTimerTick to
 * the competition's timer tracker. Clean destroys the callouts, clears the asset queries owned by
 * this cell and drops the timer subscription. StoreForReuse nulls the stored inputs before
 * cleaning, so OnEnable rebuilds only a cell that still holds data. The static GetHeight lets the
 * table size a row without an instance.
 */
using JALMELIO;
using System.Collections.Generic;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class CompetitionDetailOverviewController : Tacticsoft.TableViewCell
{
	/// <summary>
	/// Floor for GetHeight: with no actions, 290 is raised to 325, and one action also gives 290 +
	/// 35 = 325, so rows grow only from the second action on.
	/// </summary>
	public const float MIN_PANEL_HEIGHT    = 325;
    public const float BASE_PANEL_HEIGHT   = 290;
    public const float BASE_ACTION_LIST_HEIGHT = 95;
    public const float ACTION_ITEM_HEIGHT = 35;

    [Header("Header frame")]
	[SerializeField] public Image headerFrame;
	[SerializeField] public Image headerBackground;
	[SerializeField] public Image titleBanner;

	[Header("Title and Timer")]
	[SerializeField] public TMP_Text title;
	[SerializeField] public TMP_Text timerPrefix;
	[SerializeField] public TMP_Text timerTime;

	[Header("Action List")]
	[SerializeField] public GameObject actionListContainer;
	[SerializeField] public VerticalLayoutGroup actionList;
	[SerializeField] public CompetitionDetailInfoActionItem actionListItemPrefab;

	[Header("Progress Bar")]
	[SerializeField] public GameObject progressBarView;
	[SerializeField] public ProgressBarStyleController progressBar;
	[SerializeField] public GameObject progressBarCallouts;
	[SerializeField] public CompetitionDetailProgressBarCalloutController progressBarCalloutPrefab;
	[SerializeField] public Text progressBarText;

	private CompetitionInstance competitionInstance;
	private UserCompetition competitionProgress;
	/// <summary>
	/// Kept so Clean can remove the same OnTimerTick observation that UpdateWithInfo added.
	/// </summary>
	private AbstractTimerTracker timer;
	private List<CompetitionReward> fixedTiers;

	public void UpdateWithInfo(CompetitionInstance competitionInstance, UserCompetition competitionProgress, List<CompetitionReward> fixedTiers)
	{
        // Clearing first keeps repeated calls, such as from OnEnable, from stacking timer
        // observations, callouts and asset queries.
        Clean();

		this.competitionInstance = competitionInstance;
		this.competitionProgress = competitionProgress;
        this.fixedTiers = fixedTiers;

        // load the theme frame
        AssetBundleService.GetQuestThemeAsset(this, competitionInstance.competition.properties.themeAsset, (theme) => 
        {
            // The callback may run after this method returns; a null theme leaves the header
            // sprites as they were.
            if (theme != null) 
            {
                headerFrame.sprite = theme.frame;
                headerBackground.sprite = theme.background;
                titleBanner.sprite = theme.banner;
            }
        });

        // update main stuff
        title.text = competitionInstance.competition.title;
        timer = SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(TimerType.COMPETITION, competitionInstance.instanceId);
        timer.ObserveTicks(OnTimerTick);

        // update action triggers
        var actionsDescription = competitionInstance.competition.properties.actionsDescription;

        foreach (Transform item in actionList.transform)
        {
            Destroy(item.gameObject);
        }

        if (actionsDescription != null)
        {
            // Sorts the list held by the competition's properties in place, using the element
            // type's own comparison.
            actionsDescription.Sort();

            foreach (var action in actionsDescription)
            {
                var actionItem = Instantiate(actionListItemPrefab, actionList.transform, false) as CompetitionDetailInfoActionItem;
                actionItem.UpdateWithInfo(action.description, action.points);
                actionItem.transform.SetParent(actionList.transform, false);
            }
        }

        // update callouts
        var progressBarWidth = progressBarCallouts.GetComponent<RectTransform>().rect.width;
        // Border widths in sprite pixels are divided by pixelsPerUnit and scaled by 100; e.g. left
        // and right borders of 20 px at 100 ppu give 20 + 20, and on a 400-wide bar paddingRatio
        // is 40 / 400 = 0.1.
        var progressBarPaddingLeft = progressBar.progressBar.sprite.border.x * 100 / progressBar.progressBar.sprite.pixelsPerUnit;
        var progressBarPaddingRight = progressBar.progressBar.sprite.border.z * 100 / progressBar.progressBar.sprite.pixelsPerUnit;

        // share of the bar taken by the side borders (which won't scale). this lets us just position the point callouts along the middle component
        var paddingRatio = (progressBarPaddingLeft + progressBarPaddingRight) / (progressBar.transform as RectTransform).rect.size.x;

        // sorted point thresholds of the reward tiers
        var pointThresholdOrder = fixedTiers.Select(o => o.thresholdMin).ToList();
        // With equal thresholdMin values, IndexOf returns the first match, so those tiers get the
        // same index and overlapping callouts.
        pointThresholdOrder.Sort();

        foreach (var rewardTier in fixedTiers)
        {
            int index = pointThresholdOrder.IndexOf(rewardTier.thresholdMin);

            // adjust the starting point so the first callout is at the min progress bar width
            var position = (float)(index + 1) / pointThresholdOrder.Count;
            // Maps rank into the stretchable middle: with 4 tiers and paddingRatio 0.1, index 0
            // gives 0.25 -> 0.1 + 0.25 * 0.9 = 0.325, and the highest tier lands at 1.0.
            position = paddingRatio + (position * (1 - paddingRatio));

            var calloutGameObject = Instantiate(progressBarCalloutPrefab, new Vector3(0, 0, 0), Quaternion.identity) as CompetitionDetailProgressBarCalloutController;
            var calloutRect = calloutGameObject.GetComponent<RectTransform>();
            // Equal min and max anchors pin the callout to a single point along the container's
            // bottom edge.
            calloutRect.anchorMin = new Vector2(position, 0);
            calloutRect.anchorMax = new Vector2(position, 0);
            AssetBundleService.GetQuestRewardTierDialogAssetAsync(this, rewardTier.properties.assetName, (tierConfig) =>
            {
                // Marks the tier completed once the score reaches its thresholdMin; a null tier
                // config leaves the callout image unset.
                if (tierConfig != null)
                    calloutGameObject.SetImage(competitionProgress.score >= rewardTier.thresholdMin, tierConfig.calloutIcon);
            });

            calloutGameObject.transform.SetParent(progressBarCallouts.transform, false);
        } // end foreach

        // update total progress
        var lastPoint = 0;
        var localProgress = 1f;

        // Finds the first threshold at or above the score and the fraction of that segment
        // reached; thresholds 100, 300, 600 with score 200 stop at i = 1 with (200 - 100) / (300 -
        // 100) = 0.5. A score above every threshold ends with i equal to the count and
        // localProgress still 1.
        int i = 0;
        for (i = 0; i < pointThresholdOrder.Count; i++)
        {
            var currentPoint = pointThresholdOrder[i];

            if (competitionProgress.score <= currentPoint)
            {
                localProgress = (float)(competitionProgress.score - lastPoint) / (currentPoint - lastPoint);
                break;
            }

            lastPoint = currentPoint;
        }

        // use globalProgress to fill to the next callout
        var globalProgress = 1f / pointThresholdOrder.Count;
        // Each segment is an equal share of the bar: in the example, (1 + 0.5) / 3 = 0.5; a score
        // of exactly 100 gives (0 + 1) / 3.
        progressBar.SetProgressNormalized(globalProgress * (i + localProgress));
        progressBarText.text = KrakenUtility.FormatDecimal(competitionProgress.score) + " PTS";
    }

    /// <summary>
    /// Depends only on the action count: 3 actions give 290 + 3 * 35 = 395; missing properties or
    /// descriptions count as 0 and give 325.
    /// </summary>
    public static float GetHeight(CompetitionInstance competitionInstance)
    {
        var actionTriggerCount = 0;

        if (competitionInstance.competition.properties != null && competitionInstance.competition.properties.actionsDescription != null)
        {
            actionTriggerCount = competitionInstance.competition.properties.actionsDescription.Count;
        }

        var height = Mathf.Max(BASE_PANEL_HEIGHT + (actionTriggerCount * ACTION_ITEM_HEIGHT), MIN_PANEL_HEIGHT);

        return height;
    }

    public override void Clean () 
    {
        // destroy existing callouts
        foreach (Transform child in progressBarCallouts.transform)
        {
            // Action list items are not removed here; UpdateWithInfo destroys them before adding
            // new ones.
            Destroy(child.gameObject);
        }

        AssetStore.Instance.ClearQueriedAssets(this);

        if (timer != null)
        {
            timer.RemoveTickObservation(OnTimerTick);
            timer = null;
        }

        base.Clean();
	}

    void OnEnable()
    {
        // Rebuilds on re-activation only while all three inputs are stored; StoreForReuse clears
        // them for recycled cells.
        if (competitionInstance != null && competitionProgress != null && fixedTiers != null)
        {
            UpdateWithInfo(competitionInstance, competitionProgress, fixedTiers);
        }
    }

    public override void StoreForReuse ()
    {
        base.StoreForReuse ();
        competitionInstance = null;
        competitionProgress = null;
        fixedTiers = null;
        Clean ();
    }

    void OnTimerTick()
    {
        // The first matching case wins: not started, then rewards still pending, then running,
        // then ended; the progress bar is hidden only before the start.
        bool visibleProgress = true;

        if (!competitionInstance.started)
        {
            timerPrefix.text = "Starts in";
            timerTime.text = KrakenUtility.FormatAbbreviatedTimeSpan(competitionInstance.timeToStart());

            visibleProgress = false;
        }
        else if (competitionProgress != null && competitionInstance.HasRewardsPending(competitionProgress))
        {
            // Pending rewards take precedence over the completed check, so an ended competition
            // with uncollected rewards shows its expiry countdown.
            timerPrefix.text = "Rewards expire in";
            timerTime.text = KrakenUtility.FormatAbbreviatedTimeSpan(competitionInstance.timeToExpire());
        }
        else if (!competitionInstance.completed)
        {
            timerPrefix.text = "Ends in";
            timerTime.text = KrakenUtility.FormatAbbreviatedTimeSpan(competitionInstance.timeToEnd());
        }
        else
        {
            timerPrefix.text = "Ended";
            timerTime.text = KrakenUtility.TimestampToTimeSince(competitionInstance.progressionEndDate);
        }

        progressBarView.SetActive(visibleProgress);
    }
}
