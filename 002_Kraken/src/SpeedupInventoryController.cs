/*
 * Drives an inventory screen that spends speedup tokens on one running timer. Setup takes a timer
 * tracker and tries each known kind in a fixed order. The first kind whose backing record is found
 * fills the title, progress bar and speedup button, and keeps its typed tracker. That typed field
 * then picks the service Use calls and the side display that OnShow and OnHide drive. OnShow
 * subscribes to item and timer-state changes and mutes the matching completion toast, and OnHide
 * undoes these. When the timer finishes or is cleaned, the state handler restores the toast, drops
 * the tracker and hides the inventory dialog.
 */
using System.Collections.Generic;
using JALMELIO.Observation;
using JALMELIO.Utility;
using Newtonsoft.Json.Linq;
using Tacticsoft;
using TMPro;
using UnityEngine;

public class SpeedupInventoryController : AbstractInventoryController
{
    /// <summary>
    /// The building title formats take the building name as {0} and the level as {1}.
    /// </summary>
    private const string constructionTitleFormat = "Constructing {0} - level {1}";
    private const string upgradingTitleFormat = "Upgrading {0} - level {1}";
    private const string deconstructingTitleFormat = "Deconstructing {0} - level {1}";
    /// <summary>
    /// The exploration and research titles have no placeholders of their own; TrySetupResearch
    /// appends the research's own name format to the research text before formatting.
    /// </summary>
    private const string explorationTitleFormat = "Clearing corpses";
    private const string researchTitleFormat = "Researching";
    /// <summary>
    /// {0} is the troop count, {1} the tier read from the attribute store, and {2} the troop name,
    /// which is made singular when exactly one troop is trained.
    /// </summary>
    private const string trainingTitleFormat = "Training {0} tier {1} {2}";
    /// <summary>
    /// {0} is the count and {1} the plural suffix, which is empty for exactly one troop and "s" for
    /// any other count.
    /// </summary>
    private const string healingGenericTitleFormat = "Healing {0} troop{1}";
    /// <summary>
    /// {0} is the count, {1} the troop name and {2} the same plural suffix as the generic form.
    /// </summary>
    private const string healingTroopTitleFormat = "Healing {0} {1}{2}";
    /// <summary>
    /// {0} is the hero's current tier name and {1} the tier value the timer expects to reach.
    /// </summary>
    private const string heroTierTitleFormat = "Evolving {0} to tier {1}";

    public TextMeshProUGUI titleText;

    public ProgressBarTimerDriver progressBarTimerDriver;

    public ButtonStyleTimerDriver speedupButton;

    [Header("Displays")]
    public UIBuildingController landDisplay;

    public ResearchInventoryDisplayController researchDisplay;

    public TroopTrainingInventoryDisplayController troopTrainingDisplay;

    public TroopHealingInventoryDisplayController troopHealingDisplay;

    /// <summary>
    /// Holds the speedup tokens the user owns, rebuilt and sorted on every item change; table row i
    /// shows entry i. The capacity of 16 only presizes the list, which still grows past it.
    /// </summary>
    private List<InventoryCounterUnit> speedupTokens;

    /// <summary>
    /// Holds the tracker handed to Setup, even when no kind matched it. TargetValue, the state
    /// observation and the toast muting all work on it, and it is set to null once the timer
    /// finishes or is cleaned.
    /// </summary>
    private AbstractTimerTracker abstractTimerTracker;
    /// <summary>
    /// These are typed casts of the same tracker, set by the TrySetup methods. In Use, OnShow and
    /// OnHide the first non-null one, checked in this order, chooses the branch.
    /// </summary>
    private ConstructionTimerTracker constructionTimerTracker;
    private ExplorationTimerTracker explorationTimerTracker;
    private ResearchTimerTracker researchTimerTracker;
    private TrainingTimerTracker trainingTimerTracker;
    private HealingTimerTracker healingTimerTracker;
    private HeroTierTimerTracker heroTierTimerTracker;

