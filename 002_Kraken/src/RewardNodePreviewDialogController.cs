/*
 * Previews one resource site on the realm map. Setup takes a single Site, fills the title, biome,
 * banner, resource icon and reward grid once, and stores the site. While the dialog is enabled
 * after a completed Setup, it observes the store for that site's key and for activities. Each
 * change re-reads the site, looks up the ongoing gathering activity, and SetupActivityThings
 * rebuilds the progress bars, occupier info, action buttons and research requirement for the
 * current state. While an activity exists, a timer tick observation recomputes the gathered and
 * remaining amounts. OnPop returns the pooled reward items and clears isSetup, so a later OnEnable
 * subscribes nothing until Setup runs again.
 */
using System.Collections.Generic;
using JALMELIO.Utility;
using JALMELIO.Observation;
using JALMELIO.Extension;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;

public class RewardNodePreviewDialogController : KrakenDialogController
{
    [Header("Title")]
    public TMP_Text title;

	[Header("Scroll View")]
	public ScrollRect scrollView;

    [Header("Banner")]
	public Image banner;
	public GameObject ProgressesContainer;
	public TextMeshProUGUI biomeName;

    [Header("Gathered Amount")]
    public GameObject gatheredAmountContainer;
    public ProgressBarStyleController gatheredAmountProgressBar;

    [Header("Remaining Amount")]
    public GameObject remainingAmountContainer;
    public ProgressBarStyleController remainingAmountProgressBar;
    public Image resourceIcon;

    [Header("Gathering Time")]
    public GameObject gatheringTimeContainer;
    public ProgressBarTimerDriver gatheringTimeProgressBar;

    [Header("Occupier Info")]
    public GameObject occupierInfoContainer;
    public TMP_Text occupierName;

    [Header("Rewards")]
    public LayoutElement rewardContainer;
    public GridLayoutGroup rewardGridView;
    public ObjectPool rewardItemPool;
    /// <summary>
    /// Pooled reward entries placed in the grid by SetupRewards; Clean destroys each and empties
    /// the list so a reused dialog does not keep old entries.
    /// </summary>
    private List<RewardGenericUIController> rewardItems = new List<RewardGenericUIController>();

	[Header("Footer")]
	public TMP_Text requirementText;
    public GameObject marchTimeContainer;
    public TMP_Text marchTimeText;
	public ButtonStyleController attackButton;
	public ButtonStyleController scoutButton;
	public ButtonStyleController gatherButton;
	public ButtonStyleController recallButton;

    [Header("Supporting Controllers")]
    public RealmPinSiteButtonController pinController;
    public RealmShareSiteButtonController shareController;

    /// <summary>
    /// The store's current copy of the previewed site. OnSiteUpdate replaces it with the store's
    /// value for the same key, or null when the key is gone, which closes the dialog.
    /// </summary>
    private Site site;
    /// <summary>
    /// Ongoing gathering activity on this site, or null; OnActivitiesUpdate compares the old and
    /// new values by reference to decide whether to rebuild.
    /// </summary>
    private Activity gatheringActivity;
    /// <summary>
    /// Built in Setup so SetupActivityThings can hide and reset all four buttons before showing the
    /// ones the current state needs.
    /// </summary>
    private ButtonStyleController[] buttons;

    /// <summary>
    /// True only between a Setup that reached its end and the next OnPop; OnEnable subscribes to
    /// the store only while it is true.
    /// </summary>
    private bool isSetup = false;
    
