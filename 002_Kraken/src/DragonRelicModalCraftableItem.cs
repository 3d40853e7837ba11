/*
 * A card for a lower-star relic in the crafting chain that can be crafted up toward the slot's
 * relic. Besides the shared details, it shows how many of this relic the next higher relic's
 * recipe needs next to the owned count, and colours the count by whether that need is met. The
 * craft button appears and acts only when this relic's own recipe can be satisfied once.
 */
using JALMELIO.Utility;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DragonRelicModalCraftableItem : DragonRelicModalItem {

    [Header("Additional Relic Information")]
    public Text requiredCraftCountText;
    public Color requiredCraftCountMetColour;
    public Color requiredCraftCountNotMetColour;

    [Header("Relic Action")]
    public ButtonStyleController craftButton;

    private CounterUnitConversion craftingRecipe;

    private void Awake() {
        // Drops the base "×" prefix so the owned count reads as a plain number before the
        // "/required" text. Awake runs on Instantiate, before Setup formats the count.
        relicOwnedCountFormat = "{0}";
    }

    public void Setup(RelicCounterUnit relicCounterUnit, 
                      CounterUnitConversion craftingRecipe,
                      CounterUnitConversion higherTierRelicCraftingRecipe,
                      DragonSpireDialogRelicItemController relicItemController) {

        base.Setup(relicCounterUnit, relicItemController);

        this.craftingRecipe = craftingRecipe;

        //Display required relic count based on higher tier relics' crafting recipe.
        int requiredCount = 0;
        // requiredCount is this relic's count in the higher relic's recipe. It stays 0 when there
        // is no such recipe or this relic is not an input, and then "/?" is shown.
        if (higherTierRelicCraftingRecipe != null) {
            foreach (CounterUnitConversionItem item in higherTierRelicCraftingRecipe.inputCounterUnits) {
                if (item.counterUnitId == relicCounterUnit.id) {
                    requiredCount = item.count;
                    break;
                }
            }
        }
        if (requiredCount == 0 || higherTierRelicCraftingRecipe == null) {
            requiredCraftCountText.text = String.Format("/{0}", "?");
        }
        else {
            requiredCraftCountText.text = String.Format("/{0}", requiredCount);
        }

        // For example, owning 3 against a need of 5 uses the not-met colour. With an unknown need
        // of 0, any owned count uses the met colour.
        countText.color = Singleton<ItemStore>.Instance.GetOwnedCount(relicCounterUnit.id) >= requiredCount ? requiredCraftCountMetColour : requiredCraftCountNotMetColour;

        bool hasEnoughMats = craftingRecipe != null && craftingRecipe.IsSatisfied(Singleton<ItemStore>.Instance.userItems.BackingDictionary(), null, 1);

        craftButton.gameObject.SetActive(hasEnoughMats);

        craftButton.Actionable = hasEnoughMats;


        CounterUnit relic = relicCounterUnit;

        craftButton.SetUnactionableAction(() => {
            KrakenScreenController.Instance.ShowAlertModalAsync("Cannot Craft Relic", $"Not enough materials to craft {relicCounterUnit.name}", (caller, OnIconUpdate) => {
                AssetStore.Instance.GetItemAssetAsync(caller, relic, OnIconUpdate);
            });
        });
    }

    public void OnCraftButtonClicked() {
        // Crafts one of this relic with its own recipe, passing the slot controller's game object
        // to HeroService.
        HeroService.CraftRelic(relicItemController.gameObject, relicCounterUnit.id, craftingRecipe, 1);
    }
}
