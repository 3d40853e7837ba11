using System;
using System.Collections.Generic;
using JALMELIO.Utility;

/// <summary>
/// A recipe turning items into another (crafting or breaking a relic). id is set from the key the
/// recipe has in its item's map.
/// </summary>
[Serializable]
public class CounterUnitConversion
{
	public int id;
	public List<CounterUnitConversionItem> inputCounterUnits;

	/// <summary>
	/// True when the owned items cover the ingredients times recipeCount, after taking away the
	/// counts already set aside (reserved, may be null).
	/// </summary>
	public bool IsSatisfied(IDictionary<int, UserCounterUnit> ownedItems, IDictionary<int, int> reserved, int recipeCount, bool logFailure = true)
	{
		if (inputCounterUnits == null)
		{
			return true;
		}

		foreach (CounterUnitConversionItem item in inputCounterUnits)
		{
			UserCounterUnit owned = null;
			int ownedCount = ownedItems != null && ownedItems.TryGetValue(item.counterUnitId, out owned) && owned != null ? owned.count : 0;
			int reservedCount = 0;
			if (reserved != null)
			{
				reserved.TryGetValue(item.counterUnitId, out reservedCount);
			}

			int needed = item.count * recipeCount;
			if (ownedCount - reservedCount < needed)
			{
				if (logFailure)
				{
					Logging.Log("CounterUnitConversion {0}: item {1} needs {2}, has {3}", id, item.counterUnitId, needed, ownedCount - reservedCount);
				}
				return false;
			}
		}
		return true;
	}
}
