/*
 * Builds the relic modal for one dragon relic slot. When the slot's relic is owned, unequipable or
 * equipped, the modal shows a single equippable card. Otherwise it walks recipe chains from the
 * slot's relic in both directions: higher-star relics that can be broken down go above the
 * equippable card, and lower-star relics that can be crafted up go below it. OnShow builds the
 * cards and subscribes to item changes; each change rebuilds the DragonRelic from its hero and
 * slot before redrawing. OnHide unsubscribes and destroys every card.
 */
using JALMELIO.Utility;
using System;
using System.Collections.Generic;
using UnityEngine;
using JALMELIO.Extension;

/// <summary>
/// Result of one chain walk: the relics in walking order, and the recipes keyed by the id of the
/// relic each recipe produces.
/// </summary>
public class RelicRecipeChain {
    public List<RelicCounterUnit> relics;
    public Dictionary<int, CounterUnitConversion> recipes;

    public RelicRecipeChain(List<RelicCounterUnit> relics, Dictionary<int, CounterUnitConversion> recipes) {
        this.relics = relics;
        this.recipes = recipes;
    }
}

public class DragonRelicModalController : KrakenModalController {

    [Header("Relic Items")]
    public DragonRelicModalEquippableItem equippableRelicPrefab;
    public DragonRelicModalCraftableItem craftableRelicPrefab;
    public DragonRelicModalBreakableItem breakableRelicPrefab;

    [Header("Relic Content")]
    public Transform relicContentTransform;

    /// <summary>
    /// Chooses the direction GetRelicRecipeChain walks: BREAKING follows inputs with more stars,
    /// and CRAFTING follows inputs with fewer.
    /// </summary>
    private enum RecipeType {
        CRAFTING = 1,
        BREAKING = 2
    }

    private DragonRelic relic;
    private DragonSpireDialogRelicItemController relicItemController;

    /// <summary>
    /// Every card currently instantiated, so ClearRelicItems can clean and destroy them.
    /// </summary>
    private List<DragonRelicModalItem> relicItems = new List<DragonRelicModalItem>();

    public override void OnShow() {
        base.OnShow();

        // Subscribes before the first build so any later change to the user's items redraws the
        // list.
        Singleton<ItemStore>.Instance.userItems.Observe(ReloadRelicItems);
        ShowRelicItems();
    }

    public override void OnHide() {
        // Unsubscribes before destroying the cards, so item changes no longer trigger
        // ReloadRelicItems once the modal is hidden.
        Singleton<ItemStore>.Instance.userItems.RemoveObservation(ReloadRelicItems);

        Clean();
        base.OnHide();
    }

    public override void Setup(params object[] args) {
        base.Setup(args);

        int requiredArgumentCount = 2;

        // Exactly two arguments are required; any other count logs an error and leaves relic
        // unset.
        if (args.Length != requiredArgumentCount) {
            Logging.LogError("{0}: {1} parameter expected [(DragonRelic), (DragonSpireDialogRelicItemController)], got {2}", Logging.GetLogPrefix(this), requiredArgumentCount, args.Length);
            return;
        }

        relic = args[0] as DragonRelic;
        relicItemController = args[1] as DragonSpireDialogRelicItemController;
        
        UserHero userHero = relic.userHero;
        int relicSlotId = relic.slot.slotId;
    }

    private void Clean() {
        ClearRelicItems();
    }

    private void ClearRelicItems() {
        foreach (DragonRelicModalItem relicItem in relicItems) {
            relicItem.Clean();
            Destroy(relicItem.gameObject);
        }

        relicItems.Clear();
    }

    private void ReloadRelicItems() {
        if (relic == null) {
            Logging.LogError("Current relic is null.");
            return;
        }

        int relicSlotId = relic.slot.slotId;
        UserHero userHero = relic.userHero;
        HeroTier heroTier = userHero.HeroTier;

        if (heroTier == null) {
            Logging.LogError("No hero tier found.");
            return;
        }

        HeroTierRelicSlot relicSlot = null;
        if (!heroTier.relicSlots.TryGetValue(relicSlotId, out relicSlot) || relicSlot == null) {
            Logging.LogError("No relic slot found.");
            return;
        }

        // A fresh DragonRelic is built from the hero and slot so that its state and relic unit
        // reflect the changed items.
        relic = new DragonRelic(userHero, relicSlot);

        ShowRelicItems();
    }

