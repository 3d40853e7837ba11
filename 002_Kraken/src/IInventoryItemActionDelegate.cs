/// <summary>
/// What the inventory rows and the quantity modals do with an item: use or buy some, answer when
/// none is owned, and how much the use is meant to cover.
/// </summary>
public interface IInventoryItemActionDelegate
{
    /// <summary>
    /// The amount the items are used towards (seconds left, energy missing...).
    /// </summary>
    float TargetValue { get; }

    void Use(InventoryCounterUnit inventoryCounterUnit, int amount);

    /// <summary>
    /// Buys amount of the item; onSuccess runs once the purchase went through.
    /// </summary>
    void Buy(InventoryCounterUnit inventoryCounterUnit, int amount, System.Action onSuccess = null);

    void NoneOwned(InventoryCounterUnit inventoryCounterUnit);
}