    public override void Setup(params object[] args)
	{
        // Placeholder text and hidden sections come first, so the dialog still shows a loading
        // state when Setup returns early on wrong arguments or a missing resource node.
        title.text = "Loading...";
        biomeName.text = "Loading...";

        ProgressesContainer.SetActive(false);
        occupierInfoContainer.SetActive(false);
        rewardContainer.gameObject.SetActive(false);
        requirementText.gameObject.SetActive(false);
        marchTimeContainer.gameObject.SetActive(false);
        
        if (args.Length != 1)
        {
			Logging.LogError("{0}: 1 parameter expected [(Site) site], got {1}", Logging.GetLogPrefix(this), args.Length);
            return;
        }

        // The as cast yields null when the argument is not a Site.
        site = args[0] as Site;

        // A site without resource node data cannot be drawn. The log says whether a level was set
        // (the id that was looked up) or not, then the player is asked to restart under an action
        // name such as "reward_node_missing_" + objectType + "_" + objectId.
        if (site.resourceNode == null)
        {
            if (site.level.HasValue)
            {
                Logging.LogError("{0}: Reward Node with id {1} not found in tech tree.", Logging.GetLogPrefix(this), site.level.Value);
            }
            else
            {
                Logging.LogError("{0}: site {1}, {2} does not have level set.", Logging.GetLogPrefix(this), site.objectType, site.objectId);
            }
            string actionName = "reward_node_missing_" + site.objectType + "_" + site.objectId;
            KrakenUtility.PromptToRestartGame(actionName, "Could not find information about this reward node. Please restart the game!", "Whoops!", null);
            return;
        }

        // Order here does not matter to the loop in SetupActivityThings, which maps each button to
        // a march type by identity.
        buttons = new ButtonStyleController[]
        {
            attackButton,
            scoutButton,
            gatherButton,
            recallButton
        };

        SetupOverview();
        SetupRewards();

        ProgressesContainer.SetActive(true);
        // The full node amount is the remaining bar's maximum; SetupActivityThings later sets its
        // current value.
        remainingAmountProgressBar.Setup(site.resourceNode.amount);

        // Attack and scout always show the research alert when not actionable; gather's handler
        // depends on the state, so SetupActivityThings sets it there instead.
        attackButton.SetUnactionableAction(OnAttackNotActionable);
        scoutButton.SetUnactionableAction(OnScoutNotActionable);

        if (site != null)
        {
            if (pinController != null)
            {
                pinController.Setup(site);
            }
            if (shareController != null)
            {
                shareController.Setup(site);
            }
        }

        // Set last, so an early return leaves it false and OnEnable will not subscribe with
        // half-filled fields.
        isSetup = true;
    }

    public override void OnPush()
    {
        base.OnPush();

        // A normalized vertical position of 1 is the top of the ScrollRect, so each push starts
        // scrolled to the top.
        scrollView.verticalNormalizedPosition = 1f;
    }

