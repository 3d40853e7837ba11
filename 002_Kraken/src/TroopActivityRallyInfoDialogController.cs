/*
 * Shows the details of a rally or a site defence: who started it, its timer and action, the troop
 * totals, and a table of taking-part marches with join, cancel, speed-up and defend buttons. Setup
 * takes the combat activity, either a rally activity or a defended site, and the initiator's
 * march. OnShow then observes those objects and the marches bound for the same destination in
 * RealmStore, and OnHide removes the same observations. Activity and site changes go through
 * OnReinforcementUpdate, which reloads the cached objects and calls
 * OnMarchesToReinforceActivitySiteUpdate; that method rebuilds the march list, totals and button
 * states and reloads the table. The table shows a target row and a header row, plus an optional
 * defend-button row, before the march rows.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using TMPro;
using JALMELIO;
using System.Linq;

/// <summary>
/// Acts as its own table data source and as the expansion-state delegate that the march item cells
/// query.
/// </summary>
public class TroopActivityRallyInfoDialogController : TableViewMarchItemControllerParentBaseController, Tacticsoft.ITableViewDataSource, ITableViewExpansionStateDelegate {
    [Header("Header")]
    public TextMeshProUGUI headerTitle = null;

    [Header("Components")]
    public Image avatar = null;
    public TextMeshProUGUI initiatorName = null;
    public TextMeshProUGUI totalTroopDetail = null;
    public TextMeshProUGUI myTroopDetail = null;
    public TextMeshProUGUI rallyAction = null;
    public TMPTimerDriver timer = null;
    public GameObject timerContainer = null;

    public ButtonStyleController joinButton = null;
    public ButtonStyleController cancelButton = null;
    public ButtonStyleController speedupButton = null;

    public Tacticsoft.TableView tableView;

    [Header("Views")]
    public GameObject marchesView = null;

    [Header("Prefabs")]
    public TableViewMarchItemController marchItemPrefab = null;
    public TroopActivityDialogMarchTargetItemController targetItemPrefab = null;
    public TroopActivityDialogMarchViewTableHeaderController tableHeaderPrefab = null;
    public TroopActivityDialogMarchViewDefendButtonItemController defendButtonPrefab = null;

    /// <summary>
    /// Last known combat activity. It is replaced only when the store still holds the activity, so
    /// its key stays usable for removing observers after the activity is gone.
    /// </summary>
    private Activity originalCombatActivity;

    // if Activity object gets updated, these will get updated too.
    private Activity combatActivity;
    
    private Activity rallyActivity;

    /// <summary>
    /// Set only when the second Setup argument is a Site, which makes this a defence view rather
    /// than a rally view.
    /// </summary>
    private Site defendingSite;

    // True from OnShow to OnHide. A shown dialog that is set up again (BaseScreenController reuses
    // the top dialog without hiding it) is hidden first, so the observers of its old args go.
    private bool shown;

    /// <summary>
    /// Expanded state is keyed by table row index, not by march. Setup and OnPop clear it.
    /// </summary>
    private readonly HashSet<int> ExpandedRows = new HashSet<int>();

    /// <summary>
    /// The two fixed rows above the march rows: row 0 is the target item and row 1 is the table
    /// header.
    /// </summary>
    private const int DEFAULT_ROW_OFFSET = 2;
    /// <summary>
    /// Index of the first march row. With the defend button shown it becomes 3, so 4 marches give 7
    /// rows and row 4 shows marches[1].
    /// </summary>
    private int rowOffset = DEFAULT_ROW_OFFSET;

    // true if user is the attacker.
    private bool isOffensive;

    /// <summary>
    /// Whether the defend-button row is inserted at row 2. The row count and the row mapping both
    /// depend on it.
    /// </summary>
    private bool isDefendButtonActive;
    /// <summary>
    /// Whether the defend button acts, or instead shows the capacity or rally-finished alert.
    /// </summary>
    private bool isDefendButtonActionable;

    // the join march for the player
    private March myJoinedMarch;

    // the first initiator's march.
    private March initiatorMarch;

    // march tracker
    private AbstractTimerTracker marchTracker = null;
    /// <summary>
    /// Replacing the tracker with a different one, or with null, first removes OnTimerStateUpdate
    /// from the old tracker, so a stale tracker cannot drive this dialog's timer callbacks.
    /// </summary>
    private AbstractTimerTracker MarchTracker
    {
        get { return marchTracker; }
        set
        {
            if (marchTracker != null && marchTracker != value)
            {
                marchTracker.RemoveStateObservation(OnTimerStateUpdate);
            }
            marchTracker = value;
        }
    }

    /// <summary>
    /// Expects args as [combat Activity, rally Activity or defended Site, initiator March]. The
    /// casts on args[0] and args[2] throw if the types differ, while args[1] is tested with "as",
    /// so at most one of rallyActivity and defendingSite is set.
    /// </summary>
    public override void Setup(params object[] args)
    {
        if (shown)
        {
            // Removes the observers that were registered for the previous arguments before the
            // fields below are overwritten; otherwise OnHide could no longer find the old keys.
            OnHide();
        }

        // Placeholders stay until the first store callback in OnShow fills the real values.
        initiatorName.text = "Loading...";
        totalTroopDetail.text = "Loading...";
        myTroopDetail.text = "Loading...";
        rallyAction.text = "Loading...";

        // Hide all.
        joinButton.gameObject.SetActive(false);
        cancelButton.gameObject.SetActive(false);
        speedupButton.gameObject.SetActive(false);

        // params check
        if (args.Length < 3)
        {
            JALMELIO.Utility.Logging.LogError("{0}: 3 parameters expected [{1}, {2}, {3}], got {4}", JALMELIO.Utility.Logging.GetLogPrefix(this), "(Activity) combatActivity", "(Activity) reinforceActivity", "(March) initiatorMarch", args.Length);
            return;
        }

        // parse params
        combatActivity = (Activity)args[0];
        // A rally Activity gives a reinforcement view, and a Site gives a defence view. If args[1]
        // is neither, the offensive or defensive branch is chosen later from isOffensive.
        rallyActivity = args[1] as Activity;
        defendingSite = args[1] as Site;
        initiatorMarch = (March)args[2];
        originalCombatActivity = combatActivity;

        if (combatActivity == null)
        {
            Debug.LogError("TroopActivityRallyInfoDialogController - Setup is called with null combat activity. " + combatActivity);
            return;
        }

        // determine if the dialog is for offense.
        isOffensive = combatActivity.OwnedByMeOrMyClan;

        // ExpandedRows is cleared because row indices from the previous arguments would point at
        // other marches.
        tableView.dataSource = this;

        // reset dict.
        ExpandedRows.Clear();
    }

    /// <summary>
    /// Observation mode is picked in a fixed order: rally activity, then defended site, then
    /// offence without a rally activity. OnHide must use the same order so that it removes exactly
    /// these observers.
    /// </summary>
    public override void OnShow()
    {
        shown = true;

        // observing the activities is also observing for site service.

        // observe CombatActivity for changes.
        RealmStore.Instance.activities.ObserveKey(originalCombatActivity.key, OnActivityUpdate);

        if (rallyActivity != null)
        {
            RealmStore.Instance.activities.ObserveKey(rallyActivity.key, OnActivityUpdate);
            RealmKey key = RealmObject.GetObjectKey(rallyActivity.siteObjectType, rallyActivity.siteObjectId);
            RealmStore.Instance.marchesByDestination.ObserveKey(key, OnMarchesToReinforceActivitySiteUpdate);
            // Fills the list at once instead of waiting for the first store change.
            OnMarchesToReinforceActivitySiteUpdate(null, null);
        }
        else if (defendingSite != null)
        {
            RealmKey key = defendingSite.key;
            RealmStore.Instance.sites.ObserveKey(key, OnSiteUpdate);
            RealmStore.Instance.marchesByDestination.ObserveKey(key, OnMarchesToReinforceActivitySiteUpdate);
        }
        else if (isOffensive) // just the combat rally, no reinforcement yet
        {
            // observe marches for changes.
            RealmKey key = RealmObject.GetObjectKey(100, originalCombatActivity.ownerUserId.Value);
            RealmStore.Instance.marchesByDestination.ObserveKey(key, OnMarchesToReinforceActivitySiteUpdate);
            OnMarchesToReinforceActivitySiteUpdate(null, null);
        }
        else // DEFENSE (defenses cannot tap on combat alert if a reinforcement is launched by the player)
        {
            Debug.LogError("Defensive reinforce activity for combat: " + originalCombatActivity.objectId + " does not exist. Should not happen");
        }

        if (initiatorMarch != null)
        {
            RealmStore.Instance.marches.ObserveKey(initiatorMarch.key, OnInitiatorMarchUpdate);
            // Runs the handler once with the march passed in, so the name, action text, speed-up
            // button and timer show immediately.
            OnInitiatorMarchUpdate(null, initiatorMarch);
        }

        // OnActivityUpdate also triggers OnMarchesToReinforceActivitySiteUpdate
        OnActivityUpdate(null, null);
        OnSiteUpdate(null, null);
    }

    public override void OnHide()
    {
        shown = false;
        // Clearing shown first keeps Setup from hiding this dialog twice.
        base.OnHide();

        // stop observing changes.
        RealmStore.Instance.activities.RemoveObservationOnKey(originalCombatActivity.key, OnActivityUpdate);

        if (rallyActivity != null)
        {
            RealmStore.Instance.activities.RemoveObservationOnKey(rallyActivity.key, OnActivityUpdate);
            RealmKey key = RealmObject.GetObjectKey(rallyActivity.siteObjectType, rallyActivity.siteObjectId);
            RealmStore.Instance.marchesByDestination.RemoveObservationOnKey(key, OnMarchesToReinforceActivitySiteUpdate);
        }
        else if (defendingSite != null)
        {
            RealmKey key = defendingSite.key;
            RealmStore.Instance.sites.RemoveObservationOnKey(key, OnSiteUpdate);
            RealmStore.Instance.marchesByDestination.RemoveObservationOnKey(key, OnMarchesToReinforceActivitySiteUpdate);
        }
        else if (isOffensive)
        {
            // Same key as in OnShow, so the observer registered there is the one removed.
            RealmKey key = RealmObject.GetObjectKey(100, originalCombatActivity.ownerUserId.Value);
            RealmStore.Instance.marchesByDestination.RemoveObservationOnKey(key, OnMarchesToReinforceActivitySiteUpdate);
        }

        if (initiatorMarch != null)
        {
            RealmStore.Instance.marches.RemoveObservationOnKey(initiatorMarch.key, OnInitiatorMarchUpdate);
        }

        // Going through the property removes the timer-state observer from the current tracker.
        MarchTracker = null;
        timer.Setup(null);

        // clear all controllers otherwise OnAnimate and OnAnimateMarchItemToggle will callback to deallocated objects.
        marchItemControllers.Clear();
    }

    public override void OnPop()
    {
        // Cleared before the base pop so that a reused dialog starts with every row collapsed.
        ExpandedRows.Clear();

        base.OnPop();
    }

    /// <summary>
    /// Refreshes the header from the initiator's march. A null newMarch means the march has left
    /// the store, so its observation is dropped and the header is emptied; other callers pass the
    /// current initiatorMarch to redraw.
    /// </summary>
    private void OnInitiatorMarchUpdate(March oldMarch, March newMarch)
    {
        // Unity's overloaded equality makes this true once the component has been destroyed. The
        // throw and catch only capture a stack trace, which is sent as debug feedback before the
        // method returns without touching the UI.
        if(this == null)
        {
            try
            {
                throw new Exception(string.Empty);
            }
            catch (Exception e)
            {
                KrakenApplication.Instance.feedbackManager.SendDebugInfo("devUser - TroopActivityRallyInfoDialog - OnInitiatorMarchUpdate - why is this being called? - stacktrace: " + e.StackTrace.ToString());
            }

            return;
        }

        if (newMarch == null && this.initiatorMarch != null)
        {
            RealmStore.Instance.marches.RemoveObservationOnKey(this.initiatorMarch.key, OnInitiatorMarchUpdate);
        }

        this.initiatorMarch = newMarch;

        ColorAssetContainer colorAsset = AssetContainerController.Instance.colorAsset;

        if (initiatorMarch != null)
        {
            // Speed-up is offered only while the march can be sped up and is still heading out.
            speedupButton.gameObject.SetActive(initiatorMarch.speedable && !initiatorMarch.returning);

            initiatorName.text = initiatorMarch.ownerUsername;
            if (!initiatorMarch.OwnedByMyClan)
            {
                // Marches from outside the player's clan get their name recoloured with the clan
                // and other-player text colours.
                initiatorName.text = KrakenUtility.FormatUsernameWithColor(initiatorMarch.ownerUsername,
                                                                           initiatorMarch.ownerGroupId,
                                                                           initiatorMarch.ownerGroupName,
                                                                           initiatorName.color,
                                                                           colorAsset.textClan,
                                                                           colorAsset.textOther);
            }

            // Preparing
            // Marching
            // Action
            rallyAction.text = initiatorMarch.shortAction;

            // Remove timer observations.
            bool containsMarch;
            // Assigning through the property detaches the previous tracker's observer before the
            // new one is set.
            MarchTracker = RealmStore.Instance.GetMarchTracker(initiatorMarch, false, out containsMarch);
            timer.Setup(MarchTracker);

            // The state observer is added only when the store reports that it tracks this march,
            // so a tracker without the march never triggers OnTimerStateUpdate.
            if (containsMarch && MarchTracker != null)
            {
                MarchTracker.ObserveState(OnTimerStateUpdate, false);
            }
        }
        else
        {
            // hide animated items.
            speedupButton.gameObject.SetActive(false);

            // empty texts.
            rallyAction.text = string.Empty;

            // empty timers.
            timer.Setup(null);
        }
    }

    /// <summary>
    /// Both dictionary arguments are ignored; the list is always rebuilt from RealmStore, so
    /// callers pass null to force a refresh.
    /// </summary>
    private void OnMarchesToReinforceActivitySiteUpdate(Dictionary<RealmKey, March> oldMarches, Dictionary<RealmKey, March> newMarches)
    {
        if(this == null)
        {
            try
            {
                throw new Exception(string.Empty);
            }
            catch (Exception e)
            {
                KrakenApplication.Instance.feedbackManager.SendDebugInfo("devUser - TroopActivityRallyInfoDialog - OnMarchesToReinforceActivitySiteUpdate - why is this being called? - stacktrace: " + e.StackTrace.ToString());
            }

            return;
        }

        // The header is redrawn first, so the initiator state matches the list built below.
        OnInitiatorMarchUpdate(null, initiatorMarch);

        // clear the table view array.
        marches.Clear();

        Dictionary<RealmKey, March> _marches = null;
        // Object id that a march's targetActivityId must equal to count as part of this rally or
        // defence; it follows the same branch order as OnShow.
        int combatRallyObjectId = 0;
        RealmKey key = null;

        if (rallyActivity != null) // reinforcing
        {
            key = RealmObject.GetObjectKey(rallyActivity.siteObjectType, rallyActivity.siteObjectId);
            combatRallyObjectId = rallyActivity.objectId;
        }
        else if(defendingSite != null)
        {
            key = defendingSite.key;
            combatRallyObjectId = defendingSite.objectId;
        }
        else if (isOffensive) // offensive , no reinforcement
        {
            key = RealmObject.GetObjectKey(100, originalCombatActivity.ownerUserId.Value);
            combatRallyObjectId = originalCombatActivity.objectId;
        }
        else // DEFENSE (should not happen)
        {
            Debug.LogError("Defensive reinforce activity for combat: " + originalCombatActivity.objectId + " does not exist. Should not happen");
        }

        RealmStore.Instance.marchesByDestination.TryGetValue(key, out _marches);

        isDefendButtonActionable = false;
        myJoinedMarch = null;
        // Looks among the player's own marches for one that takes part in this rally or defence;
        // the join button and the "My Troops" line depend on the result.
        foreach (March march in RealmStore.Instance.userMarches.Values)
        {
            // not returning, target is the same and had targetActivity
            if (!march.returning &&
                march.targetActivityId.GetValueOrDefault() == combatRallyObjectId && march.targetActivityId.HasValue)
            {
                // only one of these should appear, but do this for consistency.
                // 2 conditions are, 1 march participants cannot see the march because it is not at their map, and 2 tower defenses
                if (rallyActivity != null || defendingSite != null || 
                    (isOffensive && (march.marchType == MarchType.USER_RALLY_JOIN && march.atDestination) || march.marchType == MarchType.USER_OFFENSIVE_STATIC))
                {
                    // found user's march.
                    myJoinedMarch = march;
                    // The first match wins; any later matching march is ignored.
                    break;
                }
            }
        }

        if (isOffensive)
        {
            // calculate troops
            // Additional Calculations
            ulong totalTroops = 0;

            if (_marches != null)
            {
                // Counts non-returning rally-join marches aimed at this rally. Without a rally
                // activity, only marches that have arrived are counted.
                foreach (March march in _marches.Values)
                {
                    // Do not show in the list if the march is returning
                    if (march.marchType == MarchType.USER_RALLY_JOIN && !march.returning)
                    {
                        if (rallyActivity != null || march.atDestination)
                        {
                            // Check the target activity id 
                            if (march.targetActivityId.GetValueOrDefault() == combatRallyObjectId && march.targetActivityId.HasValue)
                            {
                                // A march with no size adds 0 to the total but is still listed.
                                totalTroops += (march.size.HasValue) ? (ulong)march.size : 0;

                                marches.Add(march);
                            }
                        }
                    }
                }
            }

            // this is the capacity in the server.
            ulong totalTroopCapacity = originalCombatActivity.capacity.Value;

            // Add initiator
            if (initiatorMarch != null)
            {
                // The initiator is always the last march row, after the joined marches.
                marches.Add(initiatorMarch);

                ulong miniInitTroop = initiatorMarch.size.HasValue ? (ulong)initiatorMarch.size : 0;
                totalTroops += miniInitTroop;
                // The initiator's troops raise both the total and the capacity. Example: joins of
                // 500 and 300, server capacity 2000 and initiator 1000 give a total of 1800 and a
                // capacity of 3000.
                totalTroopCapacity += miniInitTroop;
            }

            // Additional Setup
            totalTroopDetail.text = "Total Troops: "
                                  + KrakenUtility.FormatTroopCount(totalTroops)
                                  + " / "
                                  + KrakenUtility.FormatTroopCount(totalTroopCapacity);

            // Additional Setup
            myTroopDetail.gameObject.SetActive(myJoinedMarch != null);
            if (myJoinedMarch != null)
            {
                myTroopDetail.text = "My Troops: " + KrakenUtility.FormatTroopCount(myJoinedMarch.size.HasValue ? (ulong)myJoinedMarch.size : 0);
            }
        }
        else
        {
            ulong totalTroops = 0;
            if (_marches != null)
            {
                // In the defensive branch, only non-returning defensive marches are listed and
                // summed.
                foreach (March march in _marches.Values)
                {
                    // Do not show in the list if the march is returning
                    if (march.marchType == MarchType.USER_DEFENSIVE && !march.returning)
                    {
                        marches.Add(march);

                        totalTroops +=(march.size.HasValue) ? (ulong)march.size : 0;
                    }
                }
            }

            myTroopDetail.gameObject.SetActive(false);
            // The shown total is the combat activity's own size, not the sum of the listed
            // defensive marches.
            totalTroopDetail.text = "Total Troops: " + KrakenUtility.FormatTroopCount(originalCombatActivity.size.Value);

            // With no defended site the cap is 0, so the defend button can never act.
            ulong maxCapacity = defendingSite != null ? defendingSite.GetAccumulatedComponentSize(RealmComponentType.SITE_REINFORCEMENT_CAP) : 0;

            // Example: a cap of 5000 with 4800 defending troops leaves the button actionable; at
            // 5000 or once the combat activity has left the store it is not.
            isDefendButtonActionable = (totalTroops < maxCapacity) && (combatActivity != null);
        }

        // The defend row appears only in a site defence view, for another player's site, and only
        // while the player has no march in this defence.
        isDefendButtonActive = (defendingSite != null && !isOffensive && !defendingSite.OwnedByMe && myJoinedMarch == null);
        // Reset before the increment, so repeated rebuilds never push the offset past 3.
        rowOffset = DEFAULT_ROW_OFFSET;
        if(isDefendButtonActive)
        {
            rowOffset += 1;
        }
        
        // Join is offered only for another player's joinable rally that the player has not yet
        // joined.
        joinButton.gameObject.SetActive(rallyActivity != null && rallyActivity.AllowJoin && isOffensive && !rallyActivity.OwnedByMe && myJoinedMarch == null);
        // Cancel is offered to the combat activity's owner only until the activity starts;
        // combatActivity is null once the store no longer holds it.
        cancelButton.gameObject.SetActive(combatActivity != null && combatActivity.OwnedByMe && !combatActivity.IsStarted);

        UpdateMarchItemControllerDict();

        // Reloads the table now, or defers it while march items are animating.
        UpdateData();
    }

    /// <summary>
    /// Both arguments are ignored; the handler refreshes all cached objects through
    /// OnReinforcementUpdate.
    /// </summary>
    private void OnActivityUpdate(Activity oldActivity, Activity newActivity)
    {
        if(this == null)
        {
            try
            {
                throw new Exception(string.Empty);
            }
            catch (Exception e)
            {
                KrakenApplication.Instance.feedbackManager.SendDebugInfo("devUser - TroopActivityRallyInfoDialog - OnActivityUpdate - why is this being called? - stacktrace: " + e.StackTrace.ToString());
            }

            return;
        }

        // should we update the combat object too?
        OnReinforcementUpdate();
    }

    /// <summary>
    /// Both arguments are ignored. OnShow also calls this directly, so the defence view is
    /// refreshed even without a store change.
    /// </summary>
    private void OnSiteUpdate(Site oldSite, Site newSite)
    {
        if(this == null)
        {
            try
            {
                throw new Exception(string.Empty);
            }
            catch (Exception e)
            {
                KrakenApplication.Instance.feedbackManager.SendDebugInfo("devUser - TroopActivityRallyInfoDialog - OnSiteUpdate - why is this being called? - stacktrace: " + e.StackTrace.ToString());
            }

            return;
        }

        // should we update the combat object too?
        OnReinforcementUpdate();
    }

    /// <summary>
    /// Reloads the combat activity, rally activity and site from RealmStore by key, then rebuilds
    /// the list.
    /// </summary>
    private void OnReinforcementUpdate()
    {
        if (originalCombatActivity != null)
        {
            // combatActivity becomes null when the store no longer holds the activity. That hides
            // the timer, hides cancel and switches the defend alert to the rally-finished message.
            RealmStore.Instance.activities.TryGetValue(originalCombatActivity.key, out combatActivity);

            if (combatActivity != null)
            {
                // Only a found activity replaces the last known copy, so the original key stays
                // available for OnHide.
                originalCombatActivity = combatActivity;
                timerContainer.SetActive(true);
            }
            else
            {
                timer.Setup(null);
                timerContainer.SetActive(false);
            }
            
            if (rallyActivity != null)
            {
                RealmStore.Instance.activities.TryGetValue(rallyActivity.key, out rallyActivity);
            }

            if (defendingSite != null)
            {
                RealmStore.Instance.sites.TryGetValue(defendingSite.key, out defendingSite);
            }

            if (this == null)
            {
                try
                {
                    throw new Exception(string.Empty);
                }
                catch (Exception e)
                {
                    KrakenApplication.Instance.feedbackManager.SendDebugInfo("devUser - TroopActivityRallyInfoDialog - OnReinforcementUpdate - why is this being called? - stacktrace: " + e.StackTrace.ToString());
                }

                return;
            }

            // Rebuilds the list with the refreshed objects; the null arguments are ignored there.
            OnMarchesToReinforceActivitySiteUpdate(null, null);
        }
        else
        {
            Debug.LogError("devUser - TroopActivityRallyInfoDialog - OnActivityUpdate - originalCombatActivity is null - CAN NOT HAPPEN!!!!!!!!!!!!!!!!WhY!!!");
        }
    }

    /// <summary>
    /// Handles only the finished state of the initiator's march timer; every other state is
    /// ignored.
    /// </summary>
    private void OnTimerStateUpdate(TimerState state)
    {
        if (state == TimerState.STATE_FINISHED)
        {
            MarchTracker = null;
            timer.Setup(null);
            // Interim text; the OnInitiatorMarchUpdate call below replaces it with the march's
            // short action while that march still exists.
            rallyAction.text = "Marching";

            if(this == null)
            {
                try
                {
                    throw new Exception(string.Empty);
                }
                catch (Exception e)
                {
                    KrakenApplication.Instance.feedbackManager.SendDebugInfo("devUser - TroopActivityRallyInfoDialog - OnTimerStateUpdate - why is this being called? - state: " + state.ToString() + " stacktrace: " + e.StackTrace.ToString());
                }

                return;
            }

            // May attach a new tracker when the store tracks a next stage of the march.
            OnInitiatorMarchUpdate(null, initiatorMarch);
        }
    }

    #region ITableViewDataSource

    /// <summary>
    /// The fixed rows plus one row per march. Example: 2 marches with the defend row give 5 rows.
    /// </summary>
    public int GetNumberOfRowsForTableView(Tacticsoft.TableView tableView)
    {
        return marches.Count + rowOffset;
    }

    /// <summary>
    /// Fixed rows take the heights of their prefab rects. March rows use the preferred height, plus
    /// the detail height when the row is expanded and a controller already exists for that march.
    /// </summary>
    public float GetHeightForRowInTableView(Tacticsoft.TableView tableView, int row)
    {
        float height = 0;
        if(row == 0)
        {
            height = (targetItemPrefab.transform as RectTransform).rect.height;
        }
        else if(row == 1)
        {
            height = (tableHeaderPrefab.transform as RectTransform).rect.height;
        }
        else if(isDefendButtonActive && row == 2)
        {
            height = (defendButtonPrefab.transform as RectTransform).rect.height;
        }
        else
        {
            height = marchItemPrefab.layoutElement.preferredHeight;

            if (IsExpanded(row))
            {
                // Clamped at 0 so a row index below rowOffset cannot go negative; this assumes at
                // least one march.
                March march = marches[Mathf.Max(row - rowOffset, 0)];

                TableViewMarchItemController marchItemController = null;
                if (marchItemControllers.TryGetValue(march.objectId, out marchItemController))
                {
                    height += (marchItemController.detailedContentContainer.transform as RectTransform).rect.height;
                }
            }
        }

        return height;
    }

    /// <summary>
    /// Each branch reuses a cell with the prefab's reuse identifier when the table has one, and
    /// otherwise instantiates the prefab under the same name.
    /// </summary>
    public Tacticsoft.TableViewCell GetCellForRowInTableView(Tacticsoft.TableView tableView, int row)
    {
        Tacticsoft.TableViewCell cell = null;
        if(row == 0)
        {
            cell = tableView.GetReusableCell(targetItemPrefab.reuseIdentifier) as TroopActivityDialogMarchTargetItemController;
            
            if (cell == null)
            {
                cell = UnityEngine.Object.Instantiate(targetItemPrefab);
                cell.name = targetItemPrefab.name;
            }

            // The target row shows the combat activity for offence and the defended site for
            // defence.
            if(isOffensive)
            {
                (cell as TroopActivityDialogMarchTargetItemController).SetupOffensive(originalCombatActivity, this);
            }
            else
            {
                (cell as TroopActivityDialogMarchTargetItemController).SetupDefensive(defendingSite, this);
            }
        }
        else if(row == 1)
        {
            cell = tableView.GetReusableCell(tableHeaderPrefab.reuseIdentifier) as TroopActivityDialogMarchViewTableHeaderController;
            
            if (cell == null)
            {
                cell = UnityEngine.Object.Instantiate(tableHeaderPrefab);
                cell.name = tableHeaderPrefab.name;
            }
            
            string header = "Participants";
            if(!isOffensive)
            {
                header = "Currently Defending";
            }

            (cell as TroopActivityDialogMarchViewTableHeaderController).Setup(header);
        }
        else if(isDefendButtonActive && row == 2)
        {
            cell = tableView.GetReusableCell(defendButtonPrefab.reuseIdentifier) as TroopActivityDialogMarchViewDefendButtonItemController;
            
            if (cell == null)
            {
                cell = UnityEngine.Object.Instantiate(defendButtonPrefab);
                cell.name = defendButtonPrefab.name;
            }

            ButtonStyleController defendButton = (cell as TroopActivityDialogMarchViewDefendButtonItemController).defendButton;
            // The button keeps its non-actionable callback, so a tap while blocked explains why.
            defendButton.Actionable = isDefendButtonActionable;
            defendButton.SetUnactionableAction(OnDefendNotActionable);
            
            (cell as TroopActivityDialogMarchViewDefendButtonItemController).Setup(this);
        }
        else
        {
            cell = tableView.GetReusableCell(marchItemPrefab.reuseIdentifier) as TableViewMarchItemController;

            if (cell == null)
            {
                cell = UnityEngine.Object.Instantiate(marchItemPrefab);
                cell.name = marchItemPrefab.name;
            }

            // point to the correct march.
            March march = marches[Mathf.Max(row - rowOffset, 0)];

            // update store at the optimal time.
            if (marchItemControllers.ContainsKey(march.objectId))
            {
                marchItemControllers[march.objectId] = cell as TableViewMarchItemController;
            }
            else
            {
                marchItemControllers.Add(march.objectId, cell as TableViewMarchItemController);
            }

            (cell as TableViewMarchItemController).Setup(march, this, row, IsExpanded(row));
        }

        return cell;
    }

    /// <summary>
    /// Reloading the table while a march item animates would cut the animation short, so the reload
    /// retries every 0.5 seconds until none animates. CancelInvoke folds repeated calls into one
    /// pending retry.
    /// </summary>
    private void UpdateData()
    {
        CancelInvoke("UpdateData");
        // Unity's null check also covers a destroyed table view.
        if (tableView == null)
        {
            return;
        }

        bool isAnimating = false;
        foreach (TableViewMarchItemController marchItemController in marchItemControllers.Values)
        {
            if (marchItemController.IsAnimating())
            {
                isAnimating = true;
                break;
            }
        }

        if (isAnimating)
        {
            Invoke("UpdateData", 0.5f);
        }
        else
        {
            tableView.ReloadData();
        }
    }

    public Tacticsoft.TableView GetTableView()
    {
        return tableView;
    }

    #endregion

    #region ITableViewExpansionStateDelegate

    public bool IsExpanded(int row)
    {
        return ExpandedRows.Contains(row);
    }

    /// <summary>
    /// Adding an existing row or removing a missing one has no effect, because the rows are kept in
    /// a set.
    /// </summary>
    public void SetExpanded(int row, bool expanded)
    {
        if (expanded)
        {
            ExpandedRows.Add(row);
        }
        else
        {
            ExpandedRows.Remove(row);
        }
    }

    #endregion

    #region buttonUI

    /// <summary>
    /// Opens the march setup in activity mode to join the rally, after the pre-march check. A rally
    /// against a player city first goes through the shield confirmation.
    /// </summary>
    public void OnJoinClicked()
    {
        Action action = () =>
        {
            if (KrakenUtility.PreMarchCheck())
            {
                KrakenScreenController.Instance.ShowDialog<SetupMarchDialogController>(SetupMarchDialogController.Mode.ACTIVITY, rallyActivity, MarchType.USER_RALLY_JOIN);
            }
        };

        if (originalCombatActivity.siteSiteType == SiteType.USER_CITY)
        {
            KrakenUtility.ConfirmIfShielded("Rally", action);
        }
        else
        {
            action();
        }
    }

    /// <summary>
    /// Finds the player's static offensive march aimed at this combat activity and recalls it; on
    /// success it stops the activity indicator and closes the dialog.
    /// </summary>
    public void OnCancelClicked()
    {
        March myMarch = null;
        foreach (March march in RealmStore.Instance.userMarches.Values)
        {
            if (march.marchType == MarchType.USER_OFFENSIVE_STATIC && march.targetActivityId.GetValueOrDefault() == originalCombatActivity.objectId && march.targetActivityId.HasValue)
            {
                myMarch = march;
                break;
            }
        }

        if (myMarch != null)
        {
            WorldService.RecallUserMarchCall(this.gameObject,
                                             myMarch,
                                             (data) =>
                                             {
                                                 ActivityIndicatorController.StopActivityIndicator(this.gameObject);
                                                 OnBack();
                                             },
                                             KrakenUtility.GetDefaultFailureCallback(this.gameObject, null, null, false));
        }
        else
        {
            Debug.LogError("Cancel button shouldn't have been shown to you!");
        }
    }

    /// <summary>
    /// Always asks for shield confirmation. The action checks defendingSite again because it may
    /// have been reloaded from the store by the time the user confirms.
    /// </summary>
    public void OnDefendClicked()
    {
        Action action = () =>
        {
            if (defendingSite != null && KrakenUtility.PreMarchCheck())
            {
                KrakenScreenController.Instance.ShowDialog<SetupMarchDialogController>(SetupMarchDialogController.Mode.SITE, defendingSite, MarchType.USER_DEFENSIVE);
            }
        };

        KrakenUtility.ConfirmIfShielded("Defend", action);
    }

    /// <summary>
    /// Speeds up the initiator's march, which the speed-up button tracks. The error log reads
    /// combatActivity, which can be null.
    /// </summary>
    public void OnSpeedupClicked()
    {
        if(initiatorMarch != null)
        {
            SpeedupMarch(initiatorMarch);
        }
        else
        {
            Debug.LogError("devUser - TroopActivityRallyInfoDialogController - OnSpeedupClicked - initiatorMarch for combat: " + combatActivity.objectId + " is null. shouldn't happen");
        }
    }

    /// <summary>
    /// Chooses the message from whether the combat activity still exists; otherwise the block must
    /// come from the reinforcement cap.
    /// </summary>
    private void OnDefendNotActionable()
    {
        string errorTitle = "Capacity Exceeded!";
        string errorBody = "The clan member cannot receive any more reinforcements!";
        if (combatActivity == null)
        {
            errorTitle = "Rally already finished!";
            errorBody = "You cannot defend this user for this rally anymore.";
        }

        KrakenScreenController.Instance.ShowAlertModal(errorTitle, errorBody, null, null, null);
    }

    #endregion

    #region MarchItemMetaData

    private class MarchItemMetaData
    {
        public bool isOpen = false;
        public int row = -1;

        public MarchItemMetaData()
        {

        }
    }

    #endregion
}
