/*
 * Builds CraftMap on first read and caches it: a copy of conversionMap's entries with each
 * conversion's id set to its key, so later changes to conversionMap are not seen.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class RelicCounterUnit : CounterUnit
{
	private void GenerateMaps()
	{
		if (_craftMap != null)
		{
			return;
		}

		_craftMap = new Dictionary<int, CounterUnitConversion>();

		if (conversionMap == null)
		{
			return;
		}

		foreach(var unit in conversionMap)
		{
			// The same conversion objects go into both maps, so conversionMap's entries also get
			// their id set.
			unit.Value.id = unit.Key;
			_craftMap.Add(unit.Key, unit.Value);
		}
	}

	public Dictionary<int, CounterUnitConversion> CraftMap
	{
		get
		{
			GenerateMaps();

			return _craftMap;
		}
	}

	public Dictionary<int, CounterUnitConversion> conversionMap;
	private Dictionary<int, CounterUnitConversion> _craftMap;

	public int stars = 1;
}