    /// <summary>
    /// Links each timer type that has a completion toast to that toast's category. For a timer type
    /// missing from this table, DisableToasts and EnableToasts do nothing.
    /// </summary>
    private Dictionary<TimerType, ToastType> toastMapping;

    /// <summary>
    /// Builds the token list and the toast table once per instance; later Setup calls reuse both.
    /// </summary>
    public SpeedupInventoryController()
    {
        speedupTokens = new List<InventoryCounterUnit>(16);

        Dictionary<TimerType, ToastType> mapping = new Dictionary<TimerType, ToastType>();
        // Mappings for toasts to disable when we show this screen. 
        mapping.Add(TimerType.CONSTRUCTION, ToastType.ConstructionComplete);
        mapping.Add(TimerType.EXPLORATION, ToastType.ExploreComplete);
        mapping.Add(TimerType.RESEARCH, ToastType.ResearchComplete);
        mapping.Add(TimerType.TRAINING, ToastType.TroopTrainingComplete);
        mapping.Add(TimerType.HEALING, ToastType.TroopHealingComplete);
        mapping.Add(TimerType.HERO_TIER, ToastType.HeroTieredUp);
        toastMapping = mapping;
    }

    /// <summary>
    /// While a tracker is held, the target value is the timer's remaining time; otherwise it is the
    /// base class value.
    /// </summary>
    public override float TargetValue
    {
        get
        {
            if (abstractTimerTracker != null)
            {
                return abstractTimerTracker.GetTimeRemaining();
            }
            else
            {
                return base.TargetValue;
            }

        }
    }

    /// <summary>
    /// Spends the given amount of tokens on whichever typed tracker is set, checked in the same
    /// order as Setup; if none is set, nothing is sent. Every branch routes its completion to one
    /// callback that only plays the speedup-used sound and is given null, since the service
    /// callbacks carry no data.
    /// </summary>
    public override void Use(InventoryCounterUnit inventoryCounterUnit, int amount)
    {
        System.Action<JObject> successCallback = delegate (JObject data)
        {
            AudioController.Instance.PlayInterfaceInventorySpeedupUsed();
        };

        if (constructionTimerTracker != null)
        {
            LandService.ConstructionSpeedupToken(this.gameObject, constructionTimerTracker, inventoryCounterUnit.id, amount, ()=>
            {
                successCallback(null);
            });
        }
        else if (explorationTimerTracker != null)
        {
            LandService.ExplorationSpeedupToken(this.gameObject, explorationTimerTracker, inventoryCounterUnit.id, amount, () =>
            {
                successCallback(null);
            });
            
        }
        else if (researchTimerTracker != null)
        {
            ResearchService.ResearchSpeedupToken(this.gameObject, researchTimerTracker, inventoryCounterUnit.id, amount, () =>
            {
                successCallback(null);
            });
            
            
        }
        else if (trainingTimerTracker != null)
        {
            TroopService.TrainingSpeedupToken(this.gameObject, trainingTimerTracker, inventoryCounterUnit.id, amount, () =>
            {
                successCallback(null);
            });
            
        }
        else if (healingTimerTracker != null)
        {
            TroopService.HealingSpeedupToken(this.gameObject, healingTimerTracker, inventoryCounterUnit.id, amount, () =>
            {
                successCallback(null);
            });
            
        }
        else if (heroTierTimerTracker != null)
        {
            HeroService.HeroTierSpeedupToken(this.gameObject, heroTierTimerTracker, inventoryCounterUnit.id, amount, () =>
            {
                successCallback(null);
            });
        }
    }

