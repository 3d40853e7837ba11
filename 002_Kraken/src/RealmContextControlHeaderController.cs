/*
 * Top row of the realm context menu: owner name and group tag, avatar or biome icon, a gold or
 * grey description line, and mail, pin and share buttons. It is built for the parent's site, march
 * or tile, checked in that order. Setup first resets the buttons and descriptions, then turns
 * elements on for each case. GetAdjustedHeightDiff reports how much height to give back, and the
 * parent uses that value both to shrink the header and to shift the body.
 */
using System;
using System.Linq;
using JALMELIO.Observation;
using UnityEngine;
using UnityEngine.UI;
using JALMELIO;
using Newtonsoft.Json.Linq;
using TMPro;

public class RealmContextControlHeaderController : RealmContextControlItemController
{

    public GradientButton mailButton;
    public RealmPinSiteButtonController pinController;
    public RealmShareSiteButtonController shareController;
    public Image avatarIcon;
    public Image biomeIcon;
    public TMP_Text tagLabel;
    public TMP_Text whiteArialNameLabel;
    public TMP_Text goldCubanoNameLabel;
    public Image mightIcon;
    public TMP_Text goldDescription;
    public TMP_Text greyDescription;

    /// <summary>
    /// Layout minimum height, captured alongside FullHeight; the gap between the two is the part
    /// dropped for a compact header.
    /// </summary>
    public float MinHeight { get; private set; }

    protected override void InitHeight(LayoutElement layoutElement)
    {
        base.InitHeight(layoutElement);
        this.MinHeight = layoutElement.minHeight;
    }

    /// <summary>
    /// Setup always activates this row, so after Setup the first branch applies; the inactive
    /// branch gives back the full height, as the base rule does.
    /// </summary>
    public override float GetAdjustedHeightDiff()
    {
        if (this.gameObject.activeSelf)
        {
            // Tiles that can't be teleported to and wonder sites use the compact header. For
            // example, FullHeight 200 and MinHeight 120 give back 80.
            if (parent.tile != null && !WorldService.CanTeleport(parent.tile.coordinate))
            {
                return (this.FullHeight - this.MinHeight);
            }
            else if (parent.site != null && KrakenUtility.wonderSiteTypes.Contains(parent.site.siteType))
            {
                return (this.FullHeight - this.MinHeight);
            }
            return 0f;
        }
        return this.FullHeight;
    }

    public override void Setup(RealmContextControlController parent)
    {
        InternalSetup(parent);

        this.gameObject.SetActive(true);

        // Resets the buttons so none carry over from the previous selection; each case below turns
        // on only what it needs.
        mailButton.gameObject.SetActive(false);
        pinController.Clean();
        shareController.Clean();

        greyDescription.gameObject.SetActive(false);
        goldDescription.gameObject.SetActive(true);

        if (parent.site != null)
        {
            pinController.Setup(parent.site);

            if (parent.site.siteType == SiteType.USER_CITY)
            {
                // Mail is offered only for cities owned by someone else.
                mailButton.gameObject.SetActive(!parent.site.OwnedByMe);

                SetupAvatarIcon(parent.site);
                biomeIcon.gameObject.SetActive(false);
            }
            else if (KrakenUtility.wonderSiteTypes.Contains(parent.site.siteType))
            {
                avatarIcon.gameObject.SetActive(false);
                biomeIcon.gameObject.SetActive(false);
            }
            else
            {
                // Share is set up here only for ordinary sites; cities and wonder sites get a
                // share button in the coordinate row instead.
                shareController.Setup(parent.site);

                avatarIcon.gameObject.SetActive(false);
                biomeIcon.gameObject.SetActive(false);
            }

            SetupOwnerName(parent.site.name, parent.site);            

            if (parent.site.siteType == SiteType.USER_CITY)
            {
                mightIcon.gameObject.SetActive(true);
                // A city's description is its size, with thousands grouped, shown beside the might
                // icon.
                goldDescription.text = string.Format("{0:n0}", parent.site.size.Value);
            }
            else if (KrakenUtility.wonderSiteTypes.Contains(parent.site.siteType))
            {
                mightIcon.gameObject.SetActive(false);
                // Wonder sites show a fixed grey text in place of the gold line.
                greyDescription.text = "Coming Soon!";
                greyDescription.gameObject.SetActive(true);
                goldDescription.gameObject.SetActive(false);
            }
            else
            {
                mightIcon.gameObject.SetActive(false);
                goldDescription.text = parent.site.CoordinateString;
            }
        }
        else if (parent.march != null)
        {
            mailButton.gameObject.SetActive(!parent.march.OwnedByMe);

            SetupAvatarIcon(parent.march);
            biomeIcon.gameObject.SetActive(false);

            SetupOwnerName(parent.march.ownerUsername, parent.march);

            mightIcon.gameObject.SetActive(false);

            switch (parent.march.marchType)
            {
                case MarchType.USER_OFFENSIVE_STATIC:
                case MarchType.USER_DEFENSIVE:
                case MarchType.USER_GATHERING:
                case MarchType.USER_RALLY_JOIN:                    
                    // Static offensive, defensive, gathering and rally-join marches show their
                    // troop count, plural above one: size 1 gives "1 Troop", 1500 gives "1,500
                    // Troops". Other march types show their action text.
                    goldDescription.text = string.Format("{0:n0} Troop{1}", parent.march.size.Value, parent.march.size.Value > 1ul ? "s" : string.Empty);
                    break;

                default:
                    goldDescription.text = parent.march.action;
                    break;
            }
        }
        else if (parent.tile != null)
        {
            // A tile has no site object, so it is pinned by coordinate and name.
            pinController.Setup(this.parent.contextCoordinate, this.parent.contextName);

            if (WorldService.CanTeleport(parent.tile.coordinate))
            {
                shareController.Setup(this.parent.contextCoordinate, this.parent.contextName);

                avatarIcon.gameObject.SetActive(false);
                biomeIcon.gameObject.SetActive(true);

                var biomeAssetName = AssetStore.GetAssetName(AssetChannel.Biome, "Icon", WorldService.GetBiomeName(parent.tile.coordinate));
                // Requested with the parent as owner, the same object the parent passes to
                // ClearQueriedAssets when disabled.
                AssetStore.Instance.GetAssetAsync(parent, biomeAssetName, (Sprite sprite) =>
                {
                    biomeIcon.sprite = sprite;
                });
            }
            else
            {
                avatarIcon.gameObject.SetActive(false);
                biomeIcon.gameObject.SetActive(false);
            }

            // Passing null hides the tag and selects the white name label.
            SetupOwnerName(parent.tile.displayName, null);            
            mightIcon.gameObject.SetActive(false);
            goldDescription.text = parent.tile.coordinate.ToString();
        }
    }

