/*
 * Banner on the HUD that shows the current city goal and offers either a collect button or a go-to
 * button. It creates its own CityGoalDriver on Start and receives quest data through
 * SetupGoalDisplayInfo or ResetUI. Every change of the current quest, and every camera change
 * reported by the navigation controller, re-runs the visibility check, which in realm view hides
 * all goals except realm-type ones. The go-to button looks the quest up in the tech tree and
 * either opens the realm or moves to the city and then selects the matching land.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class CityGoalHUDController : BaseQuestHudController {
    [Header("City Goals")]
    public TMP_Text goalTitle;
    public TMP_Text goalDescription;
    [Space]
    public RewardBurstingCollectingAnimationControllerDriver rewardBurstingDriver;
    public Button goalButton;
    public Button collectButton;
    
    CityGoalDriver cityGoalDriver;
    CityQuest currentQuest;   
    
    /// <summary>
    /// Setting the quest always re-runs the visibility check, so Show or Hide follows every change,
    /// including the null set by ResetUI.
    /// </summary>
    CityQuest CurrentQuest
    {
        get
        {
            return currentQuest;
        }
        set
        {
            currentQuest = value;
            OnCurrentQuestUpdate();
        }
    }
    protected override void Start()
    {
        // The driver must exist before OnEnable starts observing, and Initialize must come before
        // StartObserving because the first update calls straight back into this controller.
        cityGoalDriver = new CityGoalDriver();
        cityGoalDriver.Initialize(this);
        base.Start();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Skipped until started is set; OnDisable undoes both observations so no callback reaches
        // a disabled banner.
        if (started) {
            cityGoalDriver.StartObserving();
            NavigationController.Instance.ObserveCamera(OnCurrentQuestUpdate);
            OnCurrentQuestUpdate();
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // The driver is still null if Start has not run.
        if (cityGoalDriver != null) {
            cityGoalDriver.StopObserving();
        }
        if (NavigationController.Instance != null) {
            NavigationController.Instance.RemoveCameraObservation(OnCurrentQuestUpdate);
        }
    }

    void OnCurrentQuestUpdate()
    {
        if (CurrentQuest != null) {
            Show();
            TechTreeCityQuest techTreeCityQuest = null;

            // The tech-tree entry links the quest to a building id; a missing entry is logged and
            // the goal then counts as not realm-type.
            Singleton<TechTreeStore>.Instance.techTree.cityQuests.TryGetValue(CurrentQuest.questId, out techTreeCityQuest);

            Building building = null;
            if (techTreeCityQuest != null) {
                Singleton<TechTreeStore>.Instance.techTree.buildings.TryGetValue(techTreeCityQuest.buildingId, out building);
            } else {
                Debug.LogError("city quest tech tree for quest id: " + CurrentQuest.questId + " is not received in client");
            }

            //in realm view, only goals of the realm type keep showing
            if (!NavigationController.Instance.notInRealmView) {
                // In realm view the banner stays only when no building was found, the tech-tree
                // entry exists and its buildingId is -1. A known building, a missing entry or any
                // other id hides it.
                if (building != null || techTreeCityQuest == null || techTreeCityQuest.buildingId != -1) 
                {
                    Hide();
                }
            }
        } else {
            Hide();
        }
    }

    public override bool Hide()
    {
        if (base.Hide()) {
            // While hidden, the realm discovery panel's top padding is set to minus
            // originalMinHeight, and back to 0 on Show; this runs only when the base call returns
            // true.
            KrakenScreenController.Instance.realmDiscovery.UpdateTopPadding(-originalMinHeight);
            return true;
        }
        return false;
    }

    public override bool Show()
    {
        if (base.Show()) {
            KrakenScreenController.Instance.realmDiscovery.UpdateTopPadding(0);
            return true;
        }
        return false;
    }
    /// <summary>
    /// This is to be called externally after we get an update on the City Quests from Store / check anytime the object is enabled
    /// </summary>
    public void SetupGoalDisplayInfo(CityQuest quest, QuestInfoData questInfo)
    {
        // Setting the property runs the visibility check before any text is filled.
        CurrentQuest = quest;
        
        //active driver used for opening the corresponding dialog
        activeDriver = cityGoalDriver;

        //fire base display update.
        DisplayQuestDriverInfo(activeDriver);

        // Title comes from the quest, the text from the message the driver chose.
        if (CurrentQuest != null && questInfo != null) {
            goalTitle.text = quest.title;
            goalDescription.text = questInfo.msg;

            // Only one of the two buttons is switched on. Both are switched off here first, so a
            // button from an earlier update does not stay visible.
            collectButton.gameObject.SetActive(false);
            goalButton.gameObject.SetActive(false);
            // Collect wins over the goal button when rewards are waiting; the goal button appears
            // only for a quest with a requiredScore.
            if (CurrentQuest.rewardsPending) {
                collectButton.gameObject.SetActive(true);
            }
            else if (CurrentQuest.requiredScore != null) {
                goalButton.gameObject.SetActive(true);
            }
        }
    }

    public override void Clean()
    {
        base.Clean();
        // Cleaning also empties the banner, so nothing from an earlier quest stays on screen.
        ResetUI();
    }

    public void ResetUI()
    {
        // No quest is left to show or act on, so the banner hides and stays hidden.
        CurrentQuest = null;
        goalTitle.text = string.Empty;
        goalDescription.text = string.Empty;

        collectButton.gameObject.SetActive(false);
        goalButton.gameObject.SetActive(false);
    }

    public override void OnDisplayClicked()
    {
        base.OnDisplayClicked();
        if (cityGoalDriver != null) {
            // Clicking the banner body opens the city goal dialog through the driver.
            cityGoalDriver.OnClick();
        }
    }

    public void OnCityGoalButtonClick()
    {
        //check city or land or fort

        TechTreeCityQuest techTreeCityQuest = null;
        Singleton<TechTreeStore>.Instance.techTree.cityQuests.TryGetValue(CurrentQuest.questId, out techTreeCityQuest);

        Building building = null;
        if (techTreeCityQuest != null) {
            Singleton<TechTreeStore>.Instance.techTree.buildings.TryGetValue(techTreeCityQuest.buildingId, out building);
        } else {
            Debug.LogError("city quest tech tree for quest id: " + CurrentQuest.questId + " is not received in client");
            return;
        }

        // Realm goals (no building and id -1) go to the realm view. Every other goal goes to the
        // city first, and the land is chosen only in the callback that runs after that navigation.
        if (building == null && techTreeCityQuest.buildingId == -1) {
            //type realm
            NavigationController.Instance.NavigateToRealm();
            return;
        } else {
            // Deferred so the land lookup runs after NavigateToCity has finished.
            Action callback = delegate () {
                OnCityGoalButtonClickHelper();
            };

            NavigationController.Instance.NavigateToCity(after: callback);
            return;
        }
    }

    public void OnCityGoalButtonClickHelper()
    {
        if (CurrentQuest == null) {
            Debug.LogError("CityGoalHudController - OnCityGoalButtonClickHelper - currentQuest is null. Should not happen");
            return;
        }
        //check city or land or fort
        TechTreeCityQuest techTreeCityQuest = null;
        Singleton<TechTreeStore>.Instance.techTree.cityQuests.TryGetValue(CurrentQuest.questId, out techTreeCityQuest);

        Building building = null;
        if (techTreeCityQuest != null) {
            Singleton<TechTreeStore>.Instance.techTree.buildings.TryGetValue(techTreeCityQuest.buildingId, out building);
        } else {
            Debug.LogError("city quest tech tree for quest id: " + CurrentQuest.questId + " is not received in client");
            return;
        }

        // 0 means no land found; only a positive id leads to the land click at the end.
        int targetLandId = 0;
        if (building != null) {
            // For a building quest, the flags passed to the land lookup depend on whether the
            // quest has a single level.
            if (CurrentQuest.maxLevel == 1) {
                targetLandId = LandService.GetTargetLandId(building, false, true);
            } else {
                targetLandId = LandService.GetTargetLandId(building, true, false);
            }
        } else {
            if (techTreeCityQuest != null) {
                // Negative ids mark goals without a building: -1 realm or raid (nothing to open
                // here), -2 dungeon, -3 adventure. Any other id without a building is logged and
                // leaves targetLandId at 0.
                if (techTreeCityQuest.buildingId == -1) {
                    //type realm or raid
                    return;
                } else if (techTreeCityQuest.buildingId == -2) {
                    //type dungeon
                    targetLandId = Singleton<LandStore>.Instance.GetCombatLandId();

                    //if no combat land is found, take the city pve land instead
                    if (targetLandId <= 0) {
                        targetLandId = Singleton<LandStore>.Instance.GetCityPveLandId();
                    }
                } else if (techTreeCityQuest.buildingId == -3) {
                    //type adventure
                    targetLandId = Singleton<LandStore>.Instance.GetExplorableLandId();


                    //just in case player travels away from home city, retrieve codex use landId
                    if (targetLandId <= 0) {
                        targetLandId = Singleton<LandStore>.Instance.GetExplorationLandID();
                    }

                } else {
                    Debug.LogError("Building tech tree does not have building with building id: " + techTreeCityQuest.buildingId + " that corresponds to quest id: " + CurrentQuest.questId);
                }
            }
        }

        //if land is found then land navigate
        if (targetLandId > 0) {
            // Hands the land id to the city layout as a land click.
            CityLayoutController.Instance.OnLandClicked(targetLandId, true);
        }
    }

    public void OnCollectButton()
    {
        if (CurrentQuest == null) {
            return;
        }
        
        // The sound plays first; QuestService then makes the collect request and receives the
        // reward animation driver.
        AudioController.Instance.PlayInterfaceTasksCollectButton();

        QuestService.CollectQuest(gameObject, CurrentQuest, rewardBurstingDriver);
    }
}