    public override void Setup(params object[] args)
    {
        // All four side displays are cleared first, so nothing from a previous timer stays on
        // screen.
        Clean();

        // Every typed field is reset, so a kind left over from an earlier Setup cannot win the
        // checks in Use, OnShow or OnHide.
        constructionTimerTracker = null;
        explorationTimerTracker = null;
        researchTimerTracker = null;
        trainingTimerTracker = null;
        healingTimerTracker = null;
        heroTierTimerTracker = null;

        // The old tracker's state observation is removed before the tracker is replaced; otherwise
        // it would keep calling OnTimerStateUpdate and could close the dialog when that older
        // timer finishes.
        if (abstractTimerTracker != null)
        {
            abstractTimerTracker.RemoveStateObservation(OnTimerStateUpdate);
            abstractTimerTracker = null;
        }

        bool isConverted = false;

        // Only a single argument is accepted. Any other count leads to the error log below. So
        // does an argument that is not a timer tracker, because the cast yields null and every
        // TrySetup then returns false.
        if (args.Length == 1)
        {
            object arg0 = args[0];

            AbstractTimerTracker timerTracker = arg0 as AbstractTimerTracker;
            abstractTimerTracker = timerTracker;

            // Kinds are tried in a fixed order, and the first success stops the chain. A kind
            // whose record is missing returns false and lets the later kinds try.
            if (!isConverted)
            {
                isConverted = TrySetupConstruction(timerTracker);
            }

            if (!isConverted)
            {
                isConverted = TrySetupExploration(timerTracker);
            }

            if (!isConverted)
            {
                isConverted = TrySetupResearch(timerTracker);
            }

            if (!isConverted)
            {
                isConverted = TrySetupTroopTraining(timerTracker);
            }

            if (!isConverted)
            {
                isConverted = TrySetupTroopHealing(timerTracker);
            }

            if (!isConverted)
            {
                isConverted = TrySetupHeroTier(timerTracker);
            }
        }

        if (!isConverted)
        {
            Logging.LogError("could not convert argument to anything that accepts speedups");
        }
    }

    /// <summary>
    /// Returns true only when the tracker is a construction tracker, the land keyed by its ID is in
    /// the land store, and that land has a construction; only then are the bar, title and button
    /// set.
    /// </summary>
    private bool TrySetupConstruction(AbstractTimerTracker abstractTimerTracker)
    {
        bool isConverted = false;

        this.constructionTimerTracker = abstractTimerTracker as ConstructionTimerTracker;
        if (constructionTimerTracker != null)
        {
            int landId = constructionTimerTracker.ID;
            Land land;
            if (!Singleton<LandStore>.Instance.lands.TryGetValue(landId, out land))
            {
                return isConverted;
            }

            if (land.construction != null)
            {
                progressBarTimerDriver.Setup(constructionTimerTracker);

                // This uses the indexer rather than TryGetValue, so the construction's unit id is
                // expected to be present in the tech tree's buildings.
                Building building = Singleton<TechTreeStore>.Instance.techTree.buildings[land.construction.levelRegenUnitId];

                // A construction level of 0 falls back to the building's current level. Example:
                // construction level 0 on a building at level 3 gives level 3 and the Upgrading
                // format; if both are 0, the title reads "Constructing <name> - level 0".
                int level = land.construction.level > 0 ? land.construction.level : land.userBuilding.level;

                string format = level > 0 ? upgradingTitleFormat : constructionTitleFormat;
                titleText.text = string.Format(format, building.name, level);

                // The three button callbacks differ only in the sound they play; all three request
                // the same construction speedup for this tracker.
                ObserverCallback speedupCallback = delegate () {
                    AudioController.Instance.PlayInterfaceCityContextUpgradeButtonSpeedup();
                    LandService.ConstructionSpeedup(this.gameObject, constructionTimerTracker);
                };

                ObserverCallback speedupFreeCallback = delegate () {
                    AudioController.Instance.PlayInterfaceCityContextUpgradeButtonSpeedupFree();
                    LandService.ConstructionSpeedup(this.gameObject, constructionTimerTracker);
                };

                ObserverCallback completeCallback = delegate () {
                    AudioController.Instance.PlayInterfaceCityContextUpgradeButtonCompleted();
                    LandService.ConstructionSpeedup(this.gameObject, constructionTimerTracker);
                };

                // Only the speedup, free-speedup and completed callbacks are supplied; the other
                // slots get null.
                speedupButton.Setup(constructionTimerTracker, null, null,speedupCallback, speedupFreeCallback, completeCallback, null, false);

                isConverted = true;
            }
        }

        return isConverted;
    }

