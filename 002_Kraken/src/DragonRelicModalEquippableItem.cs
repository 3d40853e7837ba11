/*
 * A card for the relic that fits the dragon's slot, which can be equipped or crafted directly.
 * Setup shows the slot's level requirement and attributes, labels the button from the relic's
 * state, and decides whether the button acts. OnButtonClicked then equips, crafts, or asks for
 * confirmation before crafting. When the button is unactionable, its action opens an alert that
 * explains why.
 */
using JALMELIO.Utility;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DragonRelicModalEquippableItem : DragonRelicModalItem {

    [Header("Additional Relic Information")]
    public Text requirementsText;
    public Color requirementsMetTextColor;
    public Color requirementsNotMetTextColor;

    [Header("Relic Attributes")]
    public AttributeDisplay attributeDisplay;

    [Header("Relic Action")]
    public ButtonStyleController button;

    private CounterUnitConversion craftingRecipe;

    private DragonRelic dragonRelic;

    /// <summary>
    /// Owned and unequipable relics show EQUIP, equipped shows EQUIPPED, and every other state
    /// shows CRAFT.
    /// </summary>
    public string GetButtonText(DragonRelic.State state) {
        switch (dragonRelic.state) {
            case DragonRelic.State.OWNED:
            case DragonRelic.State.UNEQUIPABLE:
                return "EQUIP";
            case DragonRelic.State.EQUIPPED:
                return "EQUIPPED";
            default:
                return "CRAFT";
        }
    }

    public void Setup(DragonRelic dragonRelic,
                      CounterUnitConversion craftingRecipe,
                      DragonSpireDialogRelicItemController relicItemController) {

        base.Setup(dragonRelic.relicCounterUnit, relicItemController);

        this.dragonRelic = dragonRelic;
        this.craftingRecipe = craftingRecipe;

        requirementsText.text = String.Format("Level {0} Dragon Required", dragonRelic.slot.levelRequired);

        // The colour follows RequirementsMet, independent of the relic's state.
        requirementsText.color = dragonRelic.RequirementsMet() ? requirementsMetTextColor : requirementsNotMetTextColor;

        attributeDisplay.Clean();
        attributeDisplay.DisplayAttributes(dragonRelic.slot.SimpleAttributes, dragonRelic.slot.SimpleAttributes);

        Text buttonText = button.gameObject.GetComponentInChildren<Text>();

        buttonText.text = GetButtonText(dragonRelic.state);

        // && binds tighter than ||, so the recipe check applies only to the two crafting states.
        // Owned is always actionable, and any state not named here is not.
        button.Actionable = dragonRelic.state == DragonRelic.State.OWNED ||
                            (dragonRelic.state == DragonRelic.State.CRAFTABLE ||
                             dragonRelic.state == DragonRelic.State.CRAFTABLE_REQ_NOT_MET) &&
                             craftingRecipe != null && 
                             craftingRecipe.IsSatisfied(Singleton<ItemStore>.Instance.userItems.BackingDictionary(), null, 1);

        int relicId = relicCounterUnit.id;
        UserHero userHero = dragonRelic.userHero;
        HeroTierRelicSlot relicSlot = dragonRelic.slot;
        // The title says Equip for the owned, unequipable and equipped states, and Craft for every
        // other state.
        string unactionableTitle = $"Cannot {(dragonRelic.state == DragonRelic.State.OWNED || dragonRelic.state == DragonRelic.State.UNEQUIPABLE || dragonRelic.state == DragonRelic.State.EQUIPPED ? "Equip" : "Craft")} Relic";

        button.SetUnactionableAction(() => {
            KrakenScreenController.Instance.ShowAlertModalAsync(unactionableTitle, GetUnactionableMessage(dragonRelic.state), (caller, OnIconUpdate) => {
                CounterUnit relic = null;
                // Looks the relic up by id each time the alert asks for its icon; if the id is
                // missing, relic stays null.
                Singleton<TechTreeStore>.Instance.techTree.items.TryGetValue(relicId, out relic);
                AssetStore.Instance.GetItemAssetAsync(caller, relic, OnIconUpdate);
            });
        });
    }

    public override void Clean() {
        // Cleans the attribute display before the base releases queried assets.
        attributeDisplay.Clean();

        base.Clean();
    }

    public void OnButtonClicked() {

        switch (dragonRelic.state) {
            case DragonRelic.State.OWNED:
                // The callback passed to EquipRelicInSlot hides the relic modal.
                HeroService.EquipRelicInSlot(gameObject, dragonRelic.userHero.heroType, dragonRelic.slot.slotId, () => {
                    KrakenScreenController.Instance.HideModal<DragonRelicModalController>();
                });
                break;
            case DragonRelic.State.CRAFTABLE:
                HeroService.CraftRelic(relicItemController.gameObject, relicCounterUnit.id, craftingRecipe, 1);
                break;
            case DragonRelic.State.CRAFTABLE_REQ_NOT_MET:
                // Crafting is still allowed when the dragon's level is too low to equip, but only
                // after the player confirms.
                KrakenScreenController.Instance.ShowConfirmationModal("Before you craft...",
                    "Your dragon's level isn't high enough to equip this item after crafting.\n\nAre you sure you want to continue?",
                    null, () => {
                        HeroService.CraftRelic(relicItemController.gameObject, relicCounterUnit.id, craftingRecipe, 1);
                    });
                break;
            default:
                Logging.LogError("Invalid action on a relic in state: {0}", dragonRelic.state);
                break;
        }
    }

    private string GetUnactionableMessage(DragonRelic.State state) {
        switch (dragonRelic.state) {
            case DragonRelic.State.EQUIPPED:
                return "Relic is already equipped.";
            case DragonRelic.State.UNOWNED:
                // Unowned with no recipe means this card offers no way to get the relic; with a
                // recipe, the materials are short.
                return craftingRecipe == null ? "You do not own this relic." : "You do not have enough materials to craft this relic.";
            case DragonRelic.State.CRAFTABLE:
            case DragonRelic.State.CRAFTABLE_REQ_NOT_MET:
                return "You do not have enough materials to craft this relic.";
            case DragonRelic.State.UNEQUIPABLE:
                return $"Requires a level {dragonRelic.slot.levelRequired} dragon to equip.";
            default:
                return "Unknown reason.";
        }
    }
}
