/*
 * Fills a preview dialog for a PVE target, either a world site or a PVE placed on the player's own
 * land, and opens march setup from it. Setup takes a mode and a target and resolves the shared pve
 * record, from the tech tree by site level or directly from the land entry. It then runs the
 * overview, rewards, requirements and energy steps in turn, and each step branches on whichever of
 * site and userLandPve is set. While shown, a site preview observes that site in the realm store
 * and hides itself when the site leaves the store. Reward items come from a pool and are tracked
 * in a list, so Clean can destroy them on the next Setup or on pop.
 */
using System;
using System.Collections.Generic;
using JALMELIO.Extension;
using JALMELIO.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PvePreviewDialogController : KrakenDialogController
{
    // ===============================
    //  Nested Classes / Enumerations
    // ===============================

    public enum Mode
    {
        /// <summary>
        /// SITE expects args[1] to be a Site; the pve definition is looked up in the tech tree by
        /// the site's level.
        /// </summary>
        SITE,
        /// <summary>
        /// LAND expects args[1] to be a UserLandPve; its LandPve is used directly, and there is no
        /// site to observe, pin or share.
        /// </summary>
        LAND
    }

    // ========================
    //  Public Inspector Data
    // ========================

    [Header("Title")]
    public TMP_Text title;

    [Header("Scroll View")]
    public ScrollRect scrollView;

    [Header("Banner")]
    public Image banner;
    public TMP_Text type;
    public TMP_Text power;
    public TMP_Text hpTitle;
    /// <summary>
    /// Shows the remaining-hitpoint ratio computed in SetupOverview; land previews always show it
    /// full.
    /// </summary>
    public ProgressBarStyleController hp;

    [Header("Rewards")]
    public LayoutElement rewardContainer;
    public GridLayoutGroup rewardGridView;
    /// <summary>
    /// Source of reward item objects; each object taken from it is kept in rewardItems until Clean
    /// destroys it.
    /// </summary>
    public ObjectPool rewardItemPool;

    [Header("Footer")]
    public TMP_Text requirements;
    /// <summary>
    /// Shown only for a site whose offense requirement is met, since that is the only branch that
    /// fills the march time.
    /// </summary>
    public GameObject marchTimeContainer;
    public TMP_Text marchTimeText;
    /// <summary>
    /// interactable follows whether a march to the site is allowed, Actionable follows the research
    /// requirement, and a press while not actionable goes to OnAttackNotActionable.
    /// </summary>
    public ButtonStyleController attackButton;
    public TMP_Text energy;

    [Header("Supporting Controllers")]
    public RealmPinSiteButtonController pinController;
    public RealmShareSiteButtonController shareController;

    // ===================
    //  Non-Public Fields
    // ===================

    private Site site;
    /// <summary>
    /// Setup clears whichever of site and userLandPve the mode does not use, so later steps can
    /// branch on the one that is non-null.
    /// </summary>
    private UserLandPve userLandPve;
    /// <summary>
    /// PVE definition shared by both modes; its name, attack, banner asset and reward descriptions
    /// feed the overview and rewards sections.
    /// </summary>
    private AbstractPve pve;
    private List<RewardGenericUIController> rewardItems = new List<RewardGenericUIController>();

    // ===========================
    //  Public Member Functions
    // ===========================

    public override void Setup(params object[] args)
    {
        // Initialize to empty
        title.text = "Loading...";
        // The optional sections start hidden, so an early return below does not leave the previous
        // target's rewards, requirement text or march time on screen.
        rewardContainer.gameObject.SetActive(false);
        requirements.gameObject.SetActive(false);
        marchTimeContainer.gameObject.SetActive(false);

        // Any argument count other than two logs an error and leaves only the loading title in
        // place.
        if (args.Length != 2)
        {
            Logging.LogError("{0}: 2 parameter expected [(Mode) mode, (Site) site], got {1}", Logging.GetLogPrefix(this), args.Length);
            return;
        }

        Mode mode = (Mode)args[0];
        switch (mode)
        {
            case Mode.SITE:
                site = args[1] as Site;
                userLandPve = null;
                // GetValueOrDefault turns a missing level into 0, so the lookup then uses key 0;
                // when the tech tree has no entry, pve stays null and is caught by the check
                // below.
                pve = Singleton<TechTreeStore>.Instance.techTree.pves.GetValueOrNull(site.level.GetValueOrDefault());
                break;
            case Mode.LAND:
                site = null;
                userLandPve = args[1] as UserLandPve;
                pve = userLandPve.LandPve;
                break;
        }

        // Without a PVE definition nothing can be drawn, so the player is asked to restart and the
        // rest of Setup is skipped; the prompt key is built from the site level.
        if (pve == null)
        {
            Logging.LogError("{0}: PVE of type {1} not found in tech tree.", Logging.GetLogPrefix(this), site.level);
            KrakenUtility.PromptToRestartGame(
                "pve_missing_" + site.level,
                "Could not find information about this monster. Please restart the game!",
                "Whoops!"
            );
            return;
        }

        // Runs only after the target is confirmed, destroying reward items left from a previous
        // Setup before SetupRewards adds new ones.
        Clean();

        // Registered before SetupRequirements, which may mark the button as not actionable.
        attackButton.SetUnactionableAction(OnAttackNotActionable);

        // Setup data dependent on what is attributes and pve information is already present
        SetupOverview();
        SetupRewards();
        // SetupRequirements writes requirements.text, which OnAttackNotActionable later shows as
        // the alert body.
        SetupRequirements();
        SetupEnergy();

        // Setup controllers dependent on whether this preview is for a site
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
    }

    public override void OnShow()
    {
        if (site != null)
        {
            // Must be paired with the removal in OnHide using the same key and handler.
            Singleton<RealmStore>.Instance.sites.ObserveKey(site.key, OnSiteUpdate);
            // Passes the held site as both the old and the new value; because it is non-null,
            // OnSiteUpdate leaves the dialog open.
            OnSiteUpdate(site, site);
        }

        base.OnShow();
    }

    public override void OnHide()
    {
        if (site != null)
        {
            Singleton<RealmStore>.Instance.sites.RemoveObservationOnKey(site.key, OnSiteUpdate);
        }

        base.OnHide();
    }

    public override void OnPush()
    {
        base.OnPush();
        // In Unity a normalized vertical position of 1 is the top, so every push starts the
        // preview scrolled to the top.
        scrollView.verticalNormalizedPosition = 1;
    }

    public override void OnPop()
    {
        // Destroys the pooled reward items when the dialog leaves the stack.
        Clean();
        base.OnPop();
    }

    /// <summary>
    /// Destroys each tracked reward item, then empties the list so a later Clean does not visit
    /// them again.
    /// </summary>
    private void Clean()
    {
        foreach (var item in rewardItems)
        {
            item.Destroy();
        }

        rewardItems.Clear();
    }

    // ==========================
    //  Non-Public Member Functions
    // ==========================

    private void SetupOverview()
    {
        // Setup the title
        title.text = pve.name;

        // Setup the image
        banner.overrideSprite = null;
        // Clearing overrideSprite first makes the base sprite show until the banner finishes
        // loading; a null result keeps that base sprite.
        assetStore.GetAssetAsync<Sprite>(
            this,
            AssetStore.GetAssetName(AssetChannel.BattleReport, pve.displayedPreviewBannerAsset),
            (sprite) =>
            {
                if (sprite != null)
                {
                    banner.overrideSprite = sprite;
                }
            }
        );

        // Setup the location
        if (site != null)
        {
            // Sites resolve the biome from their map coordinates, while land PVEs carry a biome
            // id.
            type.text = WorldService.GetBiomeName(site.x, site.y);
        }
        else if (userLandPve != null)
        {
            type.text = WorldService.GetBiomeName(userLandPve.LandPve.biomeId);
        }

        // Setup the Attack
        power.text = KrakenUtility.FormatDecimal(pve.attack);

        // Setup the hp
        float ratio = 0;

        // The ratio is current size over total hitpoints: a site with size 250 and 1000 hitpoints
        // gives 0.25, shown as "HP: 25%". A site missing from the store, or one whose hitpoints
        // are not positive, stays at 0.
        if (site != null)
        {
            // Handle the situation when the site is no longer in the store
            if (((IDictionary<RealmKey, Site>)Singleton<RealmStore>.Instance.sites).GetValueOrNull(site.key) == null)
            {
                ratio = 0;
            }
            // Otherwise calculate the amount normally
            else
            {
                if (site.pve.hitpoints > 0)
                {
                    ratio = (float)site.size.GetValueOrDefault() / site.pve.hitpoints;
                }
            }
        }
        else if (userLandPve != null)
        {
            // Just don't display because we don't care for it
            ratio = 1;
        }

        hp.SetProgressNormalized(ratio);
        // The format 0.## keeps up to two decimals and drops trailing zeros, so a ratio of 1/3
        // reads "HP: 33.33%" and a ratio of 1 reads "HP: 100%".
        hpTitle.text = string.Format("HP: {0:0.##}%", ratio * 100);
    }

    private void SetupRewards()
    {
        // Setup the rewards if necessary
        List<RewardDescription> rewards = pve.rewardDescriptions;
        // A null or empty reward list hides the section.
        if (rewards != null && rewards.Count > 0)
        {
            Transform container = rewardGridView.transform;
            RectTransform rectTransform = rewardGridView.GetComponent<RectTransform>();

            foreach (RewardDescription reward in rewards)
            {
                // Each pooled object must carry a RewardGenericUIController; it is reparented into
                // the grid and tracked for Clean.
                RewardGenericUIController item = rewardItemPool.GetObject().GetComponent<RewardGenericUIController>();
                item.SetUp(reward, false, false);
                item.transform.SetParent(container);
                rewardItems.Add(item);
            }

            // The grid height for this many items is adjusted by the grid's insets within its
            // parent: a 300-unit grid with offsetMax.y of -10 and offsetMin.y of 10 gives a
            // minimum height of 320.
            rewardContainer.minHeight = rewardGridView.GetHeight(rewards.Count) - rectTransform.offsetMax.y + rectTransform.offsetMin.y;
            rewardContainer.gameObject.SetActive(true);
        }
        else
        {
            rewardContainer.gameObject.SetActive(false);
        }
    }

    private void SetupRequirements()
    {
        // Both flags start true, so a land preview always gets an interactable, actionable button
        // and no requirement text.
        bool hasRequiredOffense = true;
        bool hasRequiredDegrade = true;
        string overviewRequirements = string.Empty;

        if (site != null)
        {
            // Check the player's attributes to see if met requirement; find max value on any hero in collection
            int aggregateOffenseLevel = (int)Singleton<AttributeStore>.Instance.Query(
                AttributeType.PVE_OFFENSIVE_LEVEL);
            int aggregateEliteOffenseLevel = (int)Singleton<AttributeStore>.Instance.Query(
                AttributeType.PVE_ELITE_OFFENSIVE_LEVEL);

            // Check the PVE's level to see if requirement met
            if (site.pve != null && site.pve.isElite && aggregateEliteOffenseLevel < site.pve.level ||
                site.pve != null && !site.pve.isElite && aggregateOffenseLevel < site.pve.level)
            {
                hasRequiredOffense = false;

                var attributeStrings = AssetStore.Instance.GetAttributeStrings(this);
                AttributeKey researchAttributeKey = site.pve.isElite ? AttributeKey.PVE_ELITE_OFFENSIVE_LEVEL : AttributeKey.PVE_OFFENSIVE_LEVEL;
                AttributeRenderOptions attributeRenderOptions = attributeStrings.GetAttributeRenderOptions(researchAttributeKey);
                overviewRequirements = "Research " + attributeRenderOptions.name + " " + site.pve.level + " to attack this target";
            }

            // Checked separately from offense: this result only drives interactable, while the
            // offense result drives Actionable.
            hasRequiredDegrade = WorldService.CanMarch(site.x, site.y, MarchType.USER_OFFENSIVE_STATIC);
        }

        // Setup all the necessary things
        requirements.gameObject.SetActive(false);
        attackButton.interactable = hasRequiredDegrade;
        if (!hasRequiredOffense)
        {
            requirements.text = overviewRequirements;
            requirements.gameObject.SetActive(true);
            attackButton.Actionable = false;
        }
        else
        {
            attackButton.Actionable = true;
            if (site != null)
            {
                // March time is shown only when the research requirement is met.
                marchTimeText.text = KrakenUtility.GetMarchTimeToSite(site.x, site.y);
                marchTimeContainer.gameObject.SetActive(true);
            }
        }
    }

    private void SetupEnergy()
    {
        // Stays 0 when a site has no pve, so the label then shows zero.
        int energyCost = 0;

        if (site != null && site.pve != null)
        {
            var attributeStore = Singleton<AttributeStore>.Instance;
            var delta = site.pve.level;
            var pveBaseCost = site.pve.energyCost;
            // The pve's base energy cost is passed as the starting value and its level as the
            // per-PVE-level index; the int cast drops any fraction of the result.
            energyCost = (int)attributeStore.QuerySingleIndexed(
                site.pve.EnergyEfficiencyAttributeType,
                pveBaseCost,
                AttributeContext.NONE,
                AttributeTarget.GENERAL,
                AttributeModifier.ALL,
                AttributeTarget.PER_PVE_LEVEL,
                delta
            );
        }
        else if (userLandPve != null)
        {
            // Just use the default amount cause we can't calculate the cost with an owner attribute
            energyCost = userLandPve.LandPve.energyCost;
        }

        // Update locally with nothing affected
        energy.text = KrakenUtility.FormatDecimal(energyCost, true, true);
    }

    /// <summary>
    /// Receives old and new values from the observation registered in OnShow; any update whose new
    /// value is non-null is ignored.
    /// </summary>
    private void OnSiteUpdate(Site oldSite, Site newSite)
    {
        // Check to see if the site has disappeared and close the dialog if it has
        if (newSite == null)
        {
            KrakenScreenController.Instance.HideDialog<PvePreviewDialogController>();
        }
    }

    /// <summary>
    /// Site attacks pass the spawning, hero, pre-march and (for world PVEs only) energy checks in
    /// that order; the first check that fails stops the march setup from opening.
    /// </summary>
    public void OnAttackButtonClicked()
    {
        // Clicked from the site
        if (site != null)
        {
            // Double check spawning state
            if (KrakenUtility.CheckSpawningState(site))
            {
                Action callback = () =>
                {
                    if (KrakenUtility.CheckMarchHero())
                    {
                        if (KrakenUtility.PreMarchCheck())
                        {
                            // Energy is checked only for WORLD_PVE sites; other site types go
                            // straight to march setup.
                            if (site.siteType != SiteType.WORLD_PVE || KrakenUtility.CheckPveEnergy(site.level.Value))
                            {
                                KrakenScreenController.Instance.ShowDialog<SetupMarchDialogController>(SetupMarchDialogController.Mode.SITE, site, MarchType.USER_OFFENSIVE_STATIC);
                            }
                        }
                    }
                };
                // World PVE targets run the checks immediately; other site types pass the callback
                // to ConfirmIfShielded first.
                if (site.siteType == SiteType.WORLD_PVE)
                {
                    callback();
                }
                else
                {
                    KrakenUtility.ConfirmIfShielded("Attack", callback);
                }
            }
        }
        // Clicking on a "fake" site on your land
        else if (userLandPve != null)
        {
            /**
             * This means you're sending attackers to your own land.
             * For this reason, it would be lame to cancel your campaign due to shields, 
             * or corner your march, since you're only making sure you beat the landPve and don't want it to return.
            */
            if (KrakenUtility.CheckMarchHero() && KrakenUtility.CheckLandPveEnergy(userLandPve.LandPve))
            {
                // Land attacks skip the spawning, pre-march and shield steps and check only the
                // hero and the land PVE's energy.
                KrakenScreenController.Instance.ShowDialog<SetupMarchDialogController>(SetupMarchDialogController.Mode.LAND, userLandPve);
            }
        }
    }

    /// <summary>
    /// Reuses the requirement message written by SetupRequirements as the alert text.
    /// </summary>
    public void OnAttackNotActionable()
    {
        KrakenScreenController.Instance.ShowAlertModal("Research Required!", requirements.text);
    }
}