    /// <summary>
    /// Follows the same pattern as construction but requires the land to have an exploration; the
    /// title is the fixed text with no formatting.
    /// </summary>
    private bool TrySetupExploration(AbstractTimerTracker abstractTimerTracker)
    {
        bool isConverted = false;

        this.explorationTimerTracker = abstractTimerTracker as ExplorationTimerTracker;
        if (explorationTimerTracker != null)
        {
            int landId = explorationTimerTracker.ID;
            Land land;
            if (!Singleton<LandStore>.Instance.lands.TryGetValue(landId, out land))
            {
                return isConverted;
            }

            if (land.exploration != null)
            {
                progressBarTimerDriver.Setup(explorationTimerTracker);

                titleText.text = explorationTitleFormat;

                ObserverCallback speedupCallback = delegate () {
                    AudioController.Instance.PlayInterfaceCityContextExploreButtonSpeedup();
                    LandService.ExplorationSpeedup(this.gameObject, explorationTimerTracker);
                };

                ObserverCallback speedupFreeCallback = delegate () {
                    AudioController.Instance.PlayInterfaceCityContextExploreButtonSpeedupFree();
                    LandService.ExplorationSpeedup(this.gameObject, explorationTimerTracker);
                };

                ObserverCallback completeCallback = delegate () {
                    AudioController.Instance.PlayInterfaceCityContextUpgradeButtonCompleted();
                    LandService.ExplorationSpeedup(this.gameObject, explorationTimerTracker);
                };

                speedupButton.Setup(explorationTimerTracker, null, null, speedupCallback, speedupFreeCallback, completeCallback, null, false);

                isConverted = true;
            }
        }

        return isConverted;
    }

    /// <summary>
    /// Returns true when the research store holds a non-null entry for the tracker ID.
    /// </summary>
    private bool TrySetupResearch(AbstractTimerTracker timerTracker)
    {
        bool isConverted = false;

        this.researchTimerTracker = timerTracker as ResearchTimerTracker;
        if (researchTimerTracker != null)
        {
            Research research;
            if (!Singleton<RequirementStore>.Instance.researches.TryGetValue(researchTimerTracker.ID, out research))
            {
                return isConverted;
            }

            if (research != null)
            {
                progressBarTimerDriver.Setup(researchTimerTracker);

                // The research's own name format is appended after the research text, and the
                // combined string is then filled with the requirement name as {0} and the research
                // level as {1}.
                titleText.text = string.Format(researchTitleFormat + " " +  research.Requirement.NameFormat, research.Requirement.name, research.level);
                
                ObserverCallback speedupCallback = delegate () {
                    AudioController.Instance.PlayInterfaceCityContextUpgradeButtonSpeedup();
                    ResearchService.ResearchSpeedup(this.gameObject, researchTimerTracker);
                };

                ObserverCallback speedupFreeCallback = delegate () {
                    AudioController.Instance.PlayInterfaceCityContextUpgradeButtonSpeedupFree();
                    ResearchService.ResearchSpeedup(this.gameObject, researchTimerTracker);
                };

                ObserverCallback completeCallback = delegate () {
                    AudioController.Instance.PlayInterfaceCityContextUpgradeButtonCompleted();
                    ResearchService.ResearchSpeedup(this.gameObject, researchTimerTracker);
                };

                speedupButton.Setup(timerTracker, null, null, speedupCallback, speedupFreeCallback, completeCallback, null, false);

                isConverted = true;
            }
        }

        return isConverted;
    }

