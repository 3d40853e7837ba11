/*
 * A relic card that offers breaking a higher-star relic down into the relic one step below it in
 * the chain. The break button is shown and actionable only when the breaking recipe can be
 * satisfied once from the player's items. Confirming sends that recipe to HeroService as a craft
 * of the lower relic.
 */
using UnityEngine;
using UnityEngine.Events;

public class DragonRelicModalBreakableItem : DragonRelicModalItem {

    [Header("Relic Action")]
    public ButtonStyleController breakButton;

    [Header("Miscellaneous")]
    public Canvas craftingDirectionCanvas;

    private CounterUnitConversion breakingRecipe;
    private RelicCounterUnit relicToBreakInto;

    public void Setup(RelicCounterUnit relicCounterUnit, 
                      CounterUnitConversion breakingRecipe,
                      RelicCounterUnit relicToBreakInto,
                      DragonSpireDialogRelicItemController relicItemController) {

        base.Setup(relicCounterUnit, relicItemController);

        this.breakingRecipe = breakingRecipe;
        this.relicToBreakInto = relicToBreakInto;

        // A null recipe counts as not having enough materials, so the button is hidden.
        bool hasEnoughMats = breakingRecipe != null && breakingRecipe.IsSatisfied(Singleton<ItemStore>.Instance.userItems.BackingDictionary(), null, 1);

        breakButton.gameObject.SetActive(hasEnoughMats);

        breakButton.Actionable = hasEnoughMats;
        int relicId = relicCounterUnit.id;

        breakButton.SetUnactionableAction(() => {
            KrakenScreenController.Instance.ShowAlertModalAsync("Cannot Break Relic", $"Not enough materials to break {relicCounterUnit.name}", (caller, OnIconUpdate) => {
                AssetStore.Instance.GetItemAssetAsync(caller, relicId, OnIconUpdate);
            });
        });

        craftingDirectionCanvas.sortingLayerName = "UserInterface";
    }

    public void OnBreakButtonClicked() {
        KrakenScreenController.Instance.ShowConfirmationModal("Before you break...",
            $"Are you sure you want to break {relicCounterUnit.name} into a lower tier {relicToBreakInto.name}?",
            null, () => {
                // Breaking is carried out as crafting one relicToBreakInto with breakingRecipe,
                // whose input is this card's relic.
                HeroService.CraftRelic(relicItemController.gameObject, relicToBreakInto.id, breakingRecipe, 1);
            });
    }
}
