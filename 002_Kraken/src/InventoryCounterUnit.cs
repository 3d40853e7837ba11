using System;

/// <summary>
/// An item the player uses from the inventory: value is what one gives (seconds of speedup or
/// shield, resources, energy, jewels, dragon experience); DisplayValue is the same as shown.
/// </summary>
[Serializable]
public class InventoryCounterUnit : CounterUnit
{
	public int value;

	public virtual int DisplayValue
	{
		get { return value; }
	}
}