    /// <summary>
    /// Returns true when the troop store holds a training for the tracker ID; the title combines
    /// the amount, the tier and the troop name.
    /// </summary>
    private bool TrySetupTroopTraining(AbstractTimerTracker timerTracker)
    {
        bool isConverted = false;

        this.trainingTimerTracker = timerTracker as TrainingTimerTracker;
        if (trainingTimerTracker != null)
        {
            TroopTraining training;
            if (!Singleton<TroopStore>.Instance.troopTrainings.TryGetValue(trainingTimerTracker.ID, out training))
            {
                return isConverted;
            }

            if (training != null)
            {
                progressBarTimerDriver.Setup(trainingTimerTracker);

                Troop troop = Singleton<TechTreeStore>.Instance.techTree.troops[training.troopId];

                // The tier comes from a LEVEL_UNLOCK attribute query for this troop id and is cast
                // to int, which drops any fraction.
                int troopTier = (int)Singleton<AttributeStore>.Instance.QuerySingleIndexed(AttributeType.LEVEL_UNLOCK, 0.0f, AttributeContext.NONE, AttributeTarget.TROOPS, AttributeModifier.ALL, AttributeTarget.PER_TROOP, training.troopId);

                string troopName = troop.name;

                // For exactly one troop, a trailing lowercase "s" is cut from the name, so
                // "Archers" becomes "Archer". A name without a final "s" is left as it is.
                if (training.amount == 1)
                {
                    if (troopName.EndsWith("s"))
                    {
                        troopName = troopName.Substring(0, troopName.Length - 1);
                    }
                }

                titleText.text = string.Format(trainingTitleFormat, training.amount, troopTier, troopName);
                
                ObserverCallback speedupCallback = delegate () {
                    AudioController.Instance.PlayInterfaceCityContextUpgradeButtonSpeedup();
                    TroopService.TrainingSpeedup(this.gameObject, trainingTimerTracker);
                };

                // Training gets only the paid speedup callback; the free and completed slots are
                // null.
                speedupButton.Setup(timerTracker, null, null, speedupCallback, null, null, null, false);

                isConverted = true;
            }
        }

        return isConverted;
    }

    private bool TrySetupTroopHealing(AbstractTimerTracker timerTracker)
    {
        bool isConverted = false;

        this.healingTimerTracker = timerTracker as HealingTimerTracker;
        if (healingTimerTracker != null)
        {
            TroopHealing healing;
            if (!Singleton<TroopStore>.Instance.troopHealings.TryGetValue(healingTimerTracker.ID, out healing))
            {
                return isConverted;
            }

            if (healing != null)
            {
                progressBarTimerDriver.Setup(healingTimerTracker);

                // troopId is nullable. With a troop id the title names the troop; without one it
                // uses the generic count form. In both forms, amount 1 gets no suffix, while
                // amounts 0 or 3 get "s".
                if (healing.troopId != null)
                {
                    
                    Troop troop = Singleton<TechTreeStore>.Instance.techTree.troops[healing.troopId.Value];

                    int troopTier = (int)Singleton<AttributeStore>.Instance.QuerySingleIndexed(AttributeType.LEVEL_UNLOCK, 0.0f, AttributeContext.NONE, AttributeTarget.TROOPS, AttributeModifier.ALL, AttributeTarget.PER_TROOP, healing.troopId.Value);

                    string troopName = troop.name;
                    
                    titleText.text = string.Format(healingTroopTitleFormat, healing.amount, troopName, (healing.amount == 1 ? string.Empty: "s"));
                }
                else
                {
                    titleText.text = string.Format(healingGenericTitleFormat, healing.amount, (healing.amount == 1 ? string.Empty : "s"));
                }

                
                ObserverCallback speedupCallback = delegate () {
                    AudioController.Instance.PlayInterfaceCityContextUpgradeButtonSpeedup();
                    TroopService.HealingSpeedup(this.gameObject, healingTimerTracker);
                };
                
                speedupButton.Setup(healingTimerTracker, null, null, speedupCallback, null, null, null, false);

                isConverted = true;
            }
        }

        return isConverted;
    }

