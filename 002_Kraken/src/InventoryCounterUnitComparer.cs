using System.Collections.Generic;

/// <summary>
/// Orders inventory items by sortType, then value (small first), then id.
/// </summary>
public class InventoryCounterUnitComparer : IComparer<InventoryCounterUnit>
{
	public int Compare(InventoryCounterUnit x, InventoryCounterUnit y)
	{
		if (ReferenceEquals(x, y))
			return 0;
		if (x == null)
			return 1;
		if (y == null)
			return -1;

		int order = x.sortType.CompareTo(y.sortType);
		if (order == 0)
			order = x.value.CompareTo(y.value);
		if (order == 0)
			order = x.id.CompareTo(y.id);
		return order;
	}
}