    private void SetupAvatarIcon(RealmObject target)
    {        
        avatarIcon.gameObject.SetActive(true);
        if (target.OwnedByMe)
        {
            var gameUser = UserStore.Instance.gameUser;
            // Uses the stored avatar id only when avatarType is 1; otherwise it requests 0, with
            // "Default_Avatar" as the fallback name.
            var avatarId = gameUser.avatarType == 1 ? gameUser.avatarId : 0;
            AssetStore.Instance.GetItemAssetAsync(this, avatarId, (Sprite sprite) =>
            {
                avatarIcon.overrideSprite = sprite;
            }, "Default_Avatar");
        }
        else
        {            
            // For objects owned by others, clears the override so the image shows its base sprite.
            avatarIcon.overrideSprite = null;
        }
    }

    private void SetupOwnerName(string name, RealmObject obj)
    {
        if (obj == null || String.IsNullOrEmpty(obj.ownerGroupName))
        {
            tagLabel.gameObject.SetActive(false);
        }
        else
        {
            tagLabel.gameObject.SetActive(true);

            tagLabel.text = string.Format("[{0}]", obj.ownerGroupName);

            var colorAsset = SingletonBehaviour<AssetContainerController>.Instance.colorAsset;
            
            // Colours the tag with the clan colour for objects of the player's own group, and the
            // enemy colour otherwise.
            tagLabel.color = obj.OwnedByMyClan ? colorAsset.troopClan : colorAsset.troopEnemy;
        }

        // Casts objectType to SiteType to test for wonders; wonder names use the gold label.
        if (obj != null && KrakenUtility.wonderSiteTypes.Contains((SiteType)obj.objectType))
        {
            goldCubanoNameLabel.text = name;
            goldCubanoNameLabel.gameObject.SetActive(true);
            whiteArialNameLabel.gameObject.SetActive(false);
        }
        else
        {
            whiteArialNameLabel.text = name;
            goldCubanoNameLabel.gameObject.SetActive(false);
            whiteArialNameLabel.gameObject.SetActive(true);
        }
    }

    public void OnAvatarClicked()
    {
        var obj = parent.contextObject;
        // Requires an owner user id; objects without one ignore the click.
        if (obj != null && obj.ownerUserId.HasValue)
        {
            ProfileService.ProfileLink(obj.ownerUserId.Value);
        }
    }

    #region Button Events
    
    public void OnMailButtonClicked()
    {
        var obj = parent.contextObject;
        if (obj != null && !string.IsNullOrEmpty(obj.ownerUsername) && !obj.OwnedByMe)
        {
            KrakenScreenController.Instance.ShowModal<InboxComposeModalController>(obj.ownerUsername);
        }
        else
        {
            // Objects the player owns get the self-mail message; any other case gets the no-owner
            // message.
            var description = obj.OwnedByMe ? "Cannot mail yourself." : "There's no owner of this object.";
            KrakenScreenController.Instance.ShowAlertModal("Invalid Recipient", description);
        }
    }    

    #endregion
}