    /// <summary>
    /// Unlike the other kinds, the lookup key comes from the timer's model (its hero type) rather
    /// than the tracker ID, and the user's hero must be in the hero store.
    /// </summary>
    private bool TrySetupHeroTier(AbstractTimerTracker timerTracker)
    {
        bool isConverted = false;

        this.heroTierTimerTracker = timerTracker as HeroTierTimerTracker;
        if (heroTierTimerTracker != null)
        {
            UserHero training;
            HeroTierTimer heroTierTimer = heroTierTimerTracker.Model;
            if (!Singleton<HeroStore>.Instance.userHeroes.TryGetValue(heroTierTimer.heroType, out training))
            {
                return false;
            }

            if (training != null)
            {
                progressBarTimerDriver.Setup(heroTierTimerTracker);
                
                // The title shows the hero's current tier name and the timer's expectedValue as
                // the tier being reached.
                titleText.text = string.Format(heroTierTitleFormat, training.HeroTier.name, heroTierTimer.expectedValue);

                ObserverCallback speedupCallback = delegate () {
                    AudioController.Instance.PlayInterfaceCityContextUpgradeButtonSpeedup();
                    HeroService.HeroTierSpeedup(this.gameObject, heroTierTimerTracker);
                };

                ObserverCallback speedupFreeCallback = delegate () {
                    AudioController.Instance.PlayInterfaceCityContextUpgradeButtonSpeedupFree();
                    HeroService.HeroTierSpeedup(this.gameObject, heroTierTimerTracker);
                };

                ObserverCallback completeCallback = delegate () {
                    AudioController.Instance.PlayInterfaceCityContextUpgradeButtonCompleted();
                    HeroService.HeroTierSpeedup(this.gameObject, heroTierTimerTracker);
                };


                speedupButton.Setup(timerTracker, null, null, speedupCallback, speedupFreeCallback, completeCallback, null, false);

                isConverted = true;
            }
        }

        return isConverted;
    }

    /// <summary>
    /// Subscribes to item changes, fills the token list without reloading the table, and starts the
    /// inherited delayed refresh coroutine.
    /// </summary>
    public override void OnShow()
    {
        Singleton<ItemStore>.Instance.userItems.Observe(OnUserItemsUpdate);
        OnUserItemsUpdate(false);
        StartCoroutine(DelayedTableRefresh());

        if (abstractTimerTracker != null)
        {
            // Observes the tracker's state so that a finished or cleaned timer closes the dialog.
            // It also mutes the matching completion toast while the screen is up; OnHide or
            // OnTimerStateUpdate turns it back on.
            abstractTimerTracker.ObserveState(OnTimerStateUpdate, true);
            DisableToasts(abstractTimerTracker);
        }

        // Only construction, research, training and healing have a side display, so exploration
        // and hero tier timers show none. The land display receives the untyped field, which
        // refers to the same object as the construction tracker.
        if (constructionTimerTracker != null)
        {
            landDisplay.Setup(abstractTimerTracker);
        }
        else if (researchTimerTracker != null)
        {
            researchDisplay.Setup(researchTimerTracker);
        }
        else if (trainingTimerTracker != null)
        {
            troopTrainingDisplay.Setup(trainingTimerTracker);
        }
        else if (healingTimerTracker != null)
        {
            troopHealingDisplay.Setup(healingTimerTracker);
        }
    }

    /// <summary>
    /// Null trackers, and timer types not in toastMapping, leave every toast category untouched.
    /// </summary>
    protected void DisableToasts(AbstractTimerTracker timerTracker)
    {
        if (timerTracker == null)
        {
            return;
        }
        ToastType toast;
        if (toastMapping.TryGetValue(timerTracker.GetTimerType(), out toast))
        {
            KrakenScreenController.Instance.toastOverlay.DisableCategory(toast);
        }
    }

    /// <summary>
    /// This is the counterpart of DisableToasts; it is called when the screen hides or the timer
    /// ends, so the category is not left disabled.
    /// </summary>
    protected void EnableToasts(AbstractTimerTracker timerTracker)
    {
        if (timerTracker == null)
        {
            return;
        }
        ToastType toast;
        if (toastMapping.TryGetValue(timerTracker.GetTimerType(), out toast))
        {
            KrakenScreenController.Instance.toastOverlay.EnableCategory(toast);
        }
    }

