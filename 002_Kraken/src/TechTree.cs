/*
 * Holds the loaded game-data tables, mostly dictionaries keyed by int id, plus a few lists and
 * nested maps. Each collection starts empty, but the fields are public and can be set to null
 * later. Validate puts an empty collection back into any null field so readers need not check, and
 * treats a missing unfoldings list as an error. Validate runs only when called.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class TechTree
{
	public int version;

	public Dictionary<int, Building>                      buildings           = new Dictionary<int, Building>();
	public Dictionary<int, Requirement>                   requirements        = new Dictionary<int, Requirement>();
	/// <summary>
	/// A list, not a map: entries are told apart by type plus category number, as
	/// RequirementCategory.Equals compares them.
	/// </summary>
	public List<RequirementCategory>                      requirementCategories = new List<RequirementCategory>();
	public Dictionary<int, Troop>                         troops              = new Dictionary<int, Troop>();
	public Dictionary<int, ResourceNode>                  resourceNodes       = new Dictionary<int, ResourceNode>();
	public Dictionary<int, Wonder>                        wonders             = new Dictionary<int, Wonder>();
	public Dictionary<int, WorldPve>                      pves                = new Dictionary<int, WorldPve>();
	public Dictionary<int, LandPve>                       landPves            = new Dictionary<int, LandPve>();
	public Dictionary<int, LandDetail>                    landDetails         = new Dictionary<int, LandDetail>();
	/// <summary>
	/// Typed as CounterUnit, so subclasses such as RelicCounterUnit can be stored here too.
	/// </summary>
	public Dictionary<int, CounterUnit>                   items         = new Dictionary<int, CounterUnit>();
	/// <summary>
	/// Two levels of int keys, so an entry is reached as heroTiers[outer][inner]; heroRanks and
	/// tutorials are built the same way.
	/// </summary>
	public Dictionary<int, Dictionary<int, HeroTier>>     heroTiers           = new Dictionary<int, Dictionary<int, HeroTier>>();
	public Dictionary<int, HeroLevelCurve>                heroLevelCurves     = new Dictionary<int, HeroLevelCurve>();
	public Dictionary<int, Dictionary<int, HeroRank>>     heroRanks           = new Dictionary<int, Dictionary<int, HeroRank>>();
	public Dictionary<int, HeroAbility>                   heroAbilities       = new Dictionary<int, HeroAbility>();
	public Dictionary<int, ExperienceUnit>                equipment           = new Dictionary<int, ExperienceUnit>();
	public Dictionary<int, ExperienceUnitLevelCurve>      equipmentCurves     = new Dictionary<int, ExperienceUnitLevelCurve>();
	public Dictionary<int, AttributeCurve>                attributeCurves     = new Dictionary<int, AttributeCurve>();
	public Dictionary<int, RewardContainer>               rewardContainers    = new Dictionary<int, RewardContainer>();
	public Dictionary<int, ClanChest>                     clanChests          = new Dictionary<int, ClanChest>();
	public List<ClanChestWorldPveDrop>                    clanChestWorldPveDrops = new List<ClanChestWorldPveDrop>();
	public Dictionary<int, TechTreeCityQuest>             cityQuests          = new Dictionary<int, TechTreeCityQuest>();
	/// <summary>
	/// Validate only replaces a null outer map, so an inner stage map can still be null after it
	/// runs.
	/// </summary>
	public Dictionary<int, Dictionary<int, TutorialStage>> tutorials          = new Dictionary<int, Dictionary<int, TutorialStage>>();
	/// <summary>
	/// Validate checks only the dictionary, not the permission lists stored in it.
	/// </summary>
	public Dictionary<Role, List<Permission>>             rolesAndPermissions = new Dictionary<Role, List<Permission>>();
	/// <summary>
	/// The only collection Validate does not replace: if it is null, Validate throws.
	/// </summary>
	public List<Unfolding>                                unfoldings          = new List<Unfolding>();

	/// <summary>
	/// Each ?? keeps loaded data and fills in only null fields, so running it a second time changes
	/// nothing. Entries inside the collections are not checked.
	/// </summary>
	public void Validate()
	{
		buildings               = buildings               ?? new Dictionary<int, Building>();
		requirements            = requirements            ?? new Dictionary<int, Requirement>();
		requirementCategories   = requirementCategories   ?? new List<RequirementCategory>();
		troops                  = troops                  ?? new Dictionary<int, Troop>();
		resourceNodes           = resourceNodes           ?? new Dictionary<int, ResourceNode>();
		wonders                 = wonders                 ?? new Dictionary<int, Wonder>();
		pves                    = pves                    ?? new Dictionary<int, WorldPve>();
		landPves                = landPves                ?? new Dictionary<int, LandPve>();
		landDetails             = landDetails             ?? new Dictionary<int, LandDetail>();
		items                   = items                   ?? new Dictionary<int, CounterUnit>();
		heroTiers               = heroTiers               ?? new Dictionary<int, Dictionary<int, HeroTier>>();
		heroLevelCurves         = heroLevelCurves         ?? new Dictionary<int, HeroLevelCurve>();
		heroRanks               = heroRanks               ?? new Dictionary<int, Dictionary<int, HeroRank>>();
		heroAbilities           = heroAbilities           ?? new Dictionary<int, HeroAbility>();
		equipment               = equipment               ?? new Dictionary<int, ExperienceUnit>();
		equipmentCurves         = equipmentCurves         ?? new Dictionary<int, ExperienceUnitLevelCurve>();
		attributeCurves         = attributeCurves         ?? new Dictionary<int, AttributeCurve>();
		rewardContainers        = rewardContainers        ?? new Dictionary<int, RewardContainer>();
		clanChests              = clanChests              ?? new Dictionary<int, ClanChest>();
		clanChestWorldPveDrops  = clanChestWorldPveDrops  ?? new List<ClanChestWorldPveDrop>();
		cityQuests              = cityQuests              ?? new Dictionary<int, TechTreeCityQuest>();
		tutorials               = tutorials               ?? new Dictionary<int, Dictionary<int, TutorialStage>>();
		rolesAndPermissions     = rolesAndPermissions     ?? new Dictionary<Role, List<Permission>>();

		// Checked last, so every other field is already filled in when this throws a plain
		// Exception.
		if (unfoldings == null)
		{
			throw new Exception("Missing unfoldings");
		}
	}
}
