/*
 * Fills one row of the rally info table with a march target: either the player a combat rally is
 * aimed at, or the owner of a site being reinforced together with how full its garrison is.
 * SetupOffensive and SetupDefensive both call the private Setup, which reads marches from
 * RealmStore and colors from the asset container. Setup always starts by showing a loading name
 * and hiding the size box, so a row that matches no branch keeps those placeholders. The site id
 * given to Setup is kept as the profile opened on click.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TroopActivityDialogMarchTargetItemController : Tacticsoft.TableViewCell
{
    public Image blueBackground;
    public Image redBackground;
    public TMPro.TextMeshProUGUI targetName;
    public GameObject defenseSizeContainer;
    public TMPro.TextMeshProUGUI defenseSize;

    /// <summary>
    /// Taken from the site id passed to Setup; on the offensive path that is the activity's site
    /// object id.
    /// </summary>
    int userId;
    TroopActivityRallyInfoDialogController parent;

    void Setup(RealmObject realmObject, TroopActivityRallyInfoDialogController parent,
               ActivityType activityType,
               int siteType, int siteId) {
        this.parent = parent;

        var colorAsset = SingletonBehaviour<AssetContainerController>.Instance.colorAsset;

        targetName.text = "Loading...";
        defenseSizeContainer.gameObject.SetActive(false);

        // A null object returns before userId is written, leaving only the loading placeholders
        // set.
        if (realmObject == null) {
            return;
        }

        userId = siteId;

        // Only combat on site type 100 takes this red branch; combat on other site types changes
        // neither background nor the loading name.
        if (activityType == ActivityType.COMBAT && siteType == 100) {
            blueBackground.gameObject.SetActive(false);
            redBackground.gameObject.SetActive(true);

            var activity = realmObject as Activity;
            March march = null;
            if (RealmStore.Instance.marches.TryGetValue(activity.initiatorMarchKey, out march)) {
                // The name is written only when the initiator march targets this very activity;
                // otherwise Loading... stays.
                if (march.targetActivityId.HasValue && march.targetActivityId == activity.objectId) {
                    string tag;
                    string username;
                    KrakenUtility.SplitTagAndUsername(march.displayTargetName, out tag, out username);
                    targetName.text = KrakenUtility.FormatUsernameWithColor(username, march.targetGroupId, tag,
                        Color.white, colorAsset.textClan, colorAsset.textOther);
                }
            }
            else {
                Debug.LogError("initiator march with key: " + activity.initiatorMarchKey + " for activity: " + realmObject.key + " does not exist. Should not happen");
            }
            defenseSizeContainer.gameObject.SetActive(false);
        }
        else if (activityType == ActivityType.DEFENSIVE_REINFORCE) {
            blueBackground.gameObject.SetActive(true);
            redBackground.gameObject.SetActive(false);

            targetName.text = KrakenUtility.FormatUsernameWithColor(realmObject.ownerUsername, realmObject.ownerGroupId, realmObject.ownerGroupName,
                Color.white, colorAsset.textClan, colorAsset.textOther);
            // Sums the sizes of non-returning USER_DEFENSIVE marches headed to the site, e.g. 300
            // and 200 inbound plus a returning 100 give 500, shown against a capacity of 1000 as
            // "500 / 1000".
            ulong reinforcingSize = 0;
            RealmKey reinforcingSiteKey = RealmObject.GetObjectKey(siteType, siteId);
            Dictionary<RealmKey, March> siteMarches = null;
            RealmStore.Instance.marchesByDestination.TryGetValue(reinforcingSiteKey, out siteMarches);
            if (siteMarches != null) {
                foreach (March march in siteMarches.Values) {
                    if (march.marchType == MarchType.USER_DEFENSIVE && !march.returning) {
                        reinforcingSize += march.size.HasValue ? march.size.Value : 0;
                    }
                }
            }
            else {
                // With no march list the shown size stays 0, and a positive accumulated
                // reinforcement size is logged as inconsistent.
                var size = realmObject.GetAccumulatedComponentSize(RealmComponentType.SITE_REINFORCEMENT_SIZE);
                if (size > 0) {
                    Debug.LogError("reinforcing marches does not exist. if activity.size is > 0 but marches do not exist. it's a bug.");
                }
            }
            var capacity = realmObject.GetAccumulatedComponentSize(RealmComponentType.SITE_REINFORCEMENT_CAP);

            defenseSizeContainer.gameObject.SetActive(true);
            defenseSize.text = reinforcingSize.ToString() + " / " + capacity;
        }
    }

    public void SetupOffensive(Activity activity, TroopActivityRallyInfoDialogController parent) {
        Setup(activity, parent, ActivityType.COMBAT, activity.siteObjectType, activity.siteObjectId);
    }

    public void SetupDefensive(Site site, TroopActivityRallyInfoDialogController parent) {
        Setup(site, parent, ActivityType.DEFENSIVE_REINFORCE, site.objectType, site.objectId);
    }

    public void OnItemClicked() {
        if (userId != 0) {
            ProfileService.ProfileLink(userId);
        }
    }
}