    /// <summary>
    /// Reverses OnShow. It cleans the side display picked by the same order, re-enables the toast
    /// and drops both observations. If the timer has already ended, abstractTimerTracker is null
    /// and only the item observation is removed.
    /// </summary>
    public override void OnHide()
    {
        if (constructionTimerTracker != null)
        {
            landDisplay.Clean();
        }
        else if (researchTimerTracker != null)
        {
            researchDisplay.Clean();
        }
        else if (trainingTimerTracker != null)
        {
            troopTrainingDisplay.Clean();
        }
        else if (healingTimerTracker != null)
        {
            troopHealingDisplay.Clean();
        }

        if (abstractTimerTracker != null)
        {
            EnableToasts(abstractTimerTracker);
            abstractTimerTracker.RemoveStateObservation(OnTimerStateUpdate);
        }

        Singleton<ItemStore>.Instance.userItems.RemoveObservation(OnUserItemsUpdate);
    }

    /// <summary>
    /// Cleans all four displays no matter which one is active, which Setup relies on to start from
    /// a blank state.
    /// </summary>
    public override void Clean()
    {
        landDisplay.Clean();
        researchDisplay.Clean();
        troopTrainingDisplay.Clean();
        troopHealingDisplay.Clean();
    }

    /// <summary>
    /// Finished and cleaned are both treated as the end of the timer. The tracker is set to null
    /// before the dialog is hidden, so a later OnHide does not repeat the toast and observation
    /// steps, and TargetValue falls back to the base value.
    /// </summary>
    private void OnTimerStateUpdate(TimerState timerState)
    {
        if (timerState == TimerState.STATE_FINISHED || timerState == TimerState.STATE_CLEANED)
        {
            if (abstractTimerTracker != null)
            {
                EnableToasts(abstractTimerTracker);
                abstractTimerTracker.RemoveStateObservation(OnTimerStateUpdate);
                abstractTimerTracker = null;
            }

            KrakenScreenController.Instance.HideDialog<InventoryDialogController>();
        }
    }

    /// <summary>
    /// This parameterless overload is the one passed to Observe, so every item change after OnShow
    /// reloads the table.
    /// </summary>
    private void OnUserItemsUpdate()
    {
        OnUserItemsUpdate(true);
    }

    /// <summary>
    /// Rebuilds the list from scratch on each call, so tokens that are used up or removed
    /// disappear. refreshTable is false only for the first fill in OnShow.
    /// </summary>
    private void OnUserItemsUpdate(bool refreshTable)
    {
        speedupTokens.Clear();
        speedupTokens.AddRange(Singleton<ItemStore>.Instance.GetItemsOfType<InventoryCounterUnit>(CounterUnitType.SpeedupToken, null));
        // Rows appear in InventoryCounterUnitComparer's order after every rebuild.
        speedupTokens.Sort(new InventoryCounterUnitComparer());

        if (refreshTable)
        {
            tableView.ReloadData();
        }
    }

    public override int GetNumberOfRowsForTableView(TableView tableView)
    {
        return speedupTokens.Count;
    }

    /// <summary>
    /// Reuses or creates an item cell and binds it to the token at this row, so row must be below
    /// speedupTokens.Count.
    /// </summary>
    public override TableViewCell GetCellForRowInTableView(TableView tableView, int row)
    {
        InventoryItemController cell;
        TableViewCell tableViewCell = tableView.GetOrCreateCell(itemPrefab, itemParent, itemPrefab.reuseIdentifier, out cell);

        // Token values are read as seconds and shown as an abbreviated time span; the same
        // formatter fills both value slots of the cell.
        InventoryItemController.InventoryValueFormatter timeFormatter = delegate (float value) {
            return KrakenUtility.FormatAbbreviatedTimeSpan(System.TimeSpan.FromSeconds(value), true, 0);
        };
        
        cell.Setup(this, speedupTokens[row], timeFormatter, timeFormatter, true, true, true);
        return tableViewCell;
    }
}
