/*
 * Wraps one TechTree and exposes its version and each of its collections as get-only properties.
 * Each property reads the wrapped field on every access and keeps nothing of its own. The
 * dictionaries and lists returned are the tree's own, so callers can still change their contents;
 * only replacing a whole collection through this class is closed off.
 */
using System.Collections.Generic;

/// <summary>
/// Read access to the tech tree TechTreeStore keeps. It reads through to the TechTree it was
/// made with, so merges into that tree (TechTreeStore.UpdateTechTree) show at once.
/// </summary>
public class AccessibleTechTree
{
	/// <summary>
	/// Readonly, so a wrapper stays tied to the one TechTree it was built with.
	/// </summary>
	private readonly TechTree data;

	/// <summary>
	/// The tree is not checked here; if it is null, every property read throws a
	/// NullReferenceException.
	/// </summary>
	public AccessibleTechTree(TechTree data)
	{
		this.data = data;
	}

	public int version { get { return data.version; } }
	public Dictionary<int, Building> buildings { get { return data.buildings; } }
	public Dictionary<int, Requirement> requirements { get { return data.requirements; } }
	/// <summary>
	/// A plain list with no id key, unlike the dictionaries around it.
	/// </summary>
	public List<RequirementCategory> requirementCategories { get { return data.requirementCategories; } }
	public Dictionary<int, Troop> troops { get { return data.troops; } }
	public Dictionary<int, ResourceNode> resourceNodes { get { return data.resourceNodes; } }
	public Dictionary<int, Wonder> wonders { get { return data.wonders; } }
	public Dictionary<int, WorldPve> pves { get { return data.pves; } }
	public Dictionary<int, LandPve> landPves { get { return data.landPves; } }
	public Dictionary<int, LandDetail> landDetails { get { return data.landDetails; } }
	public Dictionary<int, CounterUnit> items { get { return data.items; } }
	/// <summary>
	/// Two-level lookup; the inner dictionaries also belong to the tree.
	/// </summary>
	public Dictionary<int, Dictionary<int, HeroTier>> heroTiers { get { return data.heroTiers; } }
	public Dictionary<int, HeroLevelCurve> heroLevelCurves { get { return data.heroLevelCurves; } }
	public Dictionary<int, Dictionary<int, HeroRank>> heroRanks { get { return data.heroRanks; } }
	public Dictionary<int, HeroAbility> heroAbilities { get { return data.heroAbilities; } }
	public Dictionary<int, ExperienceUnit> equipment { get { return data.equipment; } }
	public Dictionary<int, ExperienceUnitLevelCurve> equipmentCurves { get { return data.equipmentCurves; } }
	public Dictionary<int, AttributeCurve> attributeCurves { get { return data.attributeCurves; } }
	public Dictionary<int, RewardContainer> rewardContainers { get { return data.rewardContainers; } }
	public Dictionary<int, ClanChest> clanChests { get { return data.clanChests; } }
	public List<ClanChestWorldPveDrop> clanChestWorldPveDrops { get { return data.clanChestWorldPveDrops; } }
	public Dictionary<int, TechTreeCityQuest> cityQuests { get { return data.cityQuests; } }
	public Dictionary<int, Dictionary<int, TutorialStage>> tutorials { get { return data.tutorials; } }
	/// <summary>
	/// Keyed by the Role enum, not by an int id.
	/// </summary>
	public Dictionary<Role, List<Permission>> rolesAndPermissions { get { return data.rolesAndPermissions; } }
	public List<Unfolding> unfoldings { get { return data.unfoldings; } }
}
