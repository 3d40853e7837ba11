/*
 * Renders one rally row in the troop activity dialog: who started it, the gathered troop count,
 * the march action with a countdown, the target, and whether the local player has joined. Setup
 * finds the rally's initiator march among the marches heading to the combat site and derives the
 * rest from it and RealmStore. While the cell is enabled it observes that march by key and the
 * march's timer tracker, so the action text and countdown follow updates; OnDisable removes both.
 * The view button opens the rally info dialog with the rally point activity or the defended site
 * found during Setup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TroopActivityDialogRallyItemController : Tacticsoft.TableViewCell
{
    // Top Part
    [Header("Top Part")]
    public Image initiatorAvatarImage;
    public TMPro.TextMeshProUGUI initiatorName;
    public TMPro.TextMeshProUGUI rallyTroopSizeCapacity;
    public Image initiatorFriendlyBackground;
    public Image initiatorEnemyBackground;

    // Middle Part
    [Header("Middle Part")]
    public TMPro.TextMeshProUGUI rallyAction;
    public TMPTimerDriver timer;

    // Bottom Part
    [Header("Bottom Part")]
    public GameObject joinedStateContainer;
    public Image notJoinedImage;
    public Image joinedImage;
    public TMPro.TextMeshProUGUI myJoinedTroopSize;
    public Image targetAvatarImage;
    public TMPro.TextMeshProUGUI targetName;
    public Image targetFriendlyBackground;
    public Image targetEnemyBackground;

    TroopActivityDialogController parent;
    March initiatorMarch;
    Activity combatActivity;
    /// <summary>
    /// Rally point activity, looked up only for rallies owned by me or my clan.
    /// </summary>
    Activity rallyActivity;
    /// <summary>
    /// Defended city, looked up only for rallies by others.
    /// </summary>
    Site defendingSite;

    AbstractTimerTracker marchTracker;
    AbstractTimerTracker MarchTracker {
        get {
            return marchTracker;
        }
        // Replacing or clearing the tracker unsubscribes OnTimerStateUpdate from the old one, so a
        // recycled cell never hears an earlier march's timer.
        set {
            if (marchTracker != null && marchTracker != value) {
                marchTracker.RemoveStateObservation(OnTimerStateUpdate);
            }
            marchTracker = value;
        }
    }

    public void Setup(Activity combatActivity, TroopActivityDialogController parent) {
        initiatorName.text = "Loading...";
        myJoinedTroopSize.text = "Loading...";
        rallyTroopSizeCapacity.text = "Loading...";
        targetName.text = "Loading...";
        rallyAction.text = "Loading...";

        this.combatActivity = combatActivity;
        this.parent = parent;

        initiatorMarch = null;
        Dictionary<RealmKey, March> marches = null;
        // The first rally-initiator march headed to the combat site that targets this activity is
        // taken as the initiator.
        if (RealmStore.Instance.marchesByDestination.TryGetValue(combatActivity.siteKey, out marches)) {
            foreach (March march in marches.Values) {
                if (march.isRallyInitiator && march.targetActivityId.HasValue && march.targetActivityId == combatActivity.objectId) {
                    initiatorMarch = march;
                    break;
                }
            }
        }

        // Without an initiator the row keeps every Loading... text and fills nothing else.
        if (initiatorMarch == null) {
            Debug.LogError("initiatorMarch does not exist for activity: " + combatActivity.key + " Should not happen.");
            return;
        }

        var colorAsset = SingletonBehaviour<AssetContainerController>.Instance.colorAsset;
        var initiatorText = combatActivity.ownerUsername;
        // Clan members' names stay plain; anyone else gets a tag and clan-or-other coloring on top
        // of the label's own color.
        if (!combatActivity.OwnedByMyClan) {
            initiatorText = KrakenUtility.FormatUsernameWithColor(combatActivity.ownerUsername, combatActivity.ownerGroupId, combatActivity.ownerGroupName, initiatorName.color, colorAsset.textClan, colorAsset.textOther);
        }
        var targetText = initiatorMarch.targetName;
        // A null target group counts as not my group, so the target name gets formatted.
        if (initiatorMarch.targetGroupId == null || initiatorMarch.targetGroupId != GroupStore.Instance.groupId) {
            targetText = KrakenUtility.FormatUsernameWithColor(initiatorMarch.targetName, initiatorMarch.targetGroupId, initiatorMarch.targetGroupTag, targetName.color, colorAsset.textClan, colorAsset.textOther);
        }
        initiatorName.text = initiatorText;
        targetName.text = targetText;

        initiatorFriendlyBackground.gameObject.SetActive(combatActivity.OwnedByMyClan || combatActivity.OwnedByMe);
        // Each enemy background is set to the opposite of its friendly one.
        initiatorEnemyBackground.gameObject.SetActive(!initiatorFriendlyBackground.gameObject.activeSelf);
        targetFriendlyBackground.gameObject.SetActive(combatActivity.TargetingMyClan || combatActivity.TargetingMe);
        targetEnemyBackground.gameObject.SetActive(!targetFriendlyBackground.gameObject.activeSelf);

        RealmKey siteKey = null;
        rallyActivity = null;
        defendingSite = null;
        if (combatActivity.OwnedByMeOrMyClan) {
            siteKey = RealmObject.GetObjectKey((int)SiteType.RALLY_POINT, combatActivity.objectId);
            RealmStore.Instance.activities.TryGetValue(siteKey, out rallyActivity);
        }
        else {
            // The target id is preferred, then the initiator's destination site id, then 0.
            var siteId = combatActivity.targetId.HasValue ? combatActivity.targetId.Value :
                         initiatorMarch.destinationSiteObjectId.HasValue ? initiatorMarch.destinationSiteObjectId.Value : 0;
            siteKey = RealmObject.GetObjectKey((int)SiteType.USER_CITY, siteId);
            RealmStore.Instance.sites.TryGetValue(siteKey, out defendingSite);
            if (defendingSite == null) {
                Debug.LogError("TroopActivityDialogRallyItemController - defensive site is null. Should not happen - combatActivityKey: " + combatActivity.key + " siteKey: " + siteKey);
                // Dumps every known activity key to help trace the missing site.
                LogActivities();
            }
        }

        March myJoiningMarch = null;
        // Enemy rallies show the activity's own size; for my side the count starts at 0 and is
        // summed from joining marches below.
        ulong troopSize = !combatActivity.OwnedByMeOrMyClan && combatActivity.size != null ? combatActivity.size.Value : 0;
        var troopSizeCapacity = combatActivity.capacity.HasValue ? combatActivity.capacity.Value : 0;

        if (combatActivity.OwnedByMeOrMyClan) {
            var joiningMarchesSource = initiatorMarch.SourceSiteKey;
            Dictionary<RealmKey, March> marchesSourcedGoingOut = null;
            // Joining marches are found under the initiator's source site key in the
            // by-destination index.
            if (RealmStore.Instance.marchesByDestination.TryGetValue(joiningMarchesSource, out marchesSourcedGoingOut)) {
                foreach (var joiningMarch in marchesSourcedGoingOut.Values) {
                    if (joiningMarch.marchType == MarchType.USER_RALLY_JOIN && joiningMarch.targetActivityId == combatActivity.objectId) {
                        // A join march is counted only when the rally point activity exists or the
                        // march is already in the activity.
                        if (rallyActivity != null || joiningMarch.inActivity) {
                            troopSize += joiningMarch.size.HasValue ? joiningMarch.size.Value : 0;
                            if (joiningMarch.OwnedByMe) {
                                myJoiningMarch = joiningMarch;
                            }
                        }
                    }
                }
            }

            if (initiatorMarch.OwnedByMe) {
                if (myJoiningMarch != null) {
                    Debug.LogError("If you initiated a rally, you aren't supposed to be able to have a rally join march to the rally you initiated. Should not happen. combat instance id: " + combatActivity.objectId + " marchId: " + myJoiningMarch.objectId);
                }
                // The initiator's own march counts as my joined march, replacing any join march
                // found above.
                myJoiningMarch = initiatorMarch;
            }
        }

        if (initiatorMarch.OwnedByMeOrMyClan) {
            var rallyInitiatorSize = initiatorMarch.size.HasValue ? initiatorMarch.size.Value : 0;
            // Both sides include the initiator, e.g. 400 joined, 600 initiator and 2000 capacity
            // show formatted counts of 1000 and 2600.
            rallyTroopSizeCapacity.text = KrakenUtility.FormatTroopCount(troopSize + rallyInitiatorSize) + " / " + KrakenUtility.FormatTroopCount(troopSizeCapacity + rallyInitiatorSize) + " troops";
        }
        else {
            rallyTroopSizeCapacity.text = KrakenUtility.FormatTroopCount(troopSize) + " troops";
        }

        // Fills the action text and timer for the initiator right away.
        OnInitiatorMarchUpdate(null, initiatorMarch);

        joinedStateContainer.SetActive(false);
        // The joined indicator appears only for rallies whose initiator march belongs to my clan.
        if (initiatorMarch.OwnedByMyClan) {
            joinedStateContainer.SetActive(true);
            var joined = myJoiningMarch != null;
            joinedImage.gameObject.SetActive(joined);
            notJoinedImage.gameObject.SetActive(!joined);
            myJoinedTroopSize.gameObject.SetActive(joined);
            if (joined) {
                myJoinedTroopSize.text = "+" + KrakenUtility.FormatTroopCount(myJoiningMarch.size.Value);
            }
        }
    }

    // When an initiator march update happens (aka the rally is starting and marching to the target), update the march state and timer
    void OnInitiatorMarchUpdate(March oldMarch, March newMarch) {
        // A null new march means the march is gone, so its key stops being observed before the
        // field is cleared.
        if (newMarch == null && initiatorMarch != null) {
            RealmStore.Instance.marches.RemoveObservationOnKey(initiatorMarch.key, OnInitiatorMarchUpdate);
        }
        initiatorMarch = newMarch;
        if (initiatorMarch != null) {
            rallyAction.text = initiatorMarch.shortAction;
            bool wasAdded;
            MarchTracker = RealmStore.Instance.GetMarchTracker(initiatorMarch, false, out wasAdded);
            timer.Setup(MarchTracker);
            // State changes are subscribed only when GetMarchTracker reports wasAdded and returned
            // a tracker.
            if (wasAdded && MarchTracker != null) {
                MarchTracker.ObserveState(OnTimerStateUpdate, false);
            }
        }
        else {
            rallyAction.text = string.Empty;
            timer.Setup(null);
        }
    }

    void OnTimerStateUpdate(TimerState state) {
        if (state == TimerState.STATE_FINISHED) {
            // Dropping the finished tracker through the setter unsubscribes this handler; the
            // update that follows then asks for a fresh tracker and action text for the same
            // march.
            MarchTracker = null;
            timer.Setup(null);
            rallyAction.text = "Marching";
            OnInitiatorMarchUpdate(null, initiatorMarch);
        }
    }

    void OnEnable() {
        if (initiatorMarch != null) {
            // Observation lives only while enabled and is paired with the removal in OnDisable.
            RealmStore.Instance.marches.ObserveKey(initiatorMarch.key, OnInitiatorMarchUpdate);
            OnInitiatorMarchUpdate(null, initiatorMarch); // Need to manually update to make sure it's up-to-date
        }
    }

    void OnDisable() {
        if (initiatorMarch != null) {
            RealmStore.Instance.marches.RemoveObservationOnKey(initiatorMarch.key, OnInitiatorMarchUpdate);
        }
        MarchTracker = null;
        timer.Setup(null);
    }

    void LogActivities() {
        // Builds a single line with the count and every key so it goes out as one error entry.
        string values = "size = " + RealmStore.Instance.activities.Count.ToString() + "   ";
        foreach (KeyValuePair<RealmKey, Activity> pair in RealmStore.Instance.activities) {
            RealmKey key = pair.Key;
            Activity value = pair.Value;
            values += key + "   ";
        }
        Debug.LogError(values);
    }

    public void OnViewButtonClicked() {
        // Rallies owned by me or my clan open the info dialog with the rally point; others pass
        // the defended site, which may be null.
        if (combatActivity.OwnedByMeOrMyClan) {
            KrakenScreenController.Instance.ShowDialog<TroopActivityRallyInfoDialogController>(combatActivity,
                                                                                               rallyActivity,
                                                                                               initiatorMarch);
        }
        else {
            KrakenScreenController.Instance.ShowDialog<TroopActivityRallyInfoDialogController>(combatActivity,
                                                                                               defendingSite,
                                                                                               initiatorMarch);

        }
    }

    public void OnTopAvatarClicked() {
        if (combatActivity.ownerUserId.HasValue) {
            ProfileService.ProfileLink(combatActivity.ownerUserId.Value);
        }
    }

    public void OnBottomAvatarClicked() {
        // Only city targets open a profile, using the target id as the user id.
        if (combatActivity.siteSiteType == SiteType.USER_CITY) {
            if (combatActivity.targetId.HasValue) {
                ProfileService.ProfileLink(combatActivity.targetId.Value);
            }
        }
    }
}
