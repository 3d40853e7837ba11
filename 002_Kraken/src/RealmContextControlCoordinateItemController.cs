/*
 * Menu row that shows the biome name and coordinate of a user city or wonder site, with a share
 * button that works only in a group. Every other selection hides the row, so the parent reclaims
 * its height. Sharing sends the coordinate to chat and disables the button until the call answers.
 */
using System;
using System.Linq;
using JALMELIO;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Newtonsoft.Json.Linq;

public class RealmContextControlCoordinateItemController : RealmContextControlItemController
{

    public TMP_Text coordinate;
    public Button shareButton;
    public GameObject shareIcon;

    public override void Setup(RealmContextControlController parent)
    {
        InternalSetup(parent);

        if (parent.site != null &&
            (parent.site.siteType == SiteType.USER_CITY ||
            (KrakenUtility.wonderSiteTypes.Contains(parent.site.siteType))))
        {
            this.gameObject.SetActive(true);

            var coord = parent.site.Coordinate;
            // Formats the biome name, a space, then the coordinate's own string.
            this.coordinate.text = string.Format("{0} {1}", WorldService.GetBiomeName(coord), coord.ToString());
            bool isInGroup = Singleton<GroupStore>.Instance.isInGroup;
            this.shareButton.interactable = isInGroup;
            this.shareIcon.SetActive(isInGroup);
        }
        else
        {
            this.gameObject.SetActive(false);
        }
    }

    public void OnShareButtonClicked()
    {
        var coord = parent.site.Coordinate;
        // Disabled while the request is pending, so it can't be pressed again.
        shareButton.interactable = false;
               
        ChatService.ShareCoordinate(coord.x, coord.y, parent.site.displayName, (data) =>
        {
            // On success the button is re-enabled only if the player is still in a group.
            shareButton.interactable = Singleton<GroupStore>.Instance.isInGroup;
        },
        KrakenUtility.GetDefaultFailureCallback(onFailure:(data, message) =>
        {
            // On failure the button is re-enabled whatever the group state.
            shareButton.interactable = true;
        }));
    }
}