    private void ShowRelicItems() {
        // Always clears first, so a redraw never stacks cards. If the relic has no counter unit,
        // the modal is left empty.
        ClearRelicItems();

        if (relic.relicCounterUnit == null) {
            Logging.LogError("No relic item found.");
            return;
        }

        if (relic.state == DragonRelic.State.OWNED || relic.state == DragonRelic.State.UNEQUIPABLE || relic.state == DragonRelic.State.EQUIPPED) {
            AddEquippableRelicItem(null);
        }
        else {
            AddBreakableRelics();
            AddCraftatbleRelics();
        }
    }

    private void AddBreakableRelics() {
        RelicRecipeChain relicBreakingRecipeChain = GetRelicRecipeChain(relic, RecipeType.BREAKING);
        RelicCounterUnit currentRelic = relic.relicCounterUnit;

        // Cards are pushed while walking upward in stars and popped afterwards. This parents them
        // highest-star first, so the list runs down toward the equippable card.
        Stack<DragonRelicModalBreakableItem> breakableRelicItems = new Stack<DragonRelicModalBreakableItem>();

        foreach (RelicCounterUnit relic in relicBreakingRecipeChain.relics) {
            DragonRelicModalBreakableItem breakingItem = Instantiate(breakableRelicPrefab);
            // Each card shows a higher relic that breaks into currentRelic, the previous step in
            // the chain, using the recipe keyed by currentRelic's id.
            breakingItem.Setup(relic, relicBreakingRecipeChain.recipes.GetValueOrNull(currentRelic.id), currentRelic, relicItemController);

            breakableRelicItems.Push(breakingItem);
            relicItems.Add(breakingItem);

            currentRelic = relic;
        }

        while (breakableRelicItems.Count > 0) {
            DragonRelicModalBreakableItem craftableItem = breakableRelicItems.Pop();
            ParentRelicItem(craftableItem, relicContentTransform);
        }
    }

    private void AddCraftatbleRelics() {
        RelicRecipeChain relicCraftingRecipeChain = GetRelicRecipeChain(relic, RecipeType.CRAFTING);
        // The equippable card is added before the craftable cards, which places it between the
        // breakable cards and the lower-star ones.
        AddEquippableRelicItem(relicCraftingRecipeChain.recipes.GetValueOrNull(relic.slot.relicId));

        RelicCounterUnit currentRelic = relic.relicCounterUnit;

        foreach (RelicCounterUnit relic in relicCraftingRecipeChain.relics) {
            DragonRelicModalCraftableItem craftableItem = Instantiate(craftableRelicPrefab);
            // Each card gets two recipes: the one keyed by its own id, which crafts it, and the
            // one keyed by the relic one step higher, from which the card reads how many of itself
            // that recipe needs.
            craftableItem.Setup(relic, relicCraftingRecipeChain.recipes.GetValueOrNull(relic.id), relicCraftingRecipeChain.recipes.GetValueOrNull(currentRelic.id), relicItemController);
            ParentRelicItem(craftableItem, relicContentTransform);

            currentRelic = relic;

            relicItems.Add(craftableItem);
        }
    }

    private void AddEquippableRelicItem(CounterUnitConversion craftingRecipe) {
        DragonRelicModalEquippableItem item = Instantiate(equippableRelicPrefab);
        item.Setup(relic, craftingRecipe, relicItemController);
        ParentRelicItem(item, relicContentTransform);

        relicItems.Add(item);
    }

    private void ParentRelicItem(DragonRelicModalItem relicItem, Transform destTransform) {
        relicItem.transform.SetParent(destTransform);
        // SetParent keeps the world transform by default, so local position and scale are reset
        // afterwards to place the card in the content layout.
        relicItem.transform.localPosition = Vector3.zero;
        relicItem.transform.localScale = Vector3.one;
    }

