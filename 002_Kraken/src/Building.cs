using System;
using System.Collections.Generic;

/// <summary>
/// A building of the tech tree with its stats per level (1..N).
/// </summary>
[Serializable]
public class Building
{
	/// <summary>
	/// The server's building type numbers (the type field holds one). Some kinds have two names
	/// (older and newer data); both name the same number. The global BuildingType names the same
	/// numbers by the building's role in the city.
	/// </summary>
	public static class Type
	{
		public const int TOWN_HALL = 1;
		public const int FARM = 2;
		public const int QUEST = 3;
		public const int HERO = 4;
		public const int RESEARCH = 5;
		public const int TRAINING = 6;
		public const int HEALING = 7;
		public const int MISCELLANEOUS = 8;
		public const int CLAN_HALL = 9;
		public const int DEFENSEBLDG = 10;

		public const int ITEM = HERO;
		public const int RESEARCHER = RESEARCH;
		public const int TROOP_FACTORY = TRAINING;
		public const int HOSPITAL = HEALING;
		public const int CLAN_CHEST_ARMORY = MISCELLANEOUS;
		public const int CLAN_ALLY = CLAN_HALL;
		public const int DEFENCE = DEFENSEBLDG;
	}

	/// <summary>
	/// The building's role, numbered like Type (see the global BuildingType).
	/// </summary>
	public enum BuildingType
	{
		TOWN_HALL = global::BuildingType.TOWN_HALL,
		TRAIN = global::BuildingType.TRAIN,
		COMMUNITY = global::BuildingType.COMMUNITY,
		DRAGON = global::BuildingType.DRAGON,
		LAB = global::BuildingType.LAB,
		TRAIN_OFFICE = global::BuildingType.TRAIN_OFFICE,
		HOSPITAL = global::BuildingType.HOSPITAL,
		TAVERN = global::BuildingType.TAVERN,
		WARHALL = global::BuildingType.WARHALL,
		WALL = global::BuildingType.WALL,
		HERO_BUILDING = global::BuildingType.HERO_BUILDING,
	}

	public int id;
	public string name;
	public string description;
	/// <summary>
	/// The server's building type number (see Type and the global BuildingType).
	/// </summary>
	public int type;
	public int sortType;

	public Dictionary<int, BuildingStats> stats;

	/// <summary>
	/// Whether this building can go to level on the land, and what it takes.
	/// </summary>
	public BuildingConstructability GetConstructability(int landId, int level, bool checkCost = true)
	{
		return BuildingConstructability.Get(landId, id, level, checkCost);
	}

	/// <summary>
	/// True when the first copy must stand on one land (its count requirement's first level names
	/// the land).
	/// </summary>
	public bool HasSpecificBuildLocation(out int landId)
	{
		landId = -1;
		BuildingStats firstLevel;
		if (stats == null || !stats.TryGetValue(1, out firstLevel) || firstLevel == null)
		{
			return false;
		}

		Requirement requirement;
		if (!Singleton<TechTreeStore>.Instance.techTree.requirements.TryGetValue(firstLevel.countRequirementId, out requirement)
			|| requirement == null || requirement.levels == null)
		{
			return false;
		}

		RequirementLevel requirementLevel;
		if (requirement.levels.TryGetValue(1, out requirementLevel) && requirementLevel != null && requirementLevel.requiredLandId.HasValue)
		{
			landId = requirementLevel.requiredLandId.Value;
			return true;
		}
		return false;
	}
}
