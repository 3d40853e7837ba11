using System;
using Newtonsoft.Json;

/// <summary>
/// An item of the tech tree. Items of some kinds carry more (InventoryCounterUnit and its kinds,
/// RelicCounterUnit, AvatarCounterUnit); CounterUnitConverter makes the right class from the kind.
/// maxCount is how many may be owned (null: no limit); pointsCost is its jewel price (0: not sold).
/// </summary>
[Serializable]
[JsonConverter(typeof(CounterUnitConverter))]
public class CounterUnit
{
	public int id;
	public string name;
	public string description;
	public CounterUnitType type;
	public int sortType;
	public int rarity = 1;
	public int? maxCount;
	public int pointsCost;
}
