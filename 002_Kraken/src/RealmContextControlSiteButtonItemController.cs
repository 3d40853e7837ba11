/*
 * Drives the row of action buttons shown in the realm context menu for whatever the parent
 * controller has selected. Setup first hides every button, then shows a subset chosen from the
 * parent's site or tile. Your own city gets shield and enter, with a live shield timer. A clan
 * member's city gets gifting and defend. Any other user's city gets scout (with its gold cost),
 * rally and attack. A bare tile gets teleport. Each click handler reads parent.site or parent.tile
 * when it runs, re-checks march preconditions, then opens a dialog or modal or calls a service.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using DG.Tweening;

public class RealmContextControlSiteButtonItemController : RealmContextControlItemController
{
    public GradientButton teleportButton;
    public GradientButton shieldButton;
    public GradientButton enterButton;
    public GradientButton giftingButton;
    public GradientButton defendButton;
    public GradientButton scoutButton;
    public GradientButton rallyButton;
    public GradientButton attackButton;
    public TMPTimerDriver shieldTextDriver;
    
    public GameObject scoutButtonContainer;
    public GameObject scoutCostContainer;
    public Image scoutCostIcon;
    public TMPro.TMP_Text scoutCostLabel;

    public override void Setup(RealmContextControlController parent)
    {
        // Buttons start hidden so that only the branch matching the current selection turns its
        // own buttons back on; reusing the item for a new selection leaves nothing stale visible.
        InternalSetup(parent);
        // Disable all buttons.
        foreach (GradientButton button in new GradientButton[]
        {
            teleportButton,
            shieldButton,
            enterButton,
            giftingButton,
            defendButton,
            scoutButton,
            rallyButton,
            attackButton,
        })
        {
            button.gameObject.SetActive(false);
        }

        scoutButtonContainer.SetActive(false);
        // Clears any previous timer binding before the own-city branch may rebind it to the
        // shield-expiry tracker.
        shieldTextDriver.Setup(null, null);

        // Only user cities get the site branch; a non-city site with a non-null tile falls through
        // to the teleport branch below.
        if (parent.site != null && parent.site.siteType == SiteType.USER_CITY)
        {
            gameObject.SetActive(true);
            bool shielded = parent.site.isShielded;
            if (parent.site.OwnedByMe)
            {
                shieldButton.gameObject.SetActive(true);
                enterButton.gameObject.SetActive(true);
                
                var tracker = SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(TimerType.SHIELD_EXPIRY, UserStore.Instance.gameUser.userId);
                shieldTextDriver.Setup(tracker, null);
            }
            else if (parent.site.OwnedByMyClan)
            {
                giftingButton.gameObject.SetActive(true);
                giftingButton.Actionable = WorldService.CanMarch(parent.site.x, parent.site.y, MarchType.USER_RESOURCE);

                defendButton.gameObject.SetActive(true);
                defendButton.Actionable = WorldService.CanMarch(parent.site.x, parent.site.y, MarchType.USER_DEFENSIVE);
            }
            else
            {
                // Only other users' sites get scouting.
                scoutButtonContainer.SetActive(true);
                scoutButton.gameObject.SetActive(true);
                // Scout, rally and attack are shown but not actionable while the target city is
                // shielded, even when CanMarch allows the march.
                scoutButton.Actionable = WorldService.CanMarch(parent.site.x, parent.site.y, MarchType.USER_SCOUTING) && !shielded;
                
                int scoutCost = Singleton<ConfigStore>.Instance.GetScoutCost(parent.site);
                SetupScoutCost(ExtendedResourceType.GOLD, scoutCost);
                
                rallyButton.gameObject.SetActive(true);
                rallyButton.Actionable = WorldService.CanMarch(parent.site.x, parent.site.y, MarchType.USER_OFFENSIVE_STATIC) && !shielded;

                attackButton.gameObject.SetActive(true);
                // Attack checks the same march type as rally, so both buttons are always
                // actionable together.
                attackButton.Actionable = WorldService.CanMarch(parent.site.x, parent.site.y, MarchType.USER_OFFENSIVE_STATIC) && !shielded;
            }
        }
        else if (parent.tile != null)
        {
            gameObject.SetActive(true);
            teleportButton.gameObject.SetActive(true);
            teleportButton.Actionable = WorldService.CanTeleport(parent.tile.coordinate);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the scouting price next to the scout button, or hides the price when it is zero or
    /// negative. GOLD is shown with the JEWEL reward icon; any other type is mapped through
    /// ToBaseType to a RESOURCE icon id. Setup only ever passes GOLD.
    /// </summary>
    private void SetupScoutCost(ExtendedResourceType resType, int cost)
    {
        if (cost <= 0)
        {
            scoutCostContainer.SetActive(false);
            return;
        }

        scoutCostContainer.SetActive(true);
        Sprite icon = null;
        if (resType == ExtendedResourceType.GOLD)
        {
            icon = AssetStore.Instance.GetRewardIconAsset(parent, Reward.Type.JEWEL, 1, SizeVarientSprite.Size.LARGE);
        } else
        {
            icon = AssetStore.Instance.GetRewardIconAsset(parent, Reward.Type.RESOURCE, (int) resType.ToBaseType(), SizeVarientSprite.Size.LARGE);
        }
        // Update Label.
        scoutCostIcon.sprite = icon;
        scoutCostLabel.text = KrakenUtility.FormatDecimal((long) cost, true, true);
    }

    public void OnTeleportButtonClicked()
    {
        if (parent.tile == null)
        {
            return;
        }

        // Hands the teleport service the result of Copy() rather than the tile's own coordinate
        // object.
        RealmCoordinate coordinates = parent.tile.coordinate.Copy();
        InventoryService.TeleportLink(coordinates);
    }
    
    public void OnShieldButtonClicked()
    {
        Action shield = () =>
        {
            InventoryService.ShieldLink();
        };
        // A reinforced user gets a confirmation first, and the shield call runs only through the
        // modal's callback; otherwise it runs at once.
        if (WorldService.IsUserReinforced())
        {
            KrakenScreenController.Instance.ShowConfirmationModal("Shield?", "Shield will return all defensive troops in your city that are sent by other players. Continue?", null, shield);
        }
        else
        {
            shield();
        }
    }

    public void OnEnterButtonClicked()
    {
        // The realm menu is hidden before navigating away to the city view.
        KrakenScreenController.Instance.HideRealmMenu();
        SingletonBehaviour<NavigationController>.Instance.NavigateToCity();
    }

    public void OnGiftingButtonClicked()
    {
        // Guarding (can't trust that the button is disabled correctly).
        if (parent.site == null)
        {
            return;
        }

        // Checks run in order, and each failure shows its own alert: first march slots, then the
        // resource-sending attribute, which must be above zero.
        if (!KrakenUtility.PreMarchCheck())
        {
            KrakenScreenController.Instance.ShowAlertModal("Ooops", "You don't have any march slots available!");
            return;
        }

        if (Singleton<AttributeStore>.Instance.Query(AttributeType.RESOURCE_SENDING_CAP) <= 0)
        {
            KrakenScreenController.Instance.ShowAlertModal("Ooops", "You haven't researched resource marches yet!");
            return;
        }
        
        KrakenScreenController.Instance.ShowDialog<SendResourcesDialogController>(parent.site);
    }

    public void OnDefendButtonClicked()
    {
        // Guarding (can't trust that the button is disabled correctly).
        if (parent.site == null || !parent.site.ownerUserId.HasValue)
        {
            return;
        }

        // Cache the site's key as a bookmark in case the site is no longer
        // available (i.e. lost to battle).
        var siteKey = parent.site.key;
        
        // Runs only after any shield confirmation. It re-reads the site from the store by key, so
        // if the site has vanished it logs an error and opens nothing. The march-slot check is
        // repeated because time may have passed since the click.
        Action confirmedAction = () =>
        {
            Site defendingSite = null;
            if (Singleton<RealmStore>.Instance.sites.TryGetValue(siteKey, out defendingSite))
            {
                if (KrakenUtility.PreMarchCheck())
                {
                    KrakenScreenController.Instance.ShowDialog<SetupMarchDialogController>(SetupMarchDialogController.Mode.SITE, defendingSite, MarchType.USER_DEFENSIVE);
                }
            }
            else
            {
                Debug.LogError("RealmContextControlSiteButtonItemController - OnDefendButtonClicked - defendingSite: "+siteKey+" does not exist.");
            }

        };
        // Do not trust that the button is disabled correctly.
        KrakenUtility.ConfirmIfShielded("Defend", confirmedAction);
    }

    public void OnScoutButtonClicked()
    {
        WorldService.SendUserScoutingMarchCall(parent.gameObject, parent.site, false);
    }

    public void OnRallyButtonClicked()
    {
        if (parent.site == null)
        {
            return;
        }

        // Reads parent.site when it runs, not when the button was clicked. A hero and a free march
        // slot are required, and WORLD_PVE targets also need enough energy for the site's level.
        // The rally-time modal then supplies a duration, which is forwarded to the march setup
        // dialog.
        Action confirmedAction = () =>
        {
            if (KrakenUtility.CheckMarchHero() && KrakenUtility.PreMarchCheck())
            {
                if (parent.site.siteType != SiteType.WORLD_PVE ||
                    KrakenUtility.CheckPveEnergy(parent.site.level.Value))
                {
                    Action<int> setupMarchWithRallyDuration = (int rallyDuration) => 
                    {
                        KrakenScreenController.Instance.ShowDialog<SetupMarchDialogController>(SetupMarchDialogController.Mode.SITE, parent.site, MarchType.USER_OFFENSIVE_STATIC, rallyDuration);
                    };
                    KrakenScreenController.Instance.ShowModal<RallyTimeModalController>(parent.site, setupMarchWithRallyDuration);
                }
            }
        };

        // Do not trust that the button is disabled correctly.
        KrakenUtility.ConfirmIfShielded("Rally", confirmedAction);
    }

    public void OnAttackButtonClicked()
    {
        if (parent.site == null)
        {
            return;
        }

        // Same gate as rally: hero, march slot and, for WORLD_PVE, energy. It then opens march
        // setup directly, with no rally duration.
        Action confirmedAction = () =>
        {
            if (KrakenUtility.CheckMarchHero() && KrakenUtility.PreMarchCheck())
            {
                if (parent.site.siteType != SiteType.WORLD_PVE ||
                    KrakenUtility.CheckPveEnergy(parent.site.level.Value))
                {
                    KrakenScreenController.Instance.ShowDialog<SetupMarchDialogController>(SetupMarchDialogController.Mode.SITE, parent.site, MarchType.USER_OFFENSIVE_STATIC);
                }
            }
        };

        // Do not trust that the button is disabled correctly.
        KrakenUtility.ConfirmIfShielded("Attack", confirmedAction);
    }
}