    private HeroTierRelicSlot GetHeroTierRelicSlot(HeroTier heroTier, int relicSlotId) {
        HeroTierRelicSlot relicSlot = null;
        if (!heroTier.relicSlots.TryGetValue(relicSlotId, out relicSlot) || relicSlot == null) {
            Logging.LogError("{0}: No relic slot found for heroType [{1}], heroTier [{2}], slot [{3}]", Logging.GetLogPrefix(this), heroTier.heroType, heroTier.heroTier, relicSlotId);
        }
        return relicSlot;
    }

    private RelicRecipeChain GetRelicRecipeChain(DragonRelic relic, RecipeType recipeType) {
        List<RelicCounterUnit> relics = new List<RelicCounterUnit>();
        Dictionary<int, CounterUnitConversion> recipes = new Dictionary<int, CounterUnitConversion>();

        List<RelicCounterUnit> tempCachedRelics = new List<RelicCounterUnit>();

        HashSet<int> relicIds = new HashSet<int>();
        RelicCounterUnit currentRelic = relic.relicCounterUnit;
        // The set of visited ids ends the walk if recipes ever lead back to a relic already seen.
        while (!relicIds.Contains(currentRelic.id)) {
            relicIds.Add(currentRelic.id);

            RelicCounterUnit nextRelic = null;
            CounterUnitConversion craftingRecipe = null;

            if (currentRelic.conversionMap == null) {
                break;
            }

            // conversionMap holds the recipes that produce currentRelic. The first one that passes
            // IsValidRelicRecipe fixes the next relic, and any further matches are ignored.
            foreach (CounterUnitConversion validRecipe in currentRelic.conversionMap.Values) {
                if (IsValidRelicRecipe(validRecipe, recipeType, currentRelic)) {
                    CounterUnitConversionItem inputItem = validRecipe.inputCounterUnits[0];
                    // IsValidRelicRecipe has already found this input id in the tech tree, so the
                    // indexer has the key.
                    nextRelic = Singleton<TechTreeStore>.Instance.techTree.items[inputItem.counterUnitId] as RelicCounterUnit;
                    craftingRecipe = validRecipe;
                    break;
                }
            }

            if (craftingRecipe == null) {
                break;
            }

            recipes.Add(currentRelic.id, craftingRecipe);

            // Unowned relics wait in tempCachedRelics and are added only once a relic further
            // along is owned, so the chain is cut after its last owned relic. For example,
            // crafting from a 3-star relic with the 2-star unowned and the 1-star owned gives
            // [2-star, 1-star]. If the 1-star were unowned too, the list would be empty.
            if (Singleton<ItemStore>.Instance.GetOwnedCount(nextRelic.id) > 0) {
                relics.AddRange(tempCachedRelics);
                relics.Add(nextRelic);
                tempCachedRelics.Clear();
            }
            else {
                tempCachedRelics.Add(nextRelic);
            }

            currentRelic = nextRelic;
        }

        if (Singleton<ItemStore>.Instance.GetOwnedCount(currentRelic.id) > 0) {
            relics.AddRange(tempCachedRelics);
        }

        return new RelicRecipeChain(relics, recipes);
    }

    private bool IsValidRelicRecipe(CounterUnitConversion recipe, RecipeType recipeType, RelicCounterUnit relicOutput) {
        // Only single-input recipes whose input is a known relic count as chain steps.
        if (recipe.inputCounterUnits.Count != 1) {
            return false;
        }

        CounterUnitConversionItem item = recipe.inputCounterUnits[0];
        CounterUnit counterUnit = null;
        if (!Singleton<TechTreeStore>.Instance.techTree.items.TryGetValue(item.counterUnitId, out counterUnit) || counterUnit == null) {
            return false;
        }

        if (counterUnit.type != CounterUnitType.Relic) {
            return false;
        }

        RelicCounterUnit inputRelic = counterUnit as RelicCounterUnit;

        switch (recipeType) {
            case RecipeType.BREAKING:
                // Stars of the input are compared with the produced relic: breaking needs a
                // higher-star input, and crafting a lower-star one.
                return inputRelic.stars > relicOutput.stars;
            case RecipeType.CRAFTING:
                return inputRelic.stars < relicOutput.stars;
            default:
                return false;
        }
    }
}
