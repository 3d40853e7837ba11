using System;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// A piece of equipment of the tech tree: where it may go, its level curve, the attributes it
/// gives (fixed ones and ones that follow an attribute curve by level) and what it is worth
/// when broken down (jewels, res1..res4).
/// </summary>
[Serializable]
public class ExperienceUnit
{
	public int id;
	public string name;
	public ExperienceUnitType type;
	public int rarity = 1;
	public int sortType;
	public int? maxLevel;
	public int levelCurveId;
	public List<ExperienceUnitLocation> validSlots;

	public Dictionary<string, float> attributes;
	/// <summary>Attribute name to AttributeCurve id.</summary>
	public Dictionary<string, int> attributeCurves;

	public int? valuePoints;
	public int? valueRes1;
	public int? valueRes2;
	public int? valueRes3;
	public int? valueRes4;

	[JsonIgnore]
	public ExperienceUnitLevelCurve LevelCurve
	{
		get
		{
			ExperienceUnitLevelCurve curve;
			Singleton<TechTreeStore>.Instance.techTree.equipmentCurves.TryGetValue(levelCurveId, out curve);
			return curve;
		}
	}

	/// <summary>
	/// The first slot it may go in (NONE if it has none).
	/// </summary>
	public ExperienceUnitSlot GetValidSlot()
	{
		if (validSlots != null)
		{
			foreach (ExperienceUnitLocation location in validSlots)
			{
				if (location != null)
				{
					return location.slot;
				}
			}
		}
		return ExperienceUnitSlot.NONE;
	}
}
