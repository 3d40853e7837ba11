/*
 * Drives the small action bubble drawn over one city land plot. Setup binds the bubble to a land
 * id and keeps two observers: one on that land in the land store and one on the tutorial's
 * highlight-land hooks. OnLandUpdate picks icon, background and text from the plot's state and
 * hides or shows the bubble; OnTutorialUpdate decides whether clicks are restricted.
 * OnBubbleClicked either opens a built building's own screen or passes the click to the city
 * layout. Locked overrides visibility: neither Setup nor ShowBubble activates a locked bubble.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections.Generic;
using JALMELIO.Utility;
using JALMELIO.Observation;
using JALMELIO.Extension;
using System.Collections;
using JALMELIO.UI;
using Kraken.AnimationExtentions;

public class LandContextBubble : MonoBehaviour {

    /// <summary>
    /// -1 means unbound; Setup hides the bubble for any id of -1 or below.
    /// </summary>
    public int landId = -1;
    [Header("Image Items")]
    public Image background;
    public Image image;
    public BoxCollider2D boxCollider;
    public TextMeshProUGUI text;

    [Header("Background Images")]
    public Sprite normalBackground;
    public Sprite freeBackground;

    public RewardBurstingCollectingAnimationControllerDriver rewardBurstingDriver;

    #region Locked Property
    private bool _locked = false;
    /// <summary>
    /// True while the land and tutorial observers are registered for the current landId; guards
    /// against registering twice.
    /// </summary>
    private bool subscribed = false;
    private bool heroSubscribed = false;
    /// <summary>
    /// Null when no highlight-land hook is active, true when hooks exist but none names this land,
    /// false when one does.
    /// </summary>
    private bool? tutorialLocked = null;
    public bool Locked {
        get {
            return this._locked;
        }
        set {
            bool oldLock = this._locked;
            this._locked = value;

            // Unlocking reruns Setup on the same id to redraw; locking hides at once. Setting
            // false when already false changes nothing.
            if (oldLock && !value) {
                this.gameObject.SetActive(true);
                this.Setup(this.landId);
            }
            else if(value){
                this.gameObject.SetActive(false);
            }
        }
    }
    #endregion

    /// <summary>
    /// Shorthand for the shared AssetStore instance.
    /// </summary>
    AssetStore assetStore
    {
        get
        {
            return AssetStore.Instance;
        }
    }

    public void Setup(int landId)
    {
        // Only a change of id drops the old observers; rebinding the same id keeps them.
        if (this.landId != landId && subscribed)
        {
            Singleton<LandStore>.Instance.lands.RemoveObservationOnKey(this.landId, OnLandUpdate);
            SingletonBehaviour<TutorialController>.Instance.activeHooksByType.RemoveObservationOnKey(TutorialHook.HookType.HIGHLIGHT_LAND, this.OnTutorialUpdate);
            subscribed = false;
        }

        // If landId is negative then this should be a static update.
        // Past this point we should no longer have to check for whether or not we've already updated it
        if (landId <= -1)
        {
            this.landId = landId;
            this.gameObject.SetActive(false);
            return;
        }

        // subscribed is set before the SetActive call below, so an OnEnable fired by that
        // activation does not register a second time.
        if (!subscribed)
        {
            subscribed = true;
            Singleton<LandStore>.Instance.lands.ObserveKey(landId, OnLandUpdate);
            SingletonBehaviour<TutorialController>.Instance.activeHooksByType.ObserveKey(TutorialHook.HookType.HIGHLIGHT_LAND, this.OnTutorialUpdate);
        }

        this.landId = landId;
        // A locked bubble stays inactive but remains subscribed.
        this.gameObject.SetActive(!Locked);
        // Pushes the current land and hooks through the handlers so the bubble is drawn now
        // instead of on the next change.
        this.OnLandUpdate(null, Singleton<LandStore>.Instance.lands.GetValueOrNull(this.landId));
        this.OnTutorialUpdate(null, SingletonBehaviour<TutorialController>.Instance.activeHooksByType.GetValueOrNull(TutorialHook.HookType.HIGHLIGHT_LAND));
    }


    /// <summary>
    /// Releases assets fetched with this bubble as owner and blanks the icon; runs on every land
    /// update and on disable.
    /// </summary>
    public void Clean()
    {
        // Remove the previously queried image if any
        this.assetStore.ClearQueriedAssets(this);
        this.image.sprite = null;
    }

    void OnEnable()
    {
        // OnDisable only cleans, so after a plain disable and enable the observers are still in
        // place and this does nothing.
        if (!subscribed && landId >= 0)
        {
            Singleton<LandStore>.Instance.lands.ObserveKey(landId, OnLandUpdate);
            SingletonBehaviour<TutorialController>.Instance.activeHooksByType.ObserveKey(TutorialHook.HookType.HIGHLIGHT_LAND, this.OnTutorialUpdate);
            subscribed = true;
        }
    }

    void OnDestroy()
    {
        if (subscribed)
        {
            Singleton<LandStore>.Instance.lands.RemoveObservationOnKey(landId, OnLandUpdate);
            SingletonBehaviour<TutorialController>.Instance.activeHooksByType.RemoveObservationOnKey(TutorialHook.HookType.HIGHLIGHT_LAND, this.OnTutorialUpdate);
            subscribed = false;
        }
    }

    /// <summary>
    /// Observers stay registered while disabled; only OnDestroy removes them.
    /// </summary>
    void OnDisable()
    {
        this.Clean();
    }

    public void OnLandUpdate(Land oldLand, Land newLand)
    {
        // Every branch starts from a blank icon, with previously queried assets released.
        this.Clean();

        if (newLand == null)
        {
            // Land is not acquired, so set the clearCorpse
            this.image.gameObject.SetActive(true);
            this.text.gameObject.SetActive(false);
            this.image.sprite = SingletonBehaviour<AssetContainerController>.Instance.uiAsset.activity.clearCorpse;
            // The bubble's own active state is left as Setup or earlier updates set it.
            this.background.sprite = this.normalBackground;
        }
        else if (newLand.exploration != null)
        {
            // This land is already being explored, so it shouldnt be seen in the land selection

            this.image.gameObject.SetActive(false);
            this.image.sprite = null;
            this.text.gameObject.SetActive(false);
            this.gameObject.SetActive(false);
        }
        else if (newLand.userBuilding == null)
        {
            // A plot under construction hides the bubble and stops before the icon choice.
            if(newLand.construction != null)
            {
                this.image.sprite = null;
                this.text.gameObject.SetActive(false);
                this.gameObject.SetActive(false);
                return;
            }

            // Land is not acquired, so set the default landSelected sprite, and break
            this.image.gameObject.SetActive(true);
            // Icon priority: PvE encounter first, then the first drop reward, then a plain build
            // icon.
            if(newLand.landPve != null)
            {
                this.image.sprite = SingletonBehaviour<AssetContainerController>.Instance.uiAsset.activity.attack;
                this.background.sprite = this.normalBackground;
                this.text.gameObject.SetActive(false);
            }
            else if(newLand.drops != null && newLand.drops.Count > 0)
            {
                Reward reward = newLand.drops[0];
                // The icon arrives through a callback, so the sprite may appear after this method
                // returns; the text shows only the first drop's amount, e.g. +250.
                this.assetStore.GetRewardIconAssetAsync(this, reward.rewardType, reward.rewardId, SizeVarientSprite.Size.SMALL, delegate (Sprite sprite) {
                    this.image.sprite = sprite;
                }, true);
                this.text.gameObject.SetActive(true);
                this.background.sprite = this.freeBackground;
                this.text.text = string.Format("+{0}", KrakenUtility.FormatDecimal(reward.amount));
            }
            else
            {
                this.image.sprite = SingletonBehaviour<AssetContainerController>.Instance.uiAsset.activity.build;
                this.background.sprite = this.normalBackground;
                this.text.gameObject.SetActive(false);
            }
        }
        else if (newLand.userBuilding != null)
        {
            // The tech-tree entry for the building's unit id decides which type branch runs.
            Building building = Singleton<TechTreeStore>.Instance.techTree.buildings[newLand.userBuilding.levelRegenUnitId];
            // Everything is hidden and reset first; ShowBubble then reactivates only the parts
            // that got content, so a case that sets nothing leaves the bubble hidden.
            this.gameObject.SetActive(false);
            this.image.gameObject.SetActive(false);
            this.text.gameObject.SetActive(false);
            this.image.sprite = null;
            this.background.sprite = this.normalBackground;
            this.text.text = string.Empty;

            if (newLand.userBuilding.level == 0)
            {
                // Need to build it
                this.image.sprite = SingletonBehaviour<AssetContainerController>.Instance.uiAsset.activity.build;
                this.ShowBubble();
            }
            else
            {
                switch (building.type)
                {
                    case Building.Type.QUEST:
                        // Get Queue/Quest Info
                        if (!Singleton<DurationQuestStore>.Instance.QuestInfo.lastUpdated.HasValue || 
                            Singleton<DurationQuestStore>.Instance.ClanQuestBadgeCount + Singleton<DurationQuestStore>.Instance.CityQuestBadgeCount > 0)
                        {
                            // Check to see if any quests(timer or clan) are completed
                            this.image.sprite = SingletonBehaviour<AssetContainerController>.Instance.uiAsset.activity.quest;
                            this.ShowBubble();
                        }
                        break;
                    case Building.Type.HERO:
                        // Always display this building to celbrate glory of dragon
                        this.image.sprite = SingletonBehaviour<AssetContainerController>.Instance.uiAsset.activity.dragon;
                        this.ShowBubble();
                        break;
                    case Building.Type.RESEARCH:

                        this.image.sprite = SingletonBehaviour<AssetContainerController>.Instance.uiAsset.activity.research;
                        this.ShowBubble();
                        break;
                    case Building.Type.TOWN_HALL:
                        // Always display town hall
                        this.ShowBubble();
                        break;
                    case Building.Type.TRAINING:
                        this.image.sprite = SingletonBehaviour<AssetContainerController>.Instance.uiAsset.activity.train;
                        this.ShowBubble();
                        break;
                    case Building.Type.HEALING:
                        this.image.sprite = SingletonBehaviour<AssetContainerController>.Instance.uiAsset.activity.heal;
                        // The free background marks that energy healing is available; the bubble
                        // shows either way.
                        if (TroopService.EnergyHealingAvailable())
                        {
                            this.background.sprite = this.freeBackground;
                        }
                        // Always display healing building
                        this.ShowBubble();
                        break;
                    case Building.Type.MISCELLANEOUS:

                        this.image.sprite = SingletonBehaviour<AssetContainerController>.Instance.uiAsset.activity.chest;
                        // The chest bubble appears only while the clan reward badge count is above
                        // zero.
                        if (Singleton<ClanRewardStore>.Instance.ClanRewardBadgeCount > 0)
                        {
                            //Ally chest to show
                            this.ShowBubble();
                        }
                        break;

                    case Building.Type.CLAN_HALL:
                        this.image.sprite = SingletonBehaviour<AssetContainerController>.Instance.uiAsset.activity.allyReduced;
                        this.ShowBubble();
                        break;

                    case Building.Type.DEFENSEBLDG:
                        this.image.sprite = SingletonBehaviour<AssetContainerController>.Instance.uiAsset.activity.defend;
                        this.ShowBubble();
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Any hook sets the lock; a hook that is an IntTutorialHook carrying this landId lifts it and
    /// ends the scan. Example: with one hook for land 7, bubble 3 ends true and bubble 7 ends
    /// false; an empty set leaves null.
    /// </summary>
    public void OnTutorialUpdate(HashSet<TutorialHook> oldHooks, HashSet<TutorialHook> newHooks)
    {
        this.tutorialLocked = null;
        if (newHooks != null)
        {
            IntTutorialHook intHook = null;
            foreach (TutorialHook tutorialHook in newHooks)
            {
                this.tutorialLocked = true;
                intHook = tutorialHook as IntTutorialHook;
                if (intHook != null && intHook.intParameter == this.landId)
                {
                    this.tutorialLocked = false;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// When the the bubble is clicked, if the building is built it'll call the clickLink, else it'll move the city view.
    /// The click is ignored if the tutorial has forced a building selection menu/dialog and another building is clicked on.
    /// </summary>
    /// <returns>True if the click was handled.</returns>
    public bool OnBubbleClicked()
    {
        // With no tutorial restriction, built buildings above level 0 open their own screen.
        if (!tutorialLocked.HasValue)
        {
            Land land;
            if (Singleton<LandStore>.Instance.lands.TryGetValue(landId, out land) && land != null)
            {
                // Built and active
                if (land.userBuilding != null && land.userBuilding.level > 0)
                {
                    background.transform.AnimateTap();
                    Building building = Singleton<TechTreeStore>.Instance.techTree.buildings[land.userBuilding.levelRegenUnitId];

                    switch (building.type)
                    {
                        case Building.Type.QUEST:
                            QuestService.TimerQuestLink();
                            break;
                        case Building.Type.HERO:
                            HeroService.HeroDialogLink();
                            break;
                        case Building.Type.RESEARCH:
                            ResearchService.ResearchLink();
                            break;
                        case Building.Type.TOWN_HALL:
                            // The town hall only animates the tap but still counts as handled.
                            break;
                        case Building.Type.TRAINING:
                            TroopService.TrainingLink();
                            break;
                        case Building.Type.HEALING:
                            TroopService.HealingLink();
                            break;
                        case Building.Type.MISCELLANEOUS:
                            ClanRewardService.ClanChestLink();
                            break;
                        case Building.Type.CLAN_HALL:
                            AllyService.AllyLink();
                            break;
                        case Building.Type.DEFENSEBLDG:
                            CityManager.DefenceLink();
                            break;
                    }
                    return true;
                }
            }
        }
        // Reached for unbuilt or level 0 plots, missing land, or a tutorial that highlights this
        // land; the click is passed to the city layout.
        if(!tutorialLocked.HasValue || !tutorialLocked.Value )
        {
            background.transform.AnimateTap();
            SingletonBehaviour<CityLayoutController>.Instance.OnLandClicked(this.landId, false);
            return true;
        }
        // A tutorial highlighting another land swallows the click without animation.
        return false;
    }

    /// <summary>
    /// Shows only the parts that have content, and the root only if one of them is active and the
    /// bubble is not locked; nothing here ever hides anything.
    /// </summary>
    private void ShowBubble()
    {
        if(this.image.sprite != null)
        {
            this.image.gameObject.SetActive(true);
        }
        if (!string.IsNullOrEmpty(this.text.text))
        {
            this.text.gameObject.SetActive(true);
        }
        if ((this.image.gameObject.activeSelf || this.text.gameObject.activeSelf) && !this.Locked)
        {
            this.gameObject.SetActive(true);
        }
    }
}
