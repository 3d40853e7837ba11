using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Whether a building can be built (level 1) or raised to a level on a land, and why not.
/// A new copy is gated by the building's count requirement: its level n holds what the n-th copy
/// needs, so maxBuiltCount is how many copies the player's progress allows now. A higher level is
/// gated by the level requirement's level of the same number. Costs are the tech tree's, changed by
/// the CONSTRUCTION_COST attribute.
/// </summary>
public class BuildingConstructability
{
	/// <summary>Requirements met (and a copy is left to build): the job may start.</summary>
	public bool available;
	/// <summary>Worth listing even if locked: the building has a copy or level left to unlock.</summary>
	public bool visible;
	/// <summary>No stats for the level asked: the building is at its top level.</summary>
	public bool atMaxLevel;
	/// <summary>No other construction is running.</summary>
	public bool constructionSpotAvailable;

	public bool canAfford;
	/// <summary>The first resource short, when canAfford is false.</summary>
	public ResourceType failedResourceType;
	public int costRes1;
	public int costRes2;
	public int costRes3;
	public int costRes4;

	public int currentBuiltCount;
	public int maxBuiltCount;
	/// <summary>What is missing, e.g. "Town Hall lvl 3".</summary>
	public string countFailureMessage;

	public static BuildingConstructability Get(int landId, int buildingId, int level, bool checkCost = true, bool checkConstructionSpot = true)
	{
		BuildingConstructability result = new BuildingConstructability();
		result.canAfford = true;
		result.failedResourceType = ResourceType.GOLD;
		result.constructionSpotAvailable = !checkConstructionSpot || Singleton<LandStore>.Instance.GetConstructionLandID() <= 0;

		AccessibleTechTree techTree = Singleton<TechTreeStore>.Instance.techTree;
		Building building;
		if (techTree == null || !techTree.buildings.TryGetValue(buildingId, out building) || building == null || building.stats == null)
		{
			result.countFailureMessage = "Unknown building.";
			return result;
		}

		result.currentBuiltCount = CountBuilt(buildingId);

		BuildingStats firstStats;
		Requirement countRequirement = null;
		if (building.stats.TryGetValue(1, out firstStats) && firstStats != null)
		{
			techTree.requirements.TryGetValue(firstStats.countRequirementId, out countRequirement);
		}
		result.maxBuiltCount = AllowedCount(countRequirement);

		BuildingStats stats;
		if (!building.stats.TryGetValue(level, out stats) || stats == null)
		{
			result.atMaxLevel = true;
			result.visible = result.currentBuiltCount > 0;
			return result;
		}

		if (level <= 1)
		{
			// A new copy: the next copy's level of the count requirement.
			RequirementLevel nextCopy = GetLevel(countRequirement, result.currentBuiltCount + 1);
			if (countRequirement == null)
			{
				// Without a count requirement one copy may stand.
				result.maxBuiltCount = 1;
				result.available = result.currentBuiltCount < 1;
				result.visible = true;
			}
			else if (nextCopy == null)
			{
				result.available = false;
				result.visible = false;
				result.countFailureMessage = "No more can be built.";
			}
			else
			{
				result.visible = true;
				result.available = CheckLevel(nextCopy, landId, result);
			}
		}
		else
		{
			Requirement levelRequirement;
			techTree.requirements.TryGetValue(stats.levelRequirementId, out levelRequirement);
			RequirementLevel requirementLevel = GetLevel(levelRequirement, level);
			result.visible = true;
			result.available = requirementLevel == null || CheckLevel(requirementLevel, landId, result);
		}

		if (checkCost)
		{
			CheckCost(stats, result);
		}
		return result;
	}

	private static bool CheckLevel(RequirementLevel requirementLevel, int landId, BuildingConstructability result)
	{
		if (requirementLevel.requiredLandId.HasValue && requirementLevel.requiredLandId.Value != landId)
		{
			result.countFailureMessage = string.Format("Land {0}", requirementLevel.requiredLandId.Value);
			return false;
		}
		if (!PrerequisiteSet.ArePrerequisitesMet(requirementLevel.prerequisites, true))
		{
			result.countFailureMessage = requirementLevel.prerequisites.failureMessage;
			return false;
		}
		return true;
	}

	private static void CheckCost(BuildingStats stats, BuildingConstructability result)
	{
		AttributeStore attributes = Singleton<AttributeStore>.Instance;
		result.costRes1 = (int)attributes.Query(AttributeType.CONSTRUCTION_COST, stats.costRes1, AttributeContext.NONE, AttributeTarget.GENERAL);
		result.costRes2 = (int)attributes.Query(AttributeType.CONSTRUCTION_COST, stats.costRes2, AttributeContext.NONE, AttributeTarget.GENERAL);
		result.costRes3 = (int)attributes.Query(AttributeType.CONSTRUCTION_COST, stats.costRes3, AttributeContext.NONE, AttributeTarget.GENERAL);
		result.costRes4 = (int)attributes.Query(AttributeType.CONSTRUCTION_COST, stats.costRes4, AttributeContext.NONE, AttributeTarget.GENERAL);

		int[] costs = { result.costRes1, result.costRes2, result.costRes3, result.costRes4 };
		ResourceType[] types = { ResourceType.GOLD, ResourceType.FOOD, ResourceType.STONE, ResourceType.VILLAGER };
		for (int i = 0; i < costs.Length; i++)
		{
			if (costs[i] <= 0)
			{
				continue;
			}
			Resource owned;
			float amount = Singleton<ResourceStore>.Instance.displayedResources.TryGetValue((int)types[i], out owned) && owned != null ? owned.amount : 0f;
			if (amount < costs[i])
			{
				result.canAfford = false;
				result.failedResourceType = types[i];
				return;
			}
		}
	}

	private static RequirementLevel GetLevel(Requirement requirement, int level)
	{
		if (requirement == null || requirement.levels == null)
		{
			return null;
		}
		RequirementLevel requirementLevel;
		requirement.levels.TryGetValue(level, out requirementLevel);
		return requirementLevel;
	}

	/// <summary>
	/// Copies allowed: count requirement levels met from 1 upwards.
	/// </summary>
	private static int AllowedCount(Requirement countRequirement)
	{
		if (countRequirement == null || countRequirement.levels == null)
		{
			return 1;
		}
		int allowed = 0;
		RequirementLevel requirementLevel;
		while (countRequirement.levels.TryGetValue(allowed + 1, out requirementLevel)
			&& (requirementLevel == null || PrerequisiteSet.ArePrerequisitesMet(requirementLevel.prerequisites, false)))
		{
			allowed++;
		}
		return allowed;
	}

	/// <summary>
	/// Copies standing or being built.
	/// </summary>
	private static int CountBuilt(int buildingId)
	{
		int count = 0;
		foreach (KeyValuePair<int, Land> pair in Singleton<LandStore>.Instance.lands)
		{
			Land land = pair.Value;
			if (land == null)
			{
				continue;
			}
			bool standing = land.userBuilding != null && land.userBuilding.levelRegenUnitId == buildingId && land.userBuilding.level > 0;
			bool building = land.construction != null && land.construction.levelRegenUnitId == buildingId && land.construction.level > 0;
			if (standing || building)
			{
				count++;
			}
		}
		return count;
	}
}