    public override void OnPop()
    {
        Clean();

        // isSetup is cleared after the base pop handling, so a later OnEnable skips subscriptions
        // until Setup runs again.
        base.OnPop();

        isSetup = false;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // The two direct calls apply the current store state at once instead of waiting for the
        // next change notification.
        if (isSetup)
        {
            if (site != null)
            {
                Singleton<RealmStore>.Instance.sites.ObserveKey(site.key, OnSiteUpdate);
            }
            Singleton<RealmStore>.Instance.activities.Observe(OnActivitiesUpdate);
            
            // OnSiteUpdate ignores both arguments and re-reads the site from the store by its key.
            OnSiteUpdate(site, site);
            OnActivitiesUpdate();
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        // All three subscriptions are dropped so a hidden dialog stops reacting; the tick
        // observation is removed even when it was never added.
        Singleton<RealmStore>.Instance.activities.RemoveObservation(OnActivitiesUpdate);
        RemoveSiteObservation();
        SingletonBehaviour<TimerTrackingController>.Instance.RemoveTickObservation(UpdateNonTimerProgresses);
    }

    /// <summary>
    /// The observation is removed before the lookup and re-added after it because TryGetValue may
    /// replace site, and sets it to null when the key is missing, in which case nothing is re-added
    /// and the dialog is hidden.
    /// </summary>
    private void OnSiteUpdate(Site oldSite, Site newSite)
    {
        RemoveSiteObservation();
        if (site != null)
        {
            Singleton<RealmStore>.Instance.sites.TryGetValue(site.key, out site);
        }
        AddSiteObservation();

        if (site == null)
        {
            KrakenScreenController.Instance.HideDialog();
        }
        else
        {
            // Unity's overloaded == reports a destroyed component as null. This branch therefore
            // catches a callback reaching a destroyed dialog, and throwing and catching only
            // captures a stack trace for the debug report instead of touching destroyed UI.
            if (this == null)
            {
                //Breadcrumb
                try
                {
                    throw new System.Exception();
                }
                catch (System.Exception ex)
                {
                    KrakenApplication.Instance.feedbackManager.SendDebugInfo("devUser - RewardNodePreviewDialogController - OnSiteUpdate - why is this being called? - stacktrace: " + ex.StackTrace.ToString());
                }
            }
            else
            {
                SetupActivityThings();
            }
        }
    }

    private void AddSiteObservation()
    {
        if (site != null)
        {
            Singleton<RealmStore>.Instance.sites.ObserveKey(site.key, OnSiteUpdate);
        }
    }

    private void RemoveSiteObservation()
    {
        if (site != null)
        {
            Singleton<RealmStore>.Instance.sites.RemoveObservationOnKey(site.key, OnSiteUpdate);
        }
    }

    private void OnActivitiesUpdate()
    {
        // The rebuild runs only when the activity reference changes, for example from null to an
        // activity when a gathering march arrives, so unrelated activity updates leave the UI
        // alone.
        Activity oldGatheringActivity = gatheringActivity;
        if (site != null)
        {
            gatheringActivity = Singleton<RealmStore>.Instance.GetOngoingGatheringActivity(site.key, true);

            if (oldGatheringActivity != gatheringActivity)
            {
                if (this == null)
                {
                    //Breadcrumb
                    try
                    {
                        throw new System.Exception();
                    }
                    catch (System.Exception ex)
                    {
                        KrakenApplication.Instance.feedbackManager.SendDebugInfo("devUser - RewardNodePreviewDialogController - OnActivitiesUpdate - why is this being called? - stacktrace: " + ex.StackTrace.ToString());
                    }
                }
                else
                {
                    SetupActivityThings();
                }
            }
        }
    }

    private void Clean()
    {
        foreach (RewardGenericUIController rewardItem in rewardItems)
        {
            rewardItem.Destroy();
        }
        rewardItems.Clear();
    }

	/// <summary>
	/// The banner is cleared before the async load so the previous site's sprite is not shown
	/// meanwhile. Both callbacks ignore a null sprite, leaving the banner empty and the icon
	/// unchanged.
	/// </summary>
	private void SetupOverview()
	{
		title.text = site.resourceNode.name;
        biomeName.text = WorldService.GetBiomeName(site.x, site.y);
        banner.overrideSprite = null;
        assetStore.GetAssetAsync<Sprite>(this, AssetStore.GetAssetName(AssetChannel.BattleReport, site.resourceNode.displayedPreviewBannerAsset), (sprite) =>
        {
            if (sprite != null)
            {
                banner.overrideSprite = sprite;
            }
        });

        assetStore.GetRewardIconAssetAsync(this, site.resourceNode.RewardType, site.resourceNode.rewardId, SizeVarientSprite.Size.SMALL, (sprite) =>
        {
            if (sprite != null)
            {
                resourceIcon.sprite = sprite;
            }
        });
    }

    private void SetupRewards()
    {
        List<RewardDescription> rewardDescriptions = site.resourceNode.rewardDescriptions;
        // Each description gets one pooled item parented to the grid and tracked in rewardItems;
        // with no descriptions the section stays hidden.
        if (site != null && site.resourceNode != null && site.resourceNode.rewardDescriptions != null && site.resourceNode.rewardDescriptions.Count > 0)
        {
            Transform rewardGridViewTransform = rewardGridView.transform;
            RectTransform rewardGridViewRT = rewardGridView.GetComponent<RectTransform>();
            foreach (RewardDescription rewardDescription in rewardDescriptions)
            {
                RewardGenericUIController reward = rewardItemPool.GetObject().GetComponent<RewardGenericUIController>();
                reward.SetUp(rewardDescription, false, false);
                reward.transform.SetParent(rewardGridViewTransform);
                rewardItems.Add(reward);
            }
            // The container is sized to the grid's height for the item count plus its insets, e.g.
            // height 300, offsetMax.y -20 and offsetMin.y 10 give 300 + 20 + 10 = 330.
            rewardContainer.minHeight = rewardGridView.GetHeight(rewardDescriptions.Count) - rewardGridViewRT.offsetMax.y + rewardGridViewRT.offsetMin.y;
            rewardContainer.gameObject.SetActive(true);
        }
        else
        {
            rewardContainer.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Rebuilds the state-dependent UI from scratch: drop the tick observation, hide every section
    /// and button, then show what fits the ownership case and apply the research check.
    /// </summary>
    private void SetupActivityThings()
    {
        // Same destroyed-object breadcrumb as in OnSiteUpdate; returning here avoids touching
        // destroyed UI.
        if (this == null)
        {
            //Breadcrumb
            try
            {
                throw new System.Exception();
            }
            catch (System.Exception ex)
            {
                KrakenApplication.Instance.feedbackManager.SendDebugInfo("devUser - RewardNodePreviewDialogController - SetupActivityThings - why is this being called? - stacktrace: " + ex.StackTrace.ToString());
            }
            return;
        }

        SingletonBehaviour<TimerTrackingController>.Instance.RemoveTickObservation(UpdateNonTimerProgresses);
        if (site != null)
        {
            requirementText.gameObject.SetActive(false);
            marchTimeContainer.SetActive(false);
            gatheredAmountContainer.SetActive(false);
            remainingAmountContainer.SetActive(false);
            gatheringTimeContainer.SetActive(false);
            occupierInfoContainer.SetActive(false);

            foreach (ButtonStyleController button in buttons)
            {
                button.gameObject.SetActive(false);
                // Recall maps to the gathering march type like gather; each button's
                // interactability comes from CanMarch for the site's coordinates.
                MarchType marchType = MarchType.NONE;
                if (button == attackButton)
                {
                    marchType = MarchType.USER_OFFENSIVE_STATIC;
                }
                else if (button == scoutButton)
                {
                    marchType = MarchType.USER_SCOUTING;
                }
                else if (button == gatherButton)
                {
                    marchType = MarchType.USER_GATHERING;
                }
                else if (button == recallButton)
                {
                    marchType = MarchType.USER_GATHERING;
                }
                button.interactable = WorldService.CanMarch(site.x, site.y, marchType);
                button.Actionable = true;
            }
            // Recall stays interactable regardless of the CanMarch result.
            recallButton.interactable = true;

            // No activity: gather plus the remaining bar at the site size, 0 when size is unset.
            // Own activity: gathered, remaining and time bars plus recall. Clan member's: gather
            // shown but not actionable. Anyone else's: attack and scout.
            if (gatheringActivity == null)
            {
                gatherButton.gameObject.SetActive(true);
                remainingAmountContainer.SetActive(true);
                UpdateRemainingAmountProgress(site.size.GetValueOrDefault());
            }
            else
            {
                occupierInfoContainer.SetActive(true);
                ColorAssetContainer colorAsset = SingletonBehaviour<AssetContainerController>.Instance.colorAsset;
                occupierName.text = KrakenUtility.FormatUsernameWithColor(gatheringActivity.ownerUsername, gatheringActivity.ownerGroupId, gatheringActivity.ownerGroupName, Color.white, colorAsset.textClan, colorAsset.textOther);
                if (gatheringActivity.OwnedByMe)
                {
                    gatheredAmountContainer.SetActive(true);
                    remainingAmountContainer.SetActive(true);
                    SetupGatheringTimeProgress();
                    recallButton.gameObject.SetActive(true);
                }
                else if (gatheringActivity.OwnedByMyClan)
                {
                    remainingAmountContainer.SetActive(true);
                    gatherButton.gameObject.SetActive(true);
                    // The research check below may replace this handler again, so the research
                    // message wins when both conditions hold.
                    gatherButton.SetUnactionableAction(OnGatherNotActionableDueToClanMember);
                    gatherButton.Actionable = false;
                }
                else
                {
                    remainingAmountContainer.SetActive(true);
                    attackButton.gameObject.SetActive(true);
                    scoutButton.gameObject.SetActive(true);
                }
                // The tick observation exists only while an activity does; it was removed at the
                // top of this method.
                SingletonBehaviour<TimerTrackingController>.Instance.ObserveTicks(UpdateNonTimerProgresses);
                UpdateNonTimerProgresses();
            }

            // Jewel nodes query the gathering level in a jewel-specific context and name the jewel
            // attribute in the message; other nodes use no context and the general key.
            AttributeContext attributeContext = AttributeContext.NONE;
            AttributeKey attributeKey = AttributeKey.GATHERING_LEVEL_ADDITION;
            if (site.resourceNode != null && site.resourceNode.RewardType == Reward.Type.JEWEL)
            {
                attributeContext = GatheringUtility.GetAttributeContext(site.resourceNode.RewardType, site.resourceNode.rewardId);
                attributeKey = AttributeKey.JEWEL_GATHERING_LEVEL_ADDITION;
            }
            int gatheringLevel = (int)Singleton<AttributeStore>.Instance.Query(AttributeType.GATHERING_LEVEL, context: attributeContext);
            bool requirementsPass = true;
            string marchDisabledReason = string.Empty;
            // For example, gathering level 3 against node level 5 fails and yields "Research
            // <attribute name> 5"; equal or higher passes.
            if (site.resourceNode != null && gatheringLevel < site.resourceNode.level)
            {
                requirementsPass = false;
                AttributeStringContainer attributeStrings = AssetStore.Instance.GetAttributeStrings(this);
                if (attributeStrings == null)
                {
                    // When the strings are missing, the reason stays empty but the requirement
                    // still fails.
                    KrakenApplication.Instance.feedbackManager.SendDebugInfo("devUser - RewardNodePreviewDialogController - attributeStrings is null. WTF? - Let's see if you can be null.");
                }
                else
                {
                    AttributeRenderOptions attributeRenderOptions = attributeStrings.GetAttributeRenderOptions(attributeKey);
                    marchDisabledReason = "Research " + attributeRenderOptions.name + " " + site.resourceNode.level;
                }
            }

            // A failed requirement blocks attack, scout and gather and shows its reason; a pass
            // shows the march time instead, so the two footers never appear together.
            if (requirementsPass == false)
            {
                requirementText.text = marchDisabledReason;
                requirementText.gameObject.SetActive(true);
                attackButton.Actionable = false;
                scoutButton.Actionable = false;
                gatherButton.SetUnactionableAction(OnGatherNotActionableDueToRequirement);
                gatherButton.Actionable = false;
            }
            else
            {
                marchTimeText.text = KrakenUtility.GetMarchTimeToSite(site.x, site.y);
                marchTimeContainer.gameObject.SetActive(true);
            }
        }
    }

    private void SetupGatheringTimeProgress()
    {
        if (gatheringActivity != null)
        {
            // The activity type is mapped to its timer type, and the tracker for that timer and
            // activity id drives the time bar.
            TimerType associatedTimerType = TimerTrackingController.activityToTimer[gatheringActivity.activityType];
            AbstractTimerTracker tracker = SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(associatedTimerType, gatheringActivity.objectId);
            gatheringTimeProgressBar.Setup(tracker);
            gatheringTimeContainer.SetActive(true);
        }
    }

    private void UpdateGatheredAmountProgress(float remainingResource)
    {
        // The maximum is the site size minus the activity size, clamped at 0, and the progress is
        // the site size minus what remains. For example, size 1000, activity size 200 and 600
        // remaining give a maximum of 800 and a progress of 400.
        if (gatheredAmountContainer.activeSelf && gatheringActivity != null && site != null)
        {
            float totalGathererCapacity = site.size.GetValueOrDefault();
            float totalResource = Mathf.Max(totalGathererCapacity - gatheringActivity.size.GetValueOrDefault(), 0f);
            gatheredAmountProgressBar.Setup(totalResource);
            gatheredAmountProgressBar.SetProgress(totalGathererCapacity - remainingResource);
        }
    }

    private void UpdateRemainingAmountProgress(float remainingResource)
    {
        if (remainingAmountContainer.activeSelf)
        {
            remainingAmountProgressBar.SetProgress(remainingResource);
        }
    }

    private void UpdateNonTimerProgresses()
    {
        if (gatheringActivity != null && site != null)
        {
            // Called on every tick while an activity exists; the current node amount is rounded
            // up, e.g. 599.2 becomes 600, and fed to both bars, each of which checks its own
            // container's visibility.
            float previewedAmount = Mathf.Ceil(GatheringUtility.GetCurrentNodeAmount(gatheringActivity, site.size.GetValueOrDefault()));
            UpdateGatheredAmountProgress(previewedAmount);
            UpdateRemainingAmountProgress(previewedAmount);
        }
    }

    public void OnOccupierAvatarClicked()
    {
        // Only a known owner id opens a profile.
        if (gatheringActivity != null && gatheringActivity.ownerUserId.HasValue)
        {
            ProfileService.ProfileLink(gatheringActivity.ownerUserId.Value);
        }
    }

    public void OnAttackButtonClicked()
    {
        // The spawning check runs first; the hero and pre-march checks run inside the action
        // handed to ConfirmIfShielded, so they happen only once that step lets the action run.
        if (site != null && KrakenUtility.CheckSpawningState(site))
        {
            System.Action attack = () =>
            {
                if (KrakenUtility.CheckMarchHero() && KrakenUtility.PreMarchCheck())
                {
                    KrakenScreenController.Instance.ShowDialog<SetupMarchDialogController>(new object[] { SetupMarchDialogController.Mode.SITE, site, MarchType.USER_OFFENSIVE_STATIC });
                }
            };
            KrakenUtility.ConfirmIfShielded("Attack", attack);
        }
    }

    public void OnScoutButtonClicked()
    {
        // No local checks here; the call gets this gameObject and the site.
        WorldService.SendUserScoutingMarchCall(gameObject, site, true);
    }

    /// <summary>
    /// Runs the checks at once with no confirmation step. An own gathering march already heading to
    /// this site shows an alert instead of opening a second march setup.
    /// </summary>
    public void OnGatherButtonClicked()
    {
        if (site != null && KrakenUtility.CheckSpawningState(site))
        {
            System.Action gather = () =>
            {
                March exisingMarch = null;
                Dictionary<RealmKey, March> marchesOnThisNode = Singleton<RealmStore>.Instance.marchesByDestination.GetValueOrDefault(site.key);
                if (marchesOnThisNode != null)
                {
                    foreach (March march in marchesOnThisNode.Values)
                    {
                        if (march.marchType == MarchType.USER_GATHERING && march.OwnedByMe)
                        {
                            exisingMarch = march;
                            break;
                        }
                    }
                }

                if (exisingMarch != null)
                {
                    KrakenScreenController.Instance.ShowAlertModal("March Exists", string.Format("You've already sent a gathering march towards {0} at X: {1} Y: {2}", site.name, site.x, site.y));
                }
                else if (KrakenUtility.CheckMarchHero() && KrakenUtility.PreMarchCheck())
                {
                    KrakenScreenController.Instance.ShowDialog<SetupMarchDialogController>(new object[] { SetupMarchDialogController.Mode.SITE, site, MarchType.USER_GATHERING });
                }
            };
            gather.Invoke();
        }
    }

    public void OnRecallButtonClicked()
    {
        if (gatheringActivity != null && gatheringActivity.OwnedByMe)
        {
            // The march is found by type and the activity id it targets; on success RecallSuccess
            // closes the dialog.
            March myMarch = Singleton<RealmStore>.Instance.GetUserMarchWithTargetActivity(MarchType.USER_GATHERING, gatheringActivity.objectId);
            if (myMarch != null)
            {
                WorldService.RecallUserMarchCall(gameObject, myMarch, RecallSuccess, KrakenUtility.GetDefaultFailureCallback(gameObject));
            }
            else
            {
                // With the activity present but no march found, every user activity is dumped to
                // both the log and the debug report for diagnosis.
                string realmStoreUserActivitiesDebug = string.Empty;
                foreach (var item in Singleton<RealmStore>.Instance.userActivities.Values)
                {
                    realmStoreUserActivitiesDebug += item.ToDebugString() + "\n";
                }
                Debug.LogError("devUser - " + name + " - OnRecallButtonClicked - my ongoing gathering activity exists but march for this activity does not exist - realmStoreUserActivities: " + realmStoreUserActivitiesDebug + " my ongoing gathering activity: " + gatheringActivity.objectId);
                KrakenApplication.Instance.feedbackManager.SendDebugInfo("devUser - " + name + " - OnRecallButtonClicked - my ongoing gathering activity exists but march for this activity does not exist - realmStoreUserActivities: " + realmStoreUserActivitiesDebug + " my ongoing gathering activity: " + gatheringActivity.objectId);
            }
        }
        else
        {
            Debug.LogError("devUser - RewardNodePreviewDialogController - OnRecallButtonClicked - gathering activity is null or not owned by me when recall button is showing - SHOULD NOT HAPPEN");
        }
    }

    public void RecallSuccess(JObject data)
    {
        // The activity indicator for this gameObject is stopped before the dialog closes.
        ActivityIndicatorController.StopActivityIndicator(gameObject);
        KrakenScreenController.Instance.HideDialog();
    }

    /// <summary>
    /// These research alerts reuse requirementText.text, which holds the reason set in
    /// SetupActivityThings.
    /// </summary>
    public void OnAttackNotActionable()
    {
        KrakenScreenController.Instance.ShowAlertModal("Research Required!", requirementText.text);
    }

    public void OnScoutNotActionable()
    {
        KrakenScreenController.Instance.ShowAlertModal("Research Required!", requirementText.text);
    }

    public void OnGatherNotActionableDueToRequirement()
    {
        KrakenScreenController.Instance.ShowAlertModal("Research Required!", requirementText.text);
    }

    public void OnGatherNotActionableDueToClanMember()
    {
        KrakenScreenController.Instance.ShowAlertModal("Cannot Gather!", "Your clan member is gathering");
    }
}
