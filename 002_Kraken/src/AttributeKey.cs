/*
 * Lists 735 attribute keys, numbered 0 to 734 in declaration order. After UNKNOWN come two PvE
 * level keys with no modifier suffix, then groups of four that share one stem and differ only in
 * the suffix, always in the order addition, bonus, affix, boost. Every meta string is the member
 * name in lower case. Stems that start with an AttributeContext prefix (RES1_, JEWEL_,
 * PVP_ATTACKER_, BUILDING_ and others) sit apart from the general stems. The PER_ stems carry an
 * index type for the number the tech tree adds to their name.
 */
using Kraken.Data;

/// <summary>
/// Every attribute the tech tree can set, named context + target + attribute + modifier (see
/// AttributeContext, AttributeTarget, AttributeType, AttributeModifier): AttributeStore finds a
/// key by that name when it queries. The meta gives the key as the tech tree writes it (lower
/// case), whether it is indexed (the tech tree then writes "key_<index>"), and whether values from
/// several sources add up (cumulative) or the largest wins (levels and unlocks).
/// </summary>
public enum AttributeKey
{
	/// <summary>
	/// Value 0, which is also default(AttributeKey) and the value of any AttributeKey field left
	/// unset; it has no modifier suffix and belongs to no group.
	/// </summary>
	[AttributeMeta("unknown")]
	UNKNOWN = 0,

	/// <summary>
	/// Values 1 and 2. Unlike the PVE_OFFENSIVE_LEVEL_* and PVE_ELITE_OFFENSIVE_LEVEL_* groups (135
	/// and 139), these two have no modifier suffix. Like every level key they set IsCumulative =
	/// false, so with levels 3 and 5 from two sources the result is 5, not 8.
	/// </summary>
	[AttributeMeta("pve_offensive_level", IsCumulative = false)]
	PVE_OFFENSIVE_LEVEL,
	[AttributeMeta("pve_elite_offensive_level", IsCumulative = false)]
	PVE_ELITE_OFFENSIVE_LEVEL,

	/// <summary>
	/// The first four-member group, values 3 to 6: CONSTRUCTION_COST_ADDITION is 3, _BONUS 4,
	/// _AFFIX 5 and _BOOST 6. Every later group also starts at 4n + 3, so (value - 3) % 4 gives the
	/// modifier position, from 0 for addition to 3 for boost. Inserting or removing a member
	/// anywhere above shifts every later value.
	/// </summary>
	[AttributeMeta("construction_cost_addition")]
	CONSTRUCTION_COST_ADDITION,
	[AttributeMeta("construction_cost_bonus")]
	CONSTRUCTION_COST_BONUS,
	[AttributeMeta("construction_cost_affix")]
	CONSTRUCTION_COST_AFFIX,
	[AttributeMeta("construction_cost_boost")]
	CONSTRUCTION_COST_BOOST,
	/// <summary>
	/// Values 7 to 10. Construction's pair of cost and timer stems is repeated by exploring (11 to
	/// 18), research (19 to 26), training (27 to 34) and healing (43 to 50).
	/// </summary>
	[AttributeMeta("construction_timer_addition")]
	CONSTRUCTION_TIMER_ADDITION,
	[AttributeMeta("construction_timer_bonus")]
	CONSTRUCTION_TIMER_BONUS,
	[AttributeMeta("construction_timer_affix")]
	CONSTRUCTION_TIMER_AFFIX,
	[AttributeMeta("construction_timer_boost")]
	CONSTRUCTION_TIMER_BOOST,
	/// <summary>
	/// Exploring cost, values 11 to 14. Like every cost and timer group, it leaves IsCumulative at
	/// the meta's default.
	/// </summary>
	[AttributeMeta("exploring_cost_addition")]
	EXPLORING_COST_ADDITION,
	[AttributeMeta("exploring_cost_bonus")]
	EXPLORING_COST_BONUS,
	[AttributeMeta("exploring_cost_affix")]
	EXPLORING_COST_AFFIX,
	[AttributeMeta("exploring_cost_boost")]
	EXPLORING_COST_BOOST,
	/// <summary>
	/// Exploring timer, values 15 to 18.
	/// </summary>
	[AttributeMeta("exploring_timer_addition")]
	EXPLORING_TIMER_ADDITION,
	[AttributeMeta("exploring_timer_bonus")]
	EXPLORING_TIMER_BONUS,
	[AttributeMeta("exploring_timer_affix")]
	EXPLORING_TIMER_AFFIX,
	[AttributeMeta("exploring_timer_boost")]
	EXPLORING_TIMER_BOOST,
	/// <summary>
	/// Research cost, values 19 to 22, followed by research timer at 23 to 26.
	/// </summary>
	[AttributeMeta("research_cost_addition")]
	RESEARCH_COST_ADDITION,
	[AttributeMeta("research_cost_bonus")]
	RESEARCH_COST_BONUS,
	[AttributeMeta("research_cost_affix")]
	RESEARCH_COST_AFFIX,
	[AttributeMeta("research_cost_boost")]
	RESEARCH_COST_BOOST,
	[AttributeMeta("research_timer_addition")]
	RESEARCH_TIMER_ADDITION,
	[AttributeMeta("research_timer_bonus")]
	RESEARCH_TIMER_BONUS,
	[AttributeMeta("research_timer_affix")]
	RESEARCH_TIMER_AFFIX,
	[AttributeMeta("research_timer_boost")]
	RESEARCH_TIMER_BOOST,
	/// <summary>
	/// Training has four stems: cost (27), timer (31), cap (35) and unlock (39). Healing has three.
	/// The TROOPS_ and PER_TROOP_ stems further down repeat cost, timer and unlock, but not cap.
	/// </summary>
	[AttributeMeta("training_cost_addition")]
	TRAINING_COST_ADDITION,
	[AttributeMeta("training_cost_bonus")]
	TRAINING_COST_BONUS,
	[AttributeMeta("training_cost_affix")]
	TRAINING_COST_AFFIX,
	[AttributeMeta("training_cost_boost")]
	TRAINING_COST_BOOST,
	[AttributeMeta("training_timer_addition")]
	TRAINING_TIMER_ADDITION,
	[AttributeMeta("training_timer_bonus")]
	TRAINING_TIMER_BONUS,
	[AttributeMeta("training_timer_affix")]
	TRAINING_TIMER_AFFIX,
	[AttributeMeta("training_timer_boost")]
	TRAINING_TIMER_BOOST,
	/// <summary>
	/// Training cap, values 35 to 38. It keeps the meta's default cumulation, unlike the unlock
	/// group that follows; the healing cap (51 to 54) mirrors it.
	/// </summary>
	[AttributeMeta("training_cap_addition")]
	TRAINING_CAP_ADDITION,
	[AttributeMeta("training_cap_bonus")]
	TRAINING_CAP_BONUS,
	[AttributeMeta("training_cap_affix")]
	TRAINING_CAP_AFFIX,
	[AttributeMeta("training_cap_boost")]
	TRAINING_CAP_BOOST,
	/// <summary>
	/// Values 39 to 42. All four unlock modifiers set IsCumulative = false, so sources are not
	/// summed: with unlock values 2 and 4 from two sources, the key reads 4.
	/// </summary>
	[AttributeMeta("training_unlock_addition", IsCumulative = false)]
	TRAINING_UNLOCK_ADDITION,
	[AttributeMeta("training_unlock_bonus", IsCumulative = false)]
	TRAINING_UNLOCK_BONUS,
	[AttributeMeta("training_unlock_affix", IsCumulative = false)]
	TRAINING_UNLOCK_AFFIX,
	[AttributeMeta("training_unlock_boost", IsCumulative = false)]
	TRAINING_UNLOCK_BOOST,
	/// <summary>
	/// Healing cost, timer and cap (43 to 54) follow the training layout but have no unlock stem.
	/// </summary>
	[AttributeMeta("healing_cost_addition")]
	HEALING_COST_ADDITION,
	[AttributeMeta("healing_cost_bonus")]
	HEALING_COST_BONUS,
	[AttributeMeta("healing_cost_affix")]
	HEALING_COST_AFFIX,
	[AttributeMeta("healing_cost_boost")]
	HEALING_COST_BOOST,
	[AttributeMeta("healing_timer_addition")]
	HEALING_TIMER_ADDITION,
	[AttributeMeta("healing_timer_bonus")]
	HEALING_TIMER_BONUS,
	[AttributeMeta("healing_timer_affix")]
	HEALING_TIMER_AFFIX,
	[AttributeMeta("healing_timer_boost")]
	HEALING_TIMER_BOOST,
	[AttributeMeta("healing_cap_addition")]
	HEALING_CAP_ADDITION,
	[AttributeMeta("healing_cap_bonus")]
	HEALING_CAP_BONUS,
	[AttributeMeta("healing_cap_affix")]
	HEALING_CAP_AFFIX,
	[AttributeMeta("healing_cap_boost")]
	HEALING_CAP_BOOST,
	/// <summary>
	/// Values 55 to 58, non-cumulative like every unlock and level stem. TROOPS_LEVEL_UNLOCK_*
	/// (423) and the indexed PER_TROOP_LEVEL_UNLOCK_* (463) share its level_unlock ending.
	/// </summary>
	[AttributeMeta("level_unlock_addition", IsCumulative = false)]
	LEVEL_UNLOCK_ADDITION,
	[AttributeMeta("level_unlock_bonus", IsCumulative = false)]
	LEVEL_UNLOCK_BONUS,
	[AttributeMeta("level_unlock_affix", IsCumulative = false)]
	LEVEL_UNLOCK_AFFIX,
	[AttributeMeta("level_unlock_boost", IsCumulative = false)]
	LEVEL_UNLOCK_BOOST,
	/// <summary>
	/// Values 59 to 62. The only speed-up stem, with no context or per-troop variant.
	/// </summary>
	[AttributeMeta("free_speedup_period_addition")]
	FREE_SPEEDUP_PERIOD_ADDITION,
	[AttributeMeta("free_speedup_period_bonus")]
	FREE_SPEEDUP_PERIOD_BONUS,
	[AttributeMeta("free_speedup_period_affix")]
	FREE_SPEEDUP_PERIOD_AFFIX,
	[AttributeMeta("free_speedup_period_boost")]
	FREE_SPEEDUP_PERIOD_BOOST,
	/// <summary>
	/// Hero keys, values 63 to 78: progress cost, experience, ability multiplier and ability power.
	/// Only the ability multiplier stem comes back in indexed form, as
	/// PER_BIOME_HERO_ABILITY_MULTIPLIER_* (695) and PER_HERO_BIOME_HERO_ABILITY_MULTIPLIER_*
	/// (715).
	/// </summary>
	[AttributeMeta("hero_progress_cost_addition")]
	HERO_PROGRESS_COST_ADDITION,
	[AttributeMeta("hero_progress_cost_bonus")]
	HERO_PROGRESS_COST_BONUS,
	[AttributeMeta("hero_progress_cost_affix")]
	HERO_PROGRESS_COST_AFFIX,
	[AttributeMeta("hero_progress_cost_boost")]
	HERO_PROGRESS_COST_BOOST,
	/// <summary>
	/// Hero experience, values 67 to 70, with no indexed or context form.
	/// </summary>
	[AttributeMeta("hero_experience_addition")]
	HERO_EXPERIENCE_ADDITION,
	[AttributeMeta("hero_experience_bonus")]
	HERO_EXPERIENCE_BONUS,
	[AttributeMeta("hero_experience_affix")]
	HERO_EXPERIENCE_AFFIX,
	[AttributeMeta("hero_experience_boost")]
	HERO_EXPERIENCE_BOOST,
	[AttributeMeta("hero_ability_multiplier_addition")]
	HERO_ABILITY_MULTIPLIER_ADDITION,
	[AttributeMeta("hero_ability_multiplier_bonus")]
	HERO_ABILITY_MULTIPLIER_BONUS,
	[AttributeMeta("hero_ability_multiplier_affix")]
	HERO_ABILITY_MULTIPLIER_AFFIX,
	[AttributeMeta("hero_ability_multiplier_boost")]
	HERO_ABILITY_MULTIPLIER_BOOST,
	/// <summary>
	/// Ability power, values 75 to 78, has no index or context variant, unlike
	/// HERO_ABILITY_MULTIPLIER_* just above.
	/// </summary>
	[AttributeMeta("ability_power_addition")]
	ABILITY_POWER_ADDITION,
	[AttributeMeta("ability_power_bonus")]
	ABILITY_POWER_BONUS,
	[AttributeMeta("ability_power_affix")]
	ABILITY_POWER_AFFIX,
	[AttributeMeta("ability_power_boost")]
	ABILITY_POWER_BOOST,
	/// <summary>
	/// The general combat stems start here: attack 79, defence 83, load 87, attack multiplier 91,
	/// march speed 95. They have no context prefix and so fall under NONE, which PVP_ATTACKER,
	/// PVP_DEFENDER and PVE_ATTACKER all imply; those contexts read these keys alongside their own
	/// prefixed ones.
	/// </summary>
	[AttributeMeta("attack_addition")]
	ATTACK_ADDITION,
	[AttributeMeta("attack_bonus")]
	ATTACK_BONUS,
	[AttributeMeta("attack_affix")]
	ATTACK_AFFIX,
	[AttributeMeta("attack_boost")]
	ATTACK_BOOST,
	/// <summary>
	/// Defence, values 83 to 86. It is repeated under each PvP and PvE prefix, in the TROOPS_ and
	/// PER_TROOP_ blocks, per biome, per hero biome and per PvE level.
	/// </summary>
	[AttributeMeta("defence_addition")]
	DEFENCE_ADDITION,
	[AttributeMeta("defence_bonus")]
	DEFENCE_BONUS,
	[AttributeMeta("defence_affix")]
	DEFENCE_AFFIX,
	[AttributeMeta("defence_boost")]
	DEFENCE_BOOST,
	/// <summary>
	/// Load, values 87 to 90. The RES1_ to RES4_, JEWEL_ and SPECIAL_ load stems (211, 223, 235,
	/// 247, 259, 271) are its resource-context versions, and those contexts imply NONE too.
	/// </summary>
	[AttributeMeta("load_addition")]
	LOAD_ADDITION,
	[AttributeMeta("load_bonus")]
	LOAD_BONUS,
	[AttributeMeta("load_affix")]
	LOAD_AFFIX,
	[AttributeMeta("load_boost")]
	LOAD_BOOST,
	/// <summary>
	/// Attack multiplier, values 91 to 94. Unlike attack, defence and load, it has no
	/// PVP_ATTACKER_, PVP_DEFENDER_ or PVE_ATTACKER_ counterpart; its only variants are the
	/// per-biome and per-hero-biome ones (687 and 707).
	/// </summary>
	[AttributeMeta("attack_multiplier_addition")]
	ATTACK_MULTIPLIER_ADDITION,
	[AttributeMeta("attack_multiplier_bonus")]
	ATTACK_MULTIPLIER_BONUS,
	[AttributeMeta("attack_multiplier_affix")]
	ATTACK_MULTIPLIER_AFFIX,
	[AttributeMeta("attack_multiplier_boost")]
	ATTACK_MULTIPLIER_BOOST,
	/// <summary>
	/// March speed, values 95 to 98. It is repeated under each PvP and PvE prefix, as
	/// TROOPS_MARCH_SPEED_* (419), as PER_TROOP_MARCH_SPEED_* and in all twelve troop type and
	/// formation blocks.
	/// </summary>
	[AttributeMeta("march_speed_addition")]
	MARCH_SPEED_ADDITION,
	[AttributeMeta("march_speed_bonus")]
	MARCH_SPEED_BONUS,
	[AttributeMeta("march_speed_affix")]
	MARCH_SPEED_AFFIX,
	[AttributeMeta("march_speed_boost")]
	MARCH_SPEED_BOOST,
	/// <summary>
	/// Troop cap (99) and march troop cap (103) are separate stems, and both reappear under each
	/// PvP and PvE context prefix.
	/// </summary>
	[AttributeMeta("troop_cap_addition")]
	TROOP_CAP_ADDITION,
	[AttributeMeta("troop_cap_bonus")]
	TROOP_CAP_BONUS,
	[AttributeMeta("troop_cap_affix")]
	TROOP_CAP_AFFIX,
	[AttributeMeta("troop_cap_boost")]
	TROOP_CAP_BOOST,
	[AttributeMeta("march_troop_cap_addition")]
	MARCH_TROOP_CAP_ADDITION,
	[AttributeMeta("march_troop_cap_bonus")]
	MARCH_TROOP_CAP_BONUS,
	[AttributeMeta("march_troop_cap_affix")]
	MARCH_TROOP_CAP_AFFIX,
	[AttributeMeta("march_troop_cap_boost")]
	MARCH_TROOP_CAP_BOOST,
	/// <summary>
	/// March hero slots, values 107 to 110, with no context variant.
	/// </summary>
	[AttributeMeta("march_hero_slots_addition")]
	MARCH_HERO_SLOTS_ADDITION,
	[AttributeMeta("march_hero_slots_bonus")]
	MARCH_HERO_SLOTS_BONUS,
	[AttributeMeta("march_hero_slots_affix")]
	MARCH_HERO_SLOTS_AFFIX,
	[AttributeMeta("march_hero_slots_boost")]
	MARCH_HERO_SLOTS_BOOST,
	/// <summary>
	/// Reinforcement march caps: attacker side 111 to 114, defender side 115 to 118. The leading
	/// ATTACKER_ and DEFENDER_ are part of the stem, since no AttributeContext prefix matches them.
	/// </summary>
	[AttributeMeta("attacker_reinforcement_march_cap_addition")]
	ATTACKER_REINFORCEMENT_MARCH_CAP_ADDITION,
	[AttributeMeta("attacker_reinforcement_march_cap_bonus")]
	ATTACKER_REINFORCEMENT_MARCH_CAP_BONUS,
	[AttributeMeta("attacker_reinforcement_march_cap_affix")]
	ATTACKER_REINFORCEMENT_MARCH_CAP_AFFIX,
	[AttributeMeta("attacker_reinforcement_march_cap_boost")]
	ATTACKER_REINFORCEMENT_MARCH_CAP_BOOST,
	[AttributeMeta("defender_reinforcement_march_cap_addition")]
	DEFENDER_REINFORCEMENT_MARCH_CAP_ADDITION,
	[AttributeMeta("defender_reinforcement_march_cap_bonus")]
	DEFENDER_REINFORCEMENT_MARCH_CAP_BONUS,
	[AttributeMeta("defender_reinforcement_march_cap_affix")]
	DEFENDER_REINFORCEMENT_MARCH_CAP_AFFIX,
	[AttributeMeta("defender_reinforcement_march_cap_boost")]
	DEFENDER_REINFORCEMENT_MARCH_CAP_BOOST,
	/// <summary>
	/// General gathering rate, values 119 to 122. Each resource context has its own version
	/// (RES1_GATHERING_RATE_* at 203 and so on), and because those contexts imply NONE, a RES1
	/// context reads both.
	/// </summary>
	[AttributeMeta("gathering_rate_addition")]
	GATHERING_RATE_ADDITION,
	[AttributeMeta("gathering_rate_bonus")]
	GATHERING_RATE_BONUS,
	[AttributeMeta("gathering_rate_affix")]
	GATHERING_RATE_AFFIX,
	[AttributeMeta("gathering_rate_boost")]
	GATHERING_RATE_BOOST,
	/// <summary>
	/// Values 123 to 126, non-cumulative like the per-resource gathering level stems: levels 2 and
	/// 3 from two sources give 3.
	/// </summary>
	[AttributeMeta("gathering_level_addition", IsCumulative = false)]
	GATHERING_LEVEL_ADDITION,
	[AttributeMeta("gathering_level_bonus", IsCumulative = false)]
	GATHERING_LEVEL_BONUS,
	[AttributeMeta("gathering_level_affix", IsCumulative = false)]
	GATHERING_LEVEL_AFFIX,
	[AttributeMeta("gathering_level_boost", IsCumulative = false)]
	GATHERING_LEVEL_BOOST,
	/// <summary>
	/// Resource sending cap (127) and tax (131); neither has a per-resource variant.
	/// </summary>
	[AttributeMeta("resource_sending_cap_addition")]
	RESOURCE_SENDING_CAP_ADDITION,
	[AttributeMeta("resource_sending_cap_bonus")]
	RESOURCE_SENDING_CAP_BONUS,
	[AttributeMeta("resource_sending_cap_affix")]
	RESOURCE_SENDING_CAP_AFFIX,
	[AttributeMeta("resource_sending_cap_boost")]
	RESOURCE_SENDING_CAP_BOOST,
	[AttributeMeta("resource_sending_tax_addition")]
	RESOURCE_SENDING_TAX_ADDITION,
	[AttributeMeta("resource_sending_tax_bonus")]
	RESOURCE_SENDING_TAX_BONUS,
	[AttributeMeta("resource_sending_tax_affix")]
	RESOURCE_SENDING_TAX_AFFIX,
	[AttributeMeta("resource_sending_tax_boost")]
	RESOURCE_SENDING_TAX_BOOST,
	/// <summary>
	/// Values 135 to 142: the modifier forms of the two bare PvE level keys (1 and 2), which share
	/// their non-cumulative setting.
	/// </summary>
	[AttributeMeta("pve_offensive_level_addition", IsCumulative = false)]
	PVE_OFFENSIVE_LEVEL_ADDITION,
	[AttributeMeta("pve_offensive_level_bonus", IsCumulative = false)]
	PVE_OFFENSIVE_LEVEL_BONUS,
	[AttributeMeta("pve_offensive_level_affix", IsCumulative = false)]
	PVE_OFFENSIVE_LEVEL_AFFIX,
	[AttributeMeta("pve_offensive_level_boost", IsCumulative = false)]
	PVE_OFFENSIVE_LEVEL_BOOST,
	[AttributeMeta("pve_elite_offensive_level_addition", IsCumulative = false)]
	PVE_ELITE_OFFENSIVE_LEVEL_ADDITION,
	[AttributeMeta("pve_elite_offensive_level_bonus", IsCumulative = false)]
	PVE_ELITE_OFFENSIVE_LEVEL_BONUS,
	[AttributeMeta("pve_elite_offensive_level_affix", IsCumulative = false)]
	PVE_ELITE_OFFENSIVE_LEVEL_AFFIX,
	[AttributeMeta("pve_elite_offensive_level_boost", IsCumulative = false)]
	PVE_ELITE_OFFENSIVE_LEVEL_BOOST,
	/// <summary>
	/// Energy efficiency stems, normal at 143 to 146 and elite at 147 to 150. Both the member and
	/// the meta string keep the leading attribute_, and the PER_PVE_LEVEL_ groups (719 and 723)
	/// index them by PvE level.
	/// </summary>
	[AttributeMeta("attribute_pve_energy_efficiency_percentile_addition")]
	ATTRIBUTE_PVE_ENERGY_EFFICIENCY_PERCENTILE_ADDITION,
	[AttributeMeta("attribute_pve_energy_efficiency_percentile_bonus")]
	ATTRIBUTE_PVE_ENERGY_EFFICIENCY_PERCENTILE_BONUS,
	[AttributeMeta("attribute_pve_energy_efficiency_percentile_affix")]
	ATTRIBUTE_PVE_ENERGY_EFFICIENCY_PERCENTILE_AFFIX,
	[AttributeMeta("attribute_pve_energy_efficiency_percentile_boost")]
	ATTRIBUTE_PVE_ENERGY_EFFICIENCY_PERCENTILE_BOOST,
	[AttributeMeta("attribute_pve_energy_efficiency_elite_percentile_addition")]
	ATTRIBUTE_PVE_ENERGY_EFFICIENCY_ELITE_PERCENTILE_ADDITION,
	[AttributeMeta("attribute_pve_energy_efficiency_elite_percentile_bonus")]
	ATTRIBUTE_PVE_ENERGY_EFFICIENCY_ELITE_PERCENTILE_BONUS,
	[AttributeMeta("attribute_pve_energy_efficiency_elite_percentile_affix")]
	ATTRIBUTE_PVE_ENERGY_EFFICIENCY_ELITE_PERCENTILE_AFFIX,
	[AttributeMeta("attribute_pve_energy_efficiency_elite_percentile_boost")]
	ATTRIBUTE_PVE_ENERGY_EFFICIENCY_ELITE_PERCENTILE_BOOST,
	/// <summary>
	/// Ally stems, values 151 to 162: stats gained, slots and resource bonus cap. Stats gained also
	/// has per-biome (691) and per-hero-biome (711) indexed forms.
	/// </summary>
	[AttributeMeta("ally_stats_gained_addition")]
	ALLY_STATS_GAINED_ADDITION,
	[AttributeMeta("ally_stats_gained_bonus")]
	ALLY_STATS_GAINED_BONUS,
	[AttributeMeta("ally_stats_gained_affix")]
	ALLY_STATS_GAINED_AFFIX,
	[AttributeMeta("ally_stats_gained_boost")]
	ALLY_STATS_GAINED_BOOST,
	/// <summary>
	/// Ally slots, values 155 to 158, with no indexed form.
	/// </summary>
	[AttributeMeta("ally_slots_addition")]
	ALLY_SLOTS_ADDITION,
	[AttributeMeta("ally_slots_bonus")]
	ALLY_SLOTS_BONUS,
	[AttributeMeta("ally_slots_affix")]
	ALLY_SLOTS_AFFIX,
	[AttributeMeta("ally_slots_boost")]
	ALLY_SLOTS_BOOST,
	/// <summary>
	/// Ally resource bonus cap, values 159 to 162; a single stem with no biome or resource index.
	/// </summary>
	[AttributeMeta("ally_resource_bonus_cap_addition")]
	ALLY_RESOURCE_BONUS_CAP_ADDITION,
	[AttributeMeta("ally_resource_bonus_cap_bonus")]
	ALLY_RESOURCE_BONUS_CAP_BONUS,
	[AttributeMeta("ally_resource_bonus_cap_affix")]
	ALLY_RESOURCE_BONUS_CAP_AFFIX,
	[AttributeMeta("ally_resource_bonus_cap_boost")]
	ALLY_RESOURCE_BONUS_CAP_BOOST,
	/// <summary>
	/// Clan chest slots, values 163 to 166.
	/// </summary>
	[AttributeMeta("clan_chest_slots_addition")]
	CLAN_CHEST_SLOTS_ADDITION,
	[AttributeMeta("clan_chest_slots_bonus")]
	CLAN_CHEST_SLOTS_BONUS,
	[AttributeMeta("clan_chest_slots_affix")]
	CLAN_CHEST_SLOTS_AFFIX,
	[AttributeMeta("clan_chest_slots_boost")]
	CLAN_CHEST_SLOTS_BOOST,
	/// <summary>
	/// Power, values 167 to 170. It has no context prefix, so it falls under NONE. POWER_ALL
	/// implies BUILDING, RESEARCH and EQUIPMENT, whose BUILDING_POWER_*, RESEARCH_POWER_* and
	/// EQUIPMENT_POWER_* keys sit at 395 to 406, and it does not list NONE.
	/// </summary>
	[AttributeMeta("power_addition")]
	POWER_ADDITION,
	[AttributeMeta("power_bonus")]
	POWER_BONUS,
	[AttributeMeta("power_affix")]
	POWER_AFFIX,
	[AttributeMeta("power_boost")]
	POWER_BOOST,
	/// <summary>
	/// Per-resource production and per-tap stems, values 171 to 202, two per resource: production,
	/// then per tap. Each name starts with the RESn_ prefix of its AttributeContext. Those contexts
	/// imply NONE, but no unprefixed production or per-tap stem exists.
	/// </summary>
	[AttributeMeta("res1_production_addition")]
	RES1_PRODUCTION_ADDITION,
	[AttributeMeta("res1_production_bonus")]
	RES1_PRODUCTION_BONUS,
	[AttributeMeta("res1_production_affix")]
	RES1_PRODUCTION_AFFIX,
	[AttributeMeta("res1_production_boost")]
	RES1_PRODUCTION_BOOST,
	[AttributeMeta("res1_per_tap_addition")]
	RES1_PER_TAP_ADDITION,
	[AttributeMeta("res1_per_tap_bonus")]
	RES1_PER_TAP_BONUS,
	[AttributeMeta("res1_per_tap_affix")]
	RES1_PER_TAP_AFFIX,
	[AttributeMeta("res1_per_tap_boost")]
	RES1_PER_TAP_BOOST,
	/// <summary>
	/// RES2 production and per tap, values 179 to 186.
	/// </summary>
	[AttributeMeta("res2_production_addition")]
	RES2_PRODUCTION_ADDITION,
	[AttributeMeta("res2_production_bonus")]
	RES2_PRODUCTION_BONUS,
	[AttributeMeta("res2_production_affix")]
	RES2_PRODUCTION_AFFIX,
	[AttributeMeta("res2_production_boost")]
	RES2_PRODUCTION_BOOST,
	[AttributeMeta("res2_per_tap_addition")]
	RES2_PER_TAP_ADDITION,
	[AttributeMeta("res2_per_tap_bonus")]
	RES2_PER_TAP_BONUS,
	[AttributeMeta("res2_per_tap_affix")]
	RES2_PER_TAP_AFFIX,
	[AttributeMeta("res2_per_tap_boost")]
	RES2_PER_TAP_BOOST,
	/// <summary>
	/// RES3 production and per tap, values 187 to 194.
	/// </summary>
	[AttributeMeta("res3_production_addition")]
	RES3_PRODUCTION_ADDITION,
	[AttributeMeta("res3_production_bonus")]
	RES3_PRODUCTION_BONUS,
	[AttributeMeta("res3_production_affix")]
	RES3_PRODUCTION_AFFIX,
	[AttributeMeta("res3_production_boost")]
	RES3_PRODUCTION_BOOST,
	[AttributeMeta("res3_per_tap_addition")]
	RES3_PER_TAP_ADDITION,
	[AttributeMeta("res3_per_tap_bonus")]
	RES3_PER_TAP_BONUS,
	[AttributeMeta("res3_per_tap_affix")]
	RES3_PER_TAP_AFFIX,
	[AttributeMeta("res3_per_tap_boost")]
	RES3_PER_TAP_BOOST,
	/// <summary>
	/// RES4 production and per tap, values 195 to 202, the last of the production keys.
	/// </summary>
	[AttributeMeta("res4_production_addition")]
	RES4_PRODUCTION_ADDITION,
	[AttributeMeta("res4_production_bonus")]
	RES4_PRODUCTION_BONUS,
	[AttributeMeta("res4_production_affix")]
	RES4_PRODUCTION_AFFIX,
	[AttributeMeta("res4_production_boost")]
	RES4_PRODUCTION_BOOST,
	[AttributeMeta("res4_per_tap_addition")]
	RES4_PER_TAP_ADDITION,
	[AttributeMeta("res4_per_tap_bonus")]
	RES4_PER_TAP_BONUS,
	[AttributeMeta("res4_per_tap_affix")]
	RES4_PER_TAP_AFFIX,
	[AttributeMeta("res4_per_tap_boost")]
	RES4_PER_TAP_BOOST,
	/// <summary>
	/// Per-resource gathering, values 203 to 274. RES1 to RES4, then JEWEL and SPECIAL, each have
	/// three stems (rate, level, load), twelve keys per resource. Only the level stem is
	/// non-cumulative. Through NONE, a RES1 context also reads GATHERING_RATE_*, GATHERING_LEVEL_*
	/// and LOAD_*.
	/// </summary>
	[AttributeMeta("res1_gathering_rate_addition")]
	RES1_GATHERING_RATE_ADDITION,
	[AttributeMeta("res1_gathering_rate_bonus")]
	RES1_GATHERING_RATE_BONUS,
	[AttributeMeta("res1_gathering_rate_affix")]
	RES1_GATHERING_RATE_AFFIX,
	[AttributeMeta("res1_gathering_rate_boost")]
	RES1_GATHERING_RATE_BOOST,
	/// <summary>
	/// RES1 gathering level, values 207 to 210; non-cumulative, matching GATHERING_LEVEL_* at 123.
	/// </summary>
	[AttributeMeta("res1_gathering_level_addition", IsCumulative = false)]
	RES1_GATHERING_LEVEL_ADDITION,
	[AttributeMeta("res1_gathering_level_bonus", IsCumulative = false)]
	RES1_GATHERING_LEVEL_BONUS,
	[AttributeMeta("res1_gathering_level_affix", IsCumulative = false)]
	RES1_GATHERING_LEVEL_AFFIX,
	[AttributeMeta("res1_gathering_level_boost", IsCumulative = false)]
	RES1_GATHERING_LEVEL_BOOST,
	/// <summary>
	/// RES1 load, values 211 to 214, the resource-context version of LOAD_* at 87.
	/// </summary>
	[AttributeMeta("res1_load_addition")]
	RES1_LOAD_ADDITION,
	[AttributeMeta("res1_load_bonus")]
	RES1_LOAD_BONUS,
	[AttributeMeta("res1_load_affix")]
	RES1_LOAD_AFFIX,
	[AttributeMeta("res1_load_boost")]
	RES1_LOAD_BOOST,
	/// <summary>
	/// RES2 block, values 215 to 226, with the same three stems in the same order.
	/// </summary>
	[AttributeMeta("res2_gathering_rate_addition")]
	RES2_GATHERING_RATE_ADDITION,
	[AttributeMeta("res2_gathering_rate_bonus")]
	RES2_GATHERING_RATE_BONUS,
	[AttributeMeta("res2_gathering_rate_affix")]
	RES2_GATHERING_RATE_AFFIX,
	[AttributeMeta("res2_gathering_rate_boost")]
	RES2_GATHERING_RATE_BOOST,
	[AttributeMeta("res2_gathering_level_addition", IsCumulative = false)]
	RES2_GATHERING_LEVEL_ADDITION,
	[AttributeMeta("res2_gathering_level_bonus", IsCumulative = false)]
	RES2_GATHERING_LEVEL_BONUS,
	[AttributeMeta("res2_gathering_level_affix", IsCumulative = false)]
	RES2_GATHERING_LEVEL_AFFIX,
	[AttributeMeta("res2_gathering_level_boost", IsCumulative = false)]
	RES2_GATHERING_LEVEL_BOOST,
	[AttributeMeta("res2_load_addition")]
	RES2_LOAD_ADDITION,
	[AttributeMeta("res2_load_bonus")]
	RES2_LOAD_BONUS,
	[AttributeMeta("res2_load_affix")]
	RES2_LOAD_AFFIX,
	[AttributeMeta("res2_load_boost")]
	RES2_LOAD_BOOST,
	/// <summary>
	/// RES3 block, values 227 to 238.
	/// </summary>
	[AttributeMeta("res3_gathering_rate_addition")]
	RES3_GATHERING_RATE_ADDITION,
	[AttributeMeta("res3_gathering_rate_bonus")]
	RES3_GATHERING_RATE_BONUS,
	[AttributeMeta("res3_gathering_rate_affix")]
	RES3_GATHERING_RATE_AFFIX,
	[AttributeMeta("res3_gathering_rate_boost")]
	RES3_GATHERING_RATE_BOOST,
	[AttributeMeta("res3_gathering_level_addition", IsCumulative = false)]
	RES3_GATHERING_LEVEL_ADDITION,
	[AttributeMeta("res3_gathering_level_bonus", IsCumulative = false)]
	RES3_GATHERING_LEVEL_BONUS,
	[AttributeMeta("res3_gathering_level_affix", IsCumulative = false)]
	RES3_GATHERING_LEVEL_AFFIX,
	[AttributeMeta("res3_gathering_level_boost", IsCumulative = false)]
	RES3_GATHERING_LEVEL_BOOST,
	[AttributeMeta("res3_load_addition")]
	RES3_LOAD_ADDITION,
	[AttributeMeta("res3_load_bonus")]
	RES3_LOAD_BONUS,
	[AttributeMeta("res3_load_affix")]
	RES3_LOAD_AFFIX,
	[AttributeMeta("res3_load_boost")]
	RES3_LOAD_BOOST,
	/// <summary>
	/// RES4 block, values 239 to 250.
	/// </summary>
	[AttributeMeta("res4_gathering_rate_addition")]
	RES4_GATHERING_RATE_ADDITION,
	[AttributeMeta("res4_gathering_rate_bonus")]
	RES4_GATHERING_RATE_BONUS,
	[AttributeMeta("res4_gathering_rate_affix")]
	RES4_GATHERING_RATE_AFFIX,
	[AttributeMeta("res4_gathering_rate_boost")]
	RES4_GATHERING_RATE_BOOST,
	[AttributeMeta("res4_gathering_level_addition", IsCumulative = false)]
	RES4_GATHERING_LEVEL_ADDITION,
	[AttributeMeta("res4_gathering_level_bonus", IsCumulative = false)]
	RES4_GATHERING_LEVEL_BONUS,
	[AttributeMeta("res4_gathering_level_affix", IsCumulative = false)]
	RES4_GATHERING_LEVEL_AFFIX,
	[AttributeMeta("res4_gathering_level_boost", IsCumulative = false)]
	RES4_GATHERING_LEVEL_BOOST,
	[AttributeMeta("res4_load_addition")]
	RES4_LOAD_ADDITION,
	[AttributeMeta("res4_load_bonus")]
	RES4_LOAD_BONUS,
	[AttributeMeta("res4_load_affix")]
	RES4_LOAD_AFFIX,
	[AttributeMeta("res4_load_boost")]
	RES4_LOAD_BOOST,
	/// <summary>
	/// JEWEL block, values 251 to 262. JEWEL_ is an AttributeContext prefix that implies NONE, like
	/// the RESn_ ones.
	/// </summary>
	[AttributeMeta("jewel_gathering_rate_addition")]
	JEWEL_GATHERING_RATE_ADDITION,
	[AttributeMeta("jewel_gathering_rate_bonus")]
	JEWEL_GATHERING_RATE_BONUS,
	[AttributeMeta("jewel_gathering_rate_affix")]
	JEWEL_GATHERING_RATE_AFFIX,
	[AttributeMeta("jewel_gathering_rate_boost")]
	JEWEL_GATHERING_RATE_BOOST,
	[AttributeMeta("jewel_gathering_level_addition", IsCumulative = false)]
	JEWEL_GATHERING_LEVEL_ADDITION,
	[AttributeMeta("jewel_gathering_level_bonus", IsCumulative = false)]
	JEWEL_GATHERING_LEVEL_BONUS,
	[AttributeMeta("jewel_gathering_level_affix", IsCumulative = false)]
	JEWEL_GATHERING_LEVEL_AFFIX,
	[AttributeMeta("jewel_gathering_level_boost", IsCumulative = false)]
	JEWEL_GATHERING_LEVEL_BOOST,
	[AttributeMeta("jewel_load_addition")]
	JEWEL_LOAD_ADDITION,
	[AttributeMeta("jewel_load_bonus")]
	JEWEL_LOAD_BONUS,
	[AttributeMeta("jewel_load_affix")]
	JEWEL_LOAD_AFFIX,
	[AttributeMeta("jewel_load_boost")]
	JEWEL_LOAD_BOOST,
	/// <summary>
	/// SPECIAL block, values 263 to 274, the last of the resource-context keys.
	/// </summary>
	[AttributeMeta("special_gathering_rate_addition")]
	SPECIAL_GATHERING_RATE_ADDITION,
	[AttributeMeta("special_gathering_rate_bonus")]
	SPECIAL_GATHERING_RATE_BONUS,
	[AttributeMeta("special_gathering_rate_affix")]
	SPECIAL_GATHERING_RATE_AFFIX,
	[AttributeMeta("special_gathering_rate_boost")]
	SPECIAL_GATHERING_RATE_BOOST,
	[AttributeMeta("special_gathering_level_addition", IsCumulative = false)]
	SPECIAL_GATHERING_LEVEL_ADDITION,
	[AttributeMeta("special_gathering_level_bonus", IsCumulative = false)]
	SPECIAL_GATHERING_LEVEL_BONUS,
	[AttributeMeta("special_gathering_level_affix", IsCumulative = false)]
	SPECIAL_GATHERING_LEVEL_AFFIX,
	[AttributeMeta("special_gathering_level_boost", IsCumulative = false)]
	SPECIAL_GATHERING_LEVEL_BOOST,
	[AttributeMeta("special_load_addition")]
	SPECIAL_LOAD_ADDITION,
	[AttributeMeta("special_load_bonus")]
	SPECIAL_LOAD_BONUS,
	[AttributeMeta("special_load_affix")]
	SPECIAL_LOAD_AFFIX,
	[AttributeMeta("special_load_boost")]
	SPECIAL_LOAD_BOOST,
	/// <summary>
	/// PVP_ATTACKER_ keys, values 275 to 314, in ten stems: attack, defence, load, march speed,
	/// troop cap, march troop cap, then the troops_ forms of attack, defence, load and march speed.
	/// Each repeats an unprefixed stem (ATTACK_* at 79, TROOPS_ATTACK_* at 407 and so on) for the
	/// attacking side of PvP.
	/// </summary>
	[AttributeMeta("pvp_attacker_attack_addition")]
	PVP_ATTACKER_ATTACK_ADDITION,
	[AttributeMeta("pvp_attacker_attack_bonus")]
	PVP_ATTACKER_ATTACK_BONUS,
	[AttributeMeta("pvp_attacker_attack_affix")]
	PVP_ATTACKER_ATTACK_AFFIX,
	[AttributeMeta("pvp_attacker_attack_boost")]
	PVP_ATTACKER_ATTACK_BOOST,
	[AttributeMeta("pvp_attacker_defence_addition")]
	PVP_ATTACKER_DEFENCE_ADDITION,
	[AttributeMeta("pvp_attacker_defence_bonus")]
	PVP_ATTACKER_DEFENCE_BONUS,
	[AttributeMeta("pvp_attacker_defence_affix")]
	PVP_ATTACKER_DEFENCE_AFFIX,
	[AttributeMeta("pvp_attacker_defence_boost")]
	PVP_ATTACKER_DEFENCE_BOOST,
	[AttributeMeta("pvp_attacker_load_addition")]
	PVP_ATTACKER_LOAD_ADDITION,
	[AttributeMeta("pvp_attacker_load_bonus")]
	PVP_ATTACKER_LOAD_BONUS,
	[AttributeMeta("pvp_attacker_load_affix")]
	PVP_ATTACKER_LOAD_AFFIX,
	[AttributeMeta("pvp_attacker_load_boost")]
	PVP_ATTACKER_LOAD_BOOST,
	[AttributeMeta("pvp_attacker_march_speed_addition")]
	PVP_ATTACKER_MARCH_SPEED_ADDITION,
	[AttributeMeta("pvp_attacker_march_speed_bonus")]
	PVP_ATTACKER_MARCH_SPEED_BONUS,
	[AttributeMeta("pvp_attacker_march_speed_affix")]
	PVP_ATTACKER_MARCH_SPEED_AFFIX,
	[AttributeMeta("pvp_attacker_march_speed_boost")]
	PVP_ATTACKER_MARCH_SPEED_BOOST,
	/// <summary>
	/// Troop caps under PVP_ATTACKER_: troop cap at 291, march troop cap at 295.
	/// </summary>
	[AttributeMeta("pvp_attacker_troop_cap_addition")]
	PVP_ATTACKER_TROOP_CAP_ADDITION,
	[AttributeMeta("pvp_attacker_troop_cap_bonus")]
	PVP_ATTACKER_TROOP_CAP_BONUS,
	[AttributeMeta("pvp_attacker_troop_cap_affix")]
	PVP_ATTACKER_TROOP_CAP_AFFIX,
	[AttributeMeta("pvp_attacker_troop_cap_boost")]
	PVP_ATTACKER_TROOP_CAP_BOOST,
	[AttributeMeta("pvp_attacker_march_troop_cap_addition")]
	PVP_ATTACKER_MARCH_TROOP_CAP_ADDITION,
	[AttributeMeta("pvp_attacker_march_troop_cap_bonus")]
	PVP_ATTACKER_MARCH_TROOP_CAP_BONUS,
	[AttributeMeta("pvp_attacker_march_troop_cap_affix")]
	PVP_ATTACKER_MARCH_TROOP_CAP_AFFIX,
	[AttributeMeta("pvp_attacker_march_troop_cap_boost")]
	PVP_ATTACKER_MARCH_TROOP_CAP_BOOST,
	/// <summary>
	/// The troops_ stems under PVP_ATTACKER_, values 299 to 314, pair with TROOPS_ATTACK_* through
	/// TROOPS_MARCH_SPEED_* (407 to 422).
	/// </summary>
	[AttributeMeta("pvp_attacker_troops_attack_addition")]
	PVP_ATTACKER_TROOPS_ATTACK_ADDITION,
	[AttributeMeta("pvp_attacker_troops_attack_bonus")]
	PVP_ATTACKER_TROOPS_ATTACK_BONUS,
	[AttributeMeta("pvp_attacker_troops_attack_affix")]
	PVP_ATTACKER_TROOPS_ATTACK_AFFIX,
	[AttributeMeta("pvp_attacker_troops_attack_boost")]
	PVP_ATTACKER_TROOPS_ATTACK_BOOST,
	[AttributeMeta("pvp_attacker_troops_defence_addition")]
	PVP_ATTACKER_TROOPS_DEFENCE_ADDITION,
	[AttributeMeta("pvp_attacker_troops_defence_bonus")]
	PVP_ATTACKER_TROOPS_DEFENCE_BONUS,
	[AttributeMeta("pvp_attacker_troops_defence_affix")]
	PVP_ATTACKER_TROOPS_DEFENCE_AFFIX,
	[AttributeMeta("pvp_attacker_troops_defence_boost")]
	PVP_ATTACKER_TROOPS_DEFENCE_BOOST,
	[AttributeMeta("pvp_attacker_troops_load_addition")]
	PVP_ATTACKER_TROOPS_LOAD_ADDITION,
	[AttributeMeta("pvp_attacker_troops_load_bonus")]
	PVP_ATTACKER_TROOPS_LOAD_BONUS,
	[AttributeMeta("pvp_attacker_troops_load_affix")]
	PVP_ATTACKER_TROOPS_LOAD_AFFIX,
	[AttributeMeta("pvp_attacker_troops_load_boost")]
	PVP_ATTACKER_TROOPS_LOAD_BOOST,
	[AttributeMeta("pvp_attacker_troops_march_speed_addition")]
	PVP_ATTACKER_TROOPS_MARCH_SPEED_ADDITION,
	[AttributeMeta("pvp_attacker_troops_march_speed_bonus")]
	PVP_ATTACKER_TROOPS_MARCH_SPEED_BONUS,
	[AttributeMeta("pvp_attacker_troops_march_speed_affix")]
	PVP_ATTACKER_TROOPS_MARCH_SPEED_AFFIX,
	[AttributeMeta("pvp_attacker_troops_march_speed_boost")]
	PVP_ATTACKER_TROOPS_MARCH_SPEED_BOOST,
	/// <summary>
	/// PVP_DEFENDER_ keys, values 315 to 354: the same ten stems in the same order, each 40 values
	/// after its attacker counterpart. PVP_DEFENDER_ATTACK_ADDITION is 315 where
	/// PVP_ATTACKER_ATTACK_ADDITION is 275.
	/// </summary>
	[AttributeMeta("pvp_defender_attack_addition")]
	PVP_DEFENDER_ATTACK_ADDITION,
	[AttributeMeta("pvp_defender_attack_bonus")]
	PVP_DEFENDER_ATTACK_BONUS,
	[AttributeMeta("pvp_defender_attack_affix")]
	PVP_DEFENDER_ATTACK_AFFIX,
	[AttributeMeta("pvp_defender_attack_boost")]
	PVP_DEFENDER_ATTACK_BOOST,
	[AttributeMeta("pvp_defender_defence_addition")]
	PVP_DEFENDER_DEFENCE_ADDITION,
	[AttributeMeta("pvp_defender_defence_bonus")]
	PVP_DEFENDER_DEFENCE_BONUS,
	[AttributeMeta("pvp_defender_defence_affix")]
	PVP_DEFENDER_DEFENCE_AFFIX,
	[AttributeMeta("pvp_defender_defence_boost")]
	PVP_DEFENDER_DEFENCE_BOOST,
	[AttributeMeta("pvp_defender_load_addition")]
	PVP_DEFENDER_LOAD_ADDITION,
	[AttributeMeta("pvp_defender_load_bonus")]
	PVP_DEFENDER_LOAD_BONUS,
	[AttributeMeta("pvp_defender_load_affix")]
	PVP_DEFENDER_LOAD_AFFIX,
	[AttributeMeta("pvp_defender_load_boost")]
	PVP_DEFENDER_LOAD_BOOST,
	[AttributeMeta("pvp_defender_march_speed_addition")]
	PVP_DEFENDER_MARCH_SPEED_ADDITION,
	[AttributeMeta("pvp_defender_march_speed_bonus")]
	PVP_DEFENDER_MARCH_SPEED_BONUS,
	[AttributeMeta("pvp_defender_march_speed_affix")]
	PVP_DEFENDER_MARCH_SPEED_AFFIX,
	[AttributeMeta("pvp_defender_march_speed_boost")]
	PVP_DEFENDER_MARCH_SPEED_BOOST,
	/// <summary>
	/// Defender troop caps, at 331 and 335.
	/// </summary>
	[AttributeMeta("pvp_defender_troop_cap_addition")]
	PVP_DEFENDER_TROOP_CAP_ADDITION,
	[AttributeMeta("pvp_defender_troop_cap_bonus")]
	PVP_DEFENDER_TROOP_CAP_BONUS,
	[AttributeMeta("pvp_defender_troop_cap_affix")]
	PVP_DEFENDER_TROOP_CAP_AFFIX,
	[AttributeMeta("pvp_defender_troop_cap_boost")]
	PVP_DEFENDER_TROOP_CAP_BOOST,
	[AttributeMeta("pvp_defender_march_troop_cap_addition")]
	PVP_DEFENDER_MARCH_TROOP_CAP_ADDITION,
	[AttributeMeta("pvp_defender_march_troop_cap_bonus")]
	PVP_DEFENDER_MARCH_TROOP_CAP_BONUS,
	[AttributeMeta("pvp_defender_march_troop_cap_affix")]
	PVP_DEFENDER_MARCH_TROOP_CAP_AFFIX,
	[AttributeMeta("pvp_defender_march_troop_cap_boost")]
	PVP_DEFENDER_MARCH_TROOP_CAP_BOOST,
	/// <summary>
	/// Defender troops_ stems, values 339 to 354.
	/// </summary>
	[AttributeMeta("pvp_defender_troops_attack_addition")]
	PVP_DEFENDER_TROOPS_ATTACK_ADDITION,
	[AttributeMeta("pvp_defender_troops_attack_bonus")]
	PVP_DEFENDER_TROOPS_ATTACK_BONUS,
	[AttributeMeta("pvp_defender_troops_attack_affix")]
	PVP_DEFENDER_TROOPS_ATTACK_AFFIX,
	[AttributeMeta("pvp_defender_troops_attack_boost")]
	PVP_DEFENDER_TROOPS_ATTACK_BOOST,
	[AttributeMeta("pvp_defender_troops_defence_addition")]
	PVP_DEFENDER_TROOPS_DEFENCE_ADDITION,
	[AttributeMeta("pvp_defender_troops_defence_bonus")]
	PVP_DEFENDER_TROOPS_DEFENCE_BONUS,
	[AttributeMeta("pvp_defender_troops_defence_affix")]
	PVP_DEFENDER_TROOPS_DEFENCE_AFFIX,
	[AttributeMeta("pvp_defender_troops_defence_boost")]
	PVP_DEFENDER_TROOPS_DEFENCE_BOOST,
	[AttributeMeta("pvp_defender_troops_load_addition")]
	PVP_DEFENDER_TROOPS_LOAD_ADDITION,
	[AttributeMeta("pvp_defender_troops_load_bonus")]
	PVP_DEFENDER_TROOPS_LOAD_BONUS,
	[AttributeMeta("pvp_defender_troops_load_affix")]
	PVP_DEFENDER_TROOPS_LOAD_AFFIX,
	[AttributeMeta("pvp_defender_troops_load_boost")]
	PVP_DEFENDER_TROOPS_LOAD_BOOST,
	[AttributeMeta("pvp_defender_troops_march_speed_addition")]
	PVP_DEFENDER_TROOPS_MARCH_SPEED_ADDITION,
	[AttributeMeta("pvp_defender_troops_march_speed_bonus")]
	PVP_DEFENDER_TROOPS_MARCH_SPEED_BONUS,
	[AttributeMeta("pvp_defender_troops_march_speed_affix")]
	PVP_DEFENDER_TROOPS_MARCH_SPEED_AFFIX,
	[AttributeMeta("pvp_defender_troops_march_speed_boost")]
	PVP_DEFENDER_TROOPS_MARCH_SPEED_BOOST,
	/// <summary>
	/// PVE_ATTACKER_ keys, values 355 to 394, with the same ten stems again. There is no
	/// PVE_DEFENDER_ block, just as AttributeContext has no PvE defender context.
	/// </summary>
	[AttributeMeta("pve_attacker_attack_addition")]
	PVE_ATTACKER_ATTACK_ADDITION,
	[AttributeMeta("pve_attacker_attack_bonus")]
	PVE_ATTACKER_ATTACK_BONUS,
	[AttributeMeta("pve_attacker_attack_affix")]
	PVE_ATTACKER_ATTACK_AFFIX,
	[AttributeMeta("pve_attacker_attack_boost")]
	PVE_ATTACKER_ATTACK_BOOST,
	[AttributeMeta("pve_attacker_defence_addition")]
	PVE_ATTACKER_DEFENCE_ADDITION,
	[AttributeMeta("pve_attacker_defence_bonus")]
	PVE_ATTACKER_DEFENCE_BONUS,
	[AttributeMeta("pve_attacker_defence_affix")]
	PVE_ATTACKER_DEFENCE_AFFIX,
	[AttributeMeta("pve_attacker_defence_boost")]
	PVE_ATTACKER_DEFENCE_BOOST,
	[AttributeMeta("pve_attacker_load_addition")]
	PVE_ATTACKER_LOAD_ADDITION,
	[AttributeMeta("pve_attacker_load_bonus")]
	PVE_ATTACKER_LOAD_BONUS,
	[AttributeMeta("pve_attacker_load_affix")]
	PVE_ATTACKER_LOAD_AFFIX,
	[AttributeMeta("pve_attacker_load_boost")]
	PVE_ATTACKER_LOAD_BOOST,
	[AttributeMeta("pve_attacker_march_speed_addition")]
	PVE_ATTACKER_MARCH_SPEED_ADDITION,
	[AttributeMeta("pve_attacker_march_speed_bonus")]
	PVE_ATTACKER_MARCH_SPEED_BONUS,
	[AttributeMeta("pve_attacker_march_speed_affix")]
	PVE_ATTACKER_MARCH_SPEED_AFFIX,
	[AttributeMeta("pve_attacker_march_speed_boost")]
	PVE_ATTACKER_MARCH_SPEED_BOOST,
	/// <summary>
	/// PvE attacker troop caps, at 371 and 375.
	/// </summary>
	[AttributeMeta("pve_attacker_troop_cap_addition")]
	PVE_ATTACKER_TROOP_CAP_ADDITION,
	[AttributeMeta("pve_attacker_troop_cap_bonus")]
	PVE_ATTACKER_TROOP_CAP_BONUS,
	[AttributeMeta("pve_attacker_troop_cap_affix")]
	PVE_ATTACKER_TROOP_CAP_AFFIX,
	[AttributeMeta("pve_attacker_troop_cap_boost")]
	PVE_ATTACKER_TROOP_CAP_BOOST,
	[AttributeMeta("pve_attacker_march_troop_cap_addition")]
	PVE_ATTACKER_MARCH_TROOP_CAP_ADDITION,
	[AttributeMeta("pve_attacker_march_troop_cap_bonus")]
	PVE_ATTACKER_MARCH_TROOP_CAP_BONUS,
	[AttributeMeta("pve_attacker_march_troop_cap_affix")]
	PVE_ATTACKER_MARCH_TROOP_CAP_AFFIX,
	[AttributeMeta("pve_attacker_march_troop_cap_boost")]
	PVE_ATTACKER_MARCH_TROOP_CAP_BOOST,
	/// <summary>
	/// PvE attacker troops_ stems, values 379 to 394.
	/// </summary>
	[AttributeMeta("pve_attacker_troops_attack_addition")]
	PVE_ATTACKER_TROOPS_ATTACK_ADDITION,
	[AttributeMeta("pve_attacker_troops_attack_bonus")]
	PVE_ATTACKER_TROOPS_ATTACK_BONUS,
	[AttributeMeta("pve_attacker_troops_attack_affix")]
	PVE_ATTACKER_TROOPS_ATTACK_AFFIX,
	[AttributeMeta("pve_attacker_troops_attack_boost")]
	PVE_ATTACKER_TROOPS_ATTACK_BOOST,
	[AttributeMeta("pve_attacker_troops_defence_addition")]
	PVE_ATTACKER_TROOPS_DEFENCE_ADDITION,
	[AttributeMeta("pve_attacker_troops_defence_bonus")]
	PVE_ATTACKER_TROOPS_DEFENCE_BONUS,
	[AttributeMeta("pve_attacker_troops_defence_affix")]
	PVE_ATTACKER_TROOPS_DEFENCE_AFFIX,
	[AttributeMeta("pve_attacker_troops_defence_boost")]
	PVE_ATTACKER_TROOPS_DEFENCE_BOOST,
	[AttributeMeta("pve_attacker_troops_load_addition")]
	PVE_ATTACKER_TROOPS_LOAD_ADDITION,
	[AttributeMeta("pve_attacker_troops_load_bonus")]
	PVE_ATTACKER_TROOPS_LOAD_BONUS,
	[AttributeMeta("pve_attacker_troops_load_affix")]
	PVE_ATTACKER_TROOPS_LOAD_AFFIX,
	[AttributeMeta("pve_attacker_troops_load_boost")]
	PVE_ATTACKER_TROOPS_LOAD_BOOST,
	[AttributeMeta("pve_attacker_troops_march_speed_addition")]
	PVE_ATTACKER_TROOPS_MARCH_SPEED_ADDITION,
	[AttributeMeta("pve_attacker_troops_march_speed_bonus")]
	PVE_ATTACKER_TROOPS_MARCH_SPEED_BONUS,
	[AttributeMeta("pve_attacker_troops_march_speed_affix")]
	PVE_ATTACKER_TROOPS_MARCH_SPEED_AFFIX,
	[AttributeMeta("pve_attacker_troops_march_speed_boost")]
	PVE_ATTACKER_TROOPS_MARCH_SPEED_BOOST,
	/// <summary>
	/// Power by source: building at 395, research at 399, equipment at 403. Each name starts with
	/// its context's prefix (BUILDING_, RESEARCH_, EQUIPMENT_), and POWER_ALL implies all three, so
	/// a POWER_ALL context reads all twelve of these keys.
	/// </summary>
	[AttributeMeta("building_power_addition")]
	BUILDING_POWER_ADDITION,
	[AttributeMeta("building_power_bonus")]
	BUILDING_POWER_BONUS,
	[AttributeMeta("building_power_affix")]
	BUILDING_POWER_AFFIX,
	[AttributeMeta("building_power_boost")]
	BUILDING_POWER_BOOST,
	[AttributeMeta("research_power_addition")]
	RESEARCH_POWER_ADDITION,
	[AttributeMeta("research_power_bonus")]
	RESEARCH_POWER_BONUS,
	[AttributeMeta("research_power_affix")]
	RESEARCH_POWER_AFFIX,
	[AttributeMeta("research_power_boost")]
	RESEARCH_POWER_BOOST,
	[AttributeMeta("equipment_power_addition")]
	EQUIPMENT_POWER_ADDITION,
	[AttributeMeta("equipment_power_bonus")]
	EQUIPMENT_POWER_BONUS,
	[AttributeMeta("equipment_power_affix")]
	EQUIPMENT_POWER_AFFIX,
	[AttributeMeta("equipment_power_boost")]
	EQUIPMENT_POWER_BOOST,
	/// <summary>
	/// TROOPS_ stems without an index, values 407 to 446: attack, defence, load, march speed, level
	/// unlock, training unlock, training cost, training timer, healing cost, healing timer. The
	/// PER_TROOP_ stems after them take a troop index.
	/// </summary>
	[AttributeMeta("troops_attack_addition")]
	TROOPS_ATTACK_ADDITION,
	[AttributeMeta("troops_attack_bonus")]
	TROOPS_ATTACK_BONUS,
	[AttributeMeta("troops_attack_affix")]
	TROOPS_ATTACK_AFFIX,
	[AttributeMeta("troops_attack_boost")]
	TROOPS_ATTACK_BOOST,
	[AttributeMeta("troops_defence_addition")]
	TROOPS_DEFENCE_ADDITION,
	[AttributeMeta("troops_defence_bonus")]
	TROOPS_DEFENCE_BONUS,
	[AttributeMeta("troops_defence_affix")]
	TROOPS_DEFENCE_AFFIX,
	[AttributeMeta("troops_defence_boost")]
	TROOPS_DEFENCE_BOOST,
	[AttributeMeta("troops_load_addition")]
	TROOPS_LOAD_ADDITION,
	[AttributeMeta("troops_load_bonus")]
	TROOPS_LOAD_BONUS,
	[AttributeMeta("troops_load_affix")]
	TROOPS_LOAD_AFFIX,
	[AttributeMeta("troops_load_boost")]
	TROOPS_LOAD_BOOST,
	[AttributeMeta("troops_march_speed_addition")]
	TROOPS_MARCH_SPEED_ADDITION,
	[AttributeMeta("troops_march_speed_bonus")]
	TROOPS_MARCH_SPEED_BONUS,
	[AttributeMeta("troops_march_speed_affix")]
	TROOPS_MARCH_SPEED_AFFIX,
	[AttributeMeta("troops_march_speed_boost")]
	TROOPS_MARCH_SPEED_BOOST,
	/// <summary>
	/// Troops level unlock (423) and training unlock (427) are the only non-cumulative TROOPS_
	/// stems.
	/// </summary>
	[AttributeMeta("troops_level_unlock_addition", IsCumulative = false)]
	TROOPS_LEVEL_UNLOCK_ADDITION,
	[AttributeMeta("troops_level_unlock_bonus", IsCumulative = false)]
	TROOPS_LEVEL_UNLOCK_BONUS,
	[AttributeMeta("troops_level_unlock_affix", IsCumulative = false)]
	TROOPS_LEVEL_UNLOCK_AFFIX,
	[AttributeMeta("troops_level_unlock_boost", IsCumulative = false)]
	TROOPS_LEVEL_UNLOCK_BOOST,
	[AttributeMeta("troops_training_unlock_addition", IsCumulative = false)]
	TROOPS_TRAINING_UNLOCK_ADDITION,
	[AttributeMeta("troops_training_unlock_bonus", IsCumulative = false)]
	TROOPS_TRAINING_UNLOCK_BONUS,
	[AttributeMeta("troops_training_unlock_affix", IsCumulative = false)]
	TROOPS_TRAINING_UNLOCK_AFFIX,
	[AttributeMeta("troops_training_unlock_boost", IsCumulative = false)]
	TROOPS_TRAINING_UNLOCK_BOOST,
	/// <summary>
	/// Troops training cost and timer, values 431 to 438, then healing cost and timer at 439 to
	/// 446.
	/// </summary>
	[AttributeMeta("troops_training_cost_addition")]
	TROOPS_TRAINING_COST_ADDITION,
	[AttributeMeta("troops_training_cost_bonus")]
	TROOPS_TRAINING_COST_BONUS,
	[AttributeMeta("troops_training_cost_affix")]
	TROOPS_TRAINING_COST_AFFIX,
	[AttributeMeta("troops_training_cost_boost")]
	TROOPS_TRAINING_COST_BOOST,
	[AttributeMeta("troops_training_timer_addition")]
	TROOPS_TRAINING_TIMER_ADDITION,
	[AttributeMeta("troops_training_timer_bonus")]
	TROOPS_TRAINING_TIMER_BONUS,
	[AttributeMeta("troops_training_timer_affix")]
	TROOPS_TRAINING_TIMER_AFFIX,
	[AttributeMeta("troops_training_timer_boost")]
	TROOPS_TRAINING_TIMER_BOOST,
	[AttributeMeta("troops_healing_cost_addition")]
	TROOPS_HEALING_COST_ADDITION,
	[AttributeMeta("troops_healing_cost_bonus")]
	TROOPS_HEALING_COST_BONUS,
	[AttributeMeta("troops_healing_cost_affix")]
	TROOPS_HEALING_COST_AFFIX,
	[AttributeMeta("troops_healing_cost_boost")]
	TROOPS_HEALING_COST_BOOST,
	[AttributeMeta("troops_healing_timer_addition")]
	TROOPS_HEALING_TIMER_ADDITION,
	[AttributeMeta("troops_healing_timer_bonus")]
	TROOPS_HEALING_TIMER_BONUS,
	[AttributeMeta("troops_healing_timer_affix")]
	TROOPS_HEALING_TIMER_AFFIX,
	[AttributeMeta("troops_healing_timer_boost")]
	TROOPS_HEALING_TIMER_BOOST,
	/// <summary>
	/// Indexed per-troop stems, values 447 to 486: the same ten stems as the TROOPS_ block, in the
	/// same order, each 40 values after its TROOPS_ twin (TROOPS_ATTACK_ADDITION is 407,
	/// PER_TROOP_ATTACK_ADDITION is 447). The tech tree adds the troop index to the name, so troop
	/// 12's attack bonus is written per_troop_attack_bonus_12.
	/// </summary>
	[AttributeMeta("per_troop_attack_addition", IndexType = AttributeIndexType.TROOP)]
	PER_TROOP_ATTACK_ADDITION,
	[AttributeMeta("per_troop_attack_bonus", IndexType = AttributeIndexType.TROOP)]
	PER_TROOP_ATTACK_BONUS,
	[AttributeMeta("per_troop_attack_affix", IndexType = AttributeIndexType.TROOP)]
	PER_TROOP_ATTACK_AFFIX,
	[AttributeMeta("per_troop_attack_boost", IndexType = AttributeIndexType.TROOP)]
	PER_TROOP_ATTACK_BOOST,
	[AttributeMeta("per_troop_defence_addition", IndexType = AttributeIndexType.TROOP)]
	PER_TROOP_DEFENCE_ADDITION,
	[AttributeMeta("per_troop_defence_bonus", IndexType = AttributeIndexType.TROOP)]
	PER_TROOP_DEFENCE_BONUS,
	[AttributeMeta("per_troop_defence_affix", IndexType = AttributeIndexType.TROOP)]
	PER_TROOP_DEFENCE_AFFIX,
	[AttributeMeta("per_troop_defence_boost", IndexType = AttributeIndexType.TROOP)]
	PER_TROOP_DEFENCE_BOOST,
	[AttributeMeta("per_troop_load_addition", IndexType = AttributeIndexType.TROOP)]
	PER_TROOP_LOAD_ADDITION,
	[AttributeMeta("per_troop_load_bonus", IndexType = AttributeIndexType.TROOP)]
	PER_TROOP_LOAD_BONUS,
	[AttributeMeta("per_troop_load_affix", IndexType = AttributeIndexType.TROOP)]
	PER_TROOP_LOAD_AFFIX,
	[AttributeMeta("per_troop_load_boost", IndexType = AttributeIndexType.TROOP)]
	PER_TROOP_LOAD_BOOST,
	[AttributeMeta("per_troop_march_speed_addition", IndexType = AttributeIndexType.TROOP)]
	PER_TROOP_MARCH_SPEED_ADDITION,
	[AttributeMeta("per_troop_march_speed_bonus", IndexType = AttributeIndexType.TROOP)]
	PER_TROOP_MARCH_SPEED_BONUS,
	[AttributeMeta("per_troop_march_speed_affix", IndexType = AttributeIndexType.TROOP)]
	PER_TROOP_MARCH_SPEED_AFFIX,
	[AttributeMeta("per_troop_march_speed_boost", IndexType = AttributeIndexType.TROOP)]
	PER_TROOP_MARCH_SPEED_BOOST,
	/// <summary>
	/// Per-troop level unlock (463) and training unlock (467) set both IndexType and IsCumulative =
	/// false; they are the only indexed keys that are non-cumulative.
	/// </summary>
	[AttributeMeta("per_troop_level_unlock_addition", IndexType = AttributeIndexType.TROOP, IsCumulative = false)]
	PER_TROOP_LEVEL_UNLOCK_ADDITION,
	[AttributeMeta("per_troop_level_unlock_bonus", IndexType = AttributeIndexType.TROOP, IsCumulative = false)]
	PER_TROOP_LEVEL_UNLOCK_BONUS,
	[AttributeMeta("per_troop_level_unlock_affix", IndexType = AttributeIndexType.TROOP, IsCumulative = false)]
	PER_TROOP_LEVEL_UNLOCK_AFFIX,
	[AttributeMeta("per_troop_level_unlock_boost", IndexType = AttributeIndexType.TROOP, IsCumulative = false)]
	PER_TROOP_LEVEL_UNLOCK_BOOST,
	[AttributeMeta("per_troop_training_unlock_addition", IndexType = AttributeIndexType.TROOP, IsCumulative = false)]
	PER_TROOP_TRAINING_UNLOCK_ADDITION,
	[AttributeMeta("per_troop_training_unlock_bonus", IndexType = AttributeIndexType.TROOP, IsCumulative = false)]
	PER_TROOP_TRAINING_UNLOCK_BONUS,
	[AttributeMeta("per_troop_training_unlock_affix", IndexType = AttributeIndexType.TROOP, IsCumulative = false)]
	PER_TROOP_TRAINING_UNLOCK_AFFIX,
	[AttributeMeta("per_troop_training_unlock_boost", IndexType = AttributeIndexType.TROOP, IsCumulative = false)]
	PER_TROOP_TRAINING_UNLOCK_BOOST,
	/// <summary>
	/// Per-troop training and healing cost and timer, values 471 to 486, indexed by troop like the
	/// rest of this block.
	/// </summary>
	[AttributeMeta("per_troop_training_cost_addition", IndexType = AttributeIndexType.TROOP)]
	PER_TROOP_TRAINING_COST_ADDITION,
	[AttributeMeta("per_troop_training_cost_bonus", IndexType = AttributeIndexType.TROOP)]
	PER_TROOP_TRAINING_COST_BONUS,
	[AttributeMeta("per_troop_training_cost_affix", IndexType = AttributeIndexType.TROOP)]
	PER_TROOP_TRAINING_COST_AFFIX,
	[AttributeMeta("per_troop_training_cost_boost", IndexType = AttributeIndexType.TROOP)]
	PER_TROOP_TRAINING_COST_BOOST,
	[AttributeMeta("per_troop_training_timer_addition", IndexType = AttributeIndexType.TROOP)]
	PER_TROOP_TRAINING_TIMER_ADDITION,
	[AttributeMeta("per_troop_training_timer_bonus", IndexType = AttributeIndexType.TROOP)]
	PER_TROOP_TRAINING_TIMER_BONUS,
	[AttributeMeta("per_troop_training_timer_affix", IndexType = AttributeIndexType.TROOP)]
	PER_TROOP_TRAINING_TIMER_AFFIX,
	[AttributeMeta("per_troop_training_timer_boost", IndexType = AttributeIndexType.TROOP)]
	PER_TROOP_TRAINING_TIMER_BOOST,
	[AttributeMeta("per_troop_healing_cost_addition", IndexType = AttributeIndexType.TROOP)]
	PER_TROOP_HEALING_COST_ADDITION,
	[AttributeMeta("per_troop_healing_cost_bonus", IndexType = AttributeIndexType.TROOP)]
	PER_TROOP_HEALING_COST_BONUS,
	[AttributeMeta("per_troop_healing_cost_affix", IndexType = AttributeIndexType.TROOP)]
	PER_TROOP_HEALING_COST_AFFIX,
	[AttributeMeta("per_troop_healing_cost_boost", IndexType = AttributeIndexType.TROOP)]
	PER_TROOP_HEALING_COST_BOOST,
	[AttributeMeta("per_troop_healing_timer_addition", IndexType = AttributeIndexType.TROOP)]
	PER_TROOP_HEALING_TIMER_ADDITION,
	[AttributeMeta("per_troop_healing_timer_bonus", IndexType = AttributeIndexType.TROOP)]
	PER_TROOP_HEALING_TIMER_BONUS,
	[AttributeMeta("per_troop_healing_timer_affix", IndexType = AttributeIndexType.TROOP)]
	PER_TROOP_HEALING_TIMER_AFFIX,
	[AttributeMeta("per_troop_healing_timer_boost", IndexType = AttributeIndexType.TROOP)]
	PER_TROOP_HEALING_TIMER_BOOST,
	/// <summary>
	/// Troop type and formation stems, values 487 to 678. Four troop types, each with formations 1
	/// to 3 and four stats (attack, defence, load, march speed), make 4 × 3 × 4 stems × 4 modifiers
	/// = 192 keys. The type and formation are part of the name rather than an index, so no
	/// IndexType is set.
	/// </summary>
	[AttributeMeta("troop_type1_formation1_attack_addition")]
	TROOP_TYPE1_FORMATION1_ATTACK_ADDITION,
	[AttributeMeta("troop_type1_formation1_attack_bonus")]
	TROOP_TYPE1_FORMATION1_ATTACK_BONUS,
	[AttributeMeta("troop_type1_formation1_attack_affix")]
	TROOP_TYPE1_FORMATION1_ATTACK_AFFIX,
	[AttributeMeta("troop_type1_formation1_attack_boost")]
	TROOP_TYPE1_FORMATION1_ATTACK_BOOST,
	[AttributeMeta("troop_type1_formation1_defence_addition")]
	TROOP_TYPE1_FORMATION1_DEFENCE_ADDITION,
	[AttributeMeta("troop_type1_formation1_defence_bonus")]
	TROOP_TYPE1_FORMATION1_DEFENCE_BONUS,
	[AttributeMeta("troop_type1_formation1_defence_affix")]
	TROOP_TYPE1_FORMATION1_DEFENCE_AFFIX,
	[AttributeMeta("troop_type1_formation1_defence_boost")]
	TROOP_TYPE1_FORMATION1_DEFENCE_BOOST,
	[AttributeMeta("troop_type1_formation1_load_addition")]
	TROOP_TYPE1_FORMATION1_LOAD_ADDITION,
	[AttributeMeta("troop_type1_formation1_load_bonus")]
	TROOP_TYPE1_FORMATION1_LOAD_BONUS,
	[AttributeMeta("troop_type1_formation1_load_affix")]
	TROOP_TYPE1_FORMATION1_LOAD_AFFIX,
	[AttributeMeta("troop_type1_formation1_load_boost")]
	TROOP_TYPE1_FORMATION1_LOAD_BOOST,
	[AttributeMeta("troop_type1_formation1_march_speed_addition")]
	TROOP_TYPE1_FORMATION1_MARCH_SPEED_ADDITION,
	[AttributeMeta("troop_type1_formation1_march_speed_bonus")]
	TROOP_TYPE1_FORMATION1_MARCH_SPEED_BONUS,
	[AttributeMeta("troop_type1_formation1_march_speed_affix")]
	TROOP_TYPE1_FORMATION1_MARCH_SPEED_AFFIX,
	[AttributeMeta("troop_type1_formation1_march_speed_boost")]
	TROOP_TYPE1_FORMATION1_MARCH_SPEED_BOOST,
	/// <summary>
	/// Type 1, formation 2: values 503 to 518; each formation block spans 16 values.
	/// </summary>
	[AttributeMeta("troop_type1_formation2_attack_addition")]
	TROOP_TYPE1_FORMATION2_ATTACK_ADDITION,
	[AttributeMeta("troop_type1_formation2_attack_bonus")]
	TROOP_TYPE1_FORMATION2_ATTACK_BONUS,
	[AttributeMeta("troop_type1_formation2_attack_affix")]
	TROOP_TYPE1_FORMATION2_ATTACK_AFFIX,
	[AttributeMeta("troop_type1_formation2_attack_boost")]
	TROOP_TYPE1_FORMATION2_ATTACK_BOOST,
	[AttributeMeta("troop_type1_formation2_defence_addition")]
	TROOP_TYPE1_FORMATION2_DEFENCE_ADDITION,
	[AttributeMeta("troop_type1_formation2_defence_bonus")]
	TROOP_TYPE1_FORMATION2_DEFENCE_BONUS,
	[AttributeMeta("troop_type1_formation2_defence_affix")]
	TROOP_TYPE1_FORMATION2_DEFENCE_AFFIX,
	[AttributeMeta("troop_type1_formation2_defence_boost")]
	TROOP_TYPE1_FORMATION2_DEFENCE_BOOST,
	[AttributeMeta("troop_type1_formation2_load_addition")]
	TROOP_TYPE1_FORMATION2_LOAD_ADDITION,
	[AttributeMeta("troop_type1_formation2_load_bonus")]
	TROOP_TYPE1_FORMATION2_LOAD_BONUS,
	[AttributeMeta("troop_type1_formation2_load_affix")]
	TROOP_TYPE1_FORMATION2_LOAD_AFFIX,
	[AttributeMeta("troop_type1_formation2_load_boost")]
	TROOP_TYPE1_FORMATION2_LOAD_BOOST,
	[AttributeMeta("troop_type1_formation2_march_speed_addition")]
	TROOP_TYPE1_FORMATION2_MARCH_SPEED_ADDITION,
	[AttributeMeta("troop_type1_formation2_march_speed_bonus")]
	TROOP_TYPE1_FORMATION2_MARCH_SPEED_BONUS,
	[AttributeMeta("troop_type1_formation2_march_speed_affix")]
	TROOP_TYPE1_FORMATION2_MARCH_SPEED_AFFIX,
	[AttributeMeta("troop_type1_formation2_march_speed_boost")]
	TROOP_TYPE1_FORMATION2_MARCH_SPEED_BOOST,
	/// <summary>
	/// Type 1, formation 3: values 519 to 534.
	/// </summary>
	[AttributeMeta("troop_type1_formation3_attack_addition")]
	TROOP_TYPE1_FORMATION3_ATTACK_ADDITION,
	[AttributeMeta("troop_type1_formation3_attack_bonus")]
	TROOP_TYPE1_FORMATION3_ATTACK_BONUS,
	[AttributeMeta("troop_type1_formation3_attack_affix")]
	TROOP_TYPE1_FORMATION3_ATTACK_AFFIX,
	[AttributeMeta("troop_type1_formation3_attack_boost")]
	TROOP_TYPE1_FORMATION3_ATTACK_BOOST,
	[AttributeMeta("troop_type1_formation3_defence_addition")]
	TROOP_TYPE1_FORMATION3_DEFENCE_ADDITION,
	[AttributeMeta("troop_type1_formation3_defence_bonus")]
	TROOP_TYPE1_FORMATION3_DEFENCE_BONUS,
	[AttributeMeta("troop_type1_formation3_defence_affix")]
	TROOP_TYPE1_FORMATION3_DEFENCE_AFFIX,
	[AttributeMeta("troop_type1_formation3_defence_boost")]
	TROOP_TYPE1_FORMATION3_DEFENCE_BOOST,
	[AttributeMeta("troop_type1_formation3_load_addition")]
	TROOP_TYPE1_FORMATION3_LOAD_ADDITION,
	[AttributeMeta("troop_type1_formation3_load_bonus")]
	TROOP_TYPE1_FORMATION3_LOAD_BONUS,
	[AttributeMeta("troop_type1_formation3_load_affix")]
	TROOP_TYPE1_FORMATION3_LOAD_AFFIX,
	[AttributeMeta("troop_type1_formation3_load_boost")]
	TROOP_TYPE1_FORMATION3_LOAD_BOOST,
	[AttributeMeta("troop_type1_formation3_march_speed_addition")]
	TROOP_TYPE1_FORMATION3_MARCH_SPEED_ADDITION,
	[AttributeMeta("troop_type1_formation3_march_speed_bonus")]
	TROOP_TYPE1_FORMATION3_MARCH_SPEED_BONUS,
	[AttributeMeta("troop_type1_formation3_march_speed_affix")]
	TROOP_TYPE1_FORMATION3_MARCH_SPEED_AFFIX,
	[AttributeMeta("troop_type1_formation3_march_speed_boost")]
	TROOP_TYPE1_FORMATION3_MARCH_SPEED_BOOST,
	/// <summary>
	/// Type 2 starts at 535, 48 values after type 1 (three formations of 16).
	/// </summary>
	[AttributeMeta("troop_type2_formation1_attack_addition")]
	TROOP_TYPE2_FORMATION1_ATTACK_ADDITION,
	[AttributeMeta("troop_type2_formation1_attack_bonus")]
	TROOP_TYPE2_FORMATION1_ATTACK_BONUS,
	[AttributeMeta("troop_type2_formation1_attack_affix")]
	TROOP_TYPE2_FORMATION1_ATTACK_AFFIX,
	[AttributeMeta("troop_type2_formation1_attack_boost")]
	TROOP_TYPE2_FORMATION1_ATTACK_BOOST,
	[AttributeMeta("troop_type2_formation1_defence_addition")]
	TROOP_TYPE2_FORMATION1_DEFENCE_ADDITION,
	[AttributeMeta("troop_type2_formation1_defence_bonus")]
	TROOP_TYPE2_FORMATION1_DEFENCE_BONUS,
	[AttributeMeta("troop_type2_formation1_defence_affix")]
	TROOP_TYPE2_FORMATION1_DEFENCE_AFFIX,
	[AttributeMeta("troop_type2_formation1_defence_boost")]
	TROOP_TYPE2_FORMATION1_DEFENCE_BOOST,
	[AttributeMeta("troop_type2_formation1_load_addition")]
	TROOP_TYPE2_FORMATION1_LOAD_ADDITION,
	[AttributeMeta("troop_type2_formation1_load_bonus")]
	TROOP_TYPE2_FORMATION1_LOAD_BONUS,
	[AttributeMeta("troop_type2_formation1_load_affix")]
	TROOP_TYPE2_FORMATION1_LOAD_AFFIX,
	[AttributeMeta("troop_type2_formation1_load_boost")]
	TROOP_TYPE2_FORMATION1_LOAD_BOOST,
	[AttributeMeta("troop_type2_formation1_march_speed_addition")]
	TROOP_TYPE2_FORMATION1_MARCH_SPEED_ADDITION,
	[AttributeMeta("troop_type2_formation1_march_speed_bonus")]
	TROOP_TYPE2_FORMATION1_MARCH_SPEED_BONUS,
	[AttributeMeta("troop_type2_formation1_march_speed_affix")]
	TROOP_TYPE2_FORMATION1_MARCH_SPEED_AFFIX,
	[AttributeMeta("troop_type2_formation1_march_speed_boost")]
	TROOP_TYPE2_FORMATION1_MARCH_SPEED_BOOST,
	/// <summary>
	/// Type 2, formation 2: values 551 to 566.
	/// </summary>
	[AttributeMeta("troop_type2_formation2_attack_addition")]
	TROOP_TYPE2_FORMATION2_ATTACK_ADDITION,
	[AttributeMeta("troop_type2_formation2_attack_bonus")]
	TROOP_TYPE2_FORMATION2_ATTACK_BONUS,
	[AttributeMeta("troop_type2_formation2_attack_affix")]
	TROOP_TYPE2_FORMATION2_ATTACK_AFFIX,
	[AttributeMeta("troop_type2_formation2_attack_boost")]
	TROOP_TYPE2_FORMATION2_ATTACK_BOOST,
	[AttributeMeta("troop_type2_formation2_defence_addition")]
	TROOP_TYPE2_FORMATION2_DEFENCE_ADDITION,
	[AttributeMeta("troop_type2_formation2_defence_bonus")]
	TROOP_TYPE2_FORMATION2_DEFENCE_BONUS,
	[AttributeMeta("troop_type2_formation2_defence_affix")]
	TROOP_TYPE2_FORMATION2_DEFENCE_AFFIX,
	[AttributeMeta("troop_type2_formation2_defence_boost")]
	TROOP_TYPE2_FORMATION2_DEFENCE_BOOST,
	[AttributeMeta("troop_type2_formation2_load_addition")]
	TROOP_TYPE2_FORMATION2_LOAD_ADDITION,
	[AttributeMeta("troop_type2_formation2_load_bonus")]
	TROOP_TYPE2_FORMATION2_LOAD_BONUS,
	[AttributeMeta("troop_type2_formation2_load_affix")]
	TROOP_TYPE2_FORMATION2_LOAD_AFFIX,
	[AttributeMeta("troop_type2_formation2_load_boost")]
	TROOP_TYPE2_FORMATION2_LOAD_BOOST,
	[AttributeMeta("troop_type2_formation2_march_speed_addition")]
	TROOP_TYPE2_FORMATION2_MARCH_SPEED_ADDITION,
	[AttributeMeta("troop_type2_formation2_march_speed_bonus")]
	TROOP_TYPE2_FORMATION2_MARCH_SPEED_BONUS,
	[AttributeMeta("troop_type2_formation2_march_speed_affix")]
	TROOP_TYPE2_FORMATION2_MARCH_SPEED_AFFIX,
	[AttributeMeta("troop_type2_formation2_march_speed_boost")]
	TROOP_TYPE2_FORMATION2_MARCH_SPEED_BOOST,
	/// <summary>
	/// Type 2, formation 3: values 567 to 582.
	/// </summary>
	[AttributeMeta("troop_type2_formation3_attack_addition")]
	TROOP_TYPE2_FORMATION3_ATTACK_ADDITION,
	[AttributeMeta("troop_type2_formation3_attack_bonus")]
	TROOP_TYPE2_FORMATION3_ATTACK_BONUS,
	[AttributeMeta("troop_type2_formation3_attack_affix")]
	TROOP_TYPE2_FORMATION3_ATTACK_AFFIX,
	[AttributeMeta("troop_type2_formation3_attack_boost")]
	TROOP_TYPE2_FORMATION3_ATTACK_BOOST,
	[AttributeMeta("troop_type2_formation3_defence_addition")]
	TROOP_TYPE2_FORMATION3_DEFENCE_ADDITION,
	[AttributeMeta("troop_type2_formation3_defence_bonus")]
	TROOP_TYPE2_FORMATION3_DEFENCE_BONUS,
	[AttributeMeta("troop_type2_formation3_defence_affix")]
	TROOP_TYPE2_FORMATION3_DEFENCE_AFFIX,
	[AttributeMeta("troop_type2_formation3_defence_boost")]
	TROOP_TYPE2_FORMATION3_DEFENCE_BOOST,
	[AttributeMeta("troop_type2_formation3_load_addition")]
	TROOP_TYPE2_FORMATION3_LOAD_ADDITION,
	[AttributeMeta("troop_type2_formation3_load_bonus")]
	TROOP_TYPE2_FORMATION3_LOAD_BONUS,
	[AttributeMeta("troop_type2_formation3_load_affix")]
	TROOP_TYPE2_FORMATION3_LOAD_AFFIX,
	[AttributeMeta("troop_type2_formation3_load_boost")]
	TROOP_TYPE2_FORMATION3_LOAD_BOOST,
	[AttributeMeta("troop_type2_formation3_march_speed_addition")]
	TROOP_TYPE2_FORMATION3_MARCH_SPEED_ADDITION,
	[AttributeMeta("troop_type2_formation3_march_speed_bonus")]
	TROOP_TYPE2_FORMATION3_MARCH_SPEED_BONUS,
	[AttributeMeta("troop_type2_formation3_march_speed_affix")]
	TROOP_TYPE2_FORMATION3_MARCH_SPEED_AFFIX,
	[AttributeMeta("troop_type2_formation3_march_speed_boost")]
	TROOP_TYPE2_FORMATION3_MARCH_SPEED_BOOST,
	/// <summary>
	/// Type 3, values 583 to 630.
	/// </summary>
	[AttributeMeta("troop_type3_formation1_attack_addition")]
	TROOP_TYPE3_FORMATION1_ATTACK_ADDITION,
	[AttributeMeta("troop_type3_formation1_attack_bonus")]
	TROOP_TYPE3_FORMATION1_ATTACK_BONUS,
	[AttributeMeta("troop_type3_formation1_attack_affix")]
	TROOP_TYPE3_FORMATION1_ATTACK_AFFIX,
	[AttributeMeta("troop_type3_formation1_attack_boost")]
	TROOP_TYPE3_FORMATION1_ATTACK_BOOST,
	[AttributeMeta("troop_type3_formation1_defence_addition")]
	TROOP_TYPE3_FORMATION1_DEFENCE_ADDITION,
	[AttributeMeta("troop_type3_formation1_defence_bonus")]
	TROOP_TYPE3_FORMATION1_DEFENCE_BONUS,
	[AttributeMeta("troop_type3_formation1_defence_affix")]
	TROOP_TYPE3_FORMATION1_DEFENCE_AFFIX,
	[AttributeMeta("troop_type3_formation1_defence_boost")]
	TROOP_TYPE3_FORMATION1_DEFENCE_BOOST,
	[AttributeMeta("troop_type3_formation1_load_addition")]
	TROOP_TYPE3_FORMATION1_LOAD_ADDITION,
	[AttributeMeta("troop_type3_formation1_load_bonus")]
	TROOP_TYPE3_FORMATION1_LOAD_BONUS,
	[AttributeMeta("troop_type3_formation1_load_affix")]
	TROOP_TYPE3_FORMATION1_LOAD_AFFIX,
	[AttributeMeta("troop_type3_formation1_load_boost")]
	TROOP_TYPE3_FORMATION1_LOAD_BOOST,
	[AttributeMeta("troop_type3_formation1_march_speed_addition")]
	TROOP_TYPE3_FORMATION1_MARCH_SPEED_ADDITION,
	[AttributeMeta("troop_type3_formation1_march_speed_bonus")]
	TROOP_TYPE3_FORMATION1_MARCH_SPEED_BONUS,
	[AttributeMeta("troop_type3_formation1_march_speed_affix")]
	TROOP_TYPE3_FORMATION1_MARCH_SPEED_AFFIX,
	[AttributeMeta("troop_type3_formation1_march_speed_boost")]
	TROOP_TYPE3_FORMATION1_MARCH_SPEED_BOOST,
	/// <summary>
	/// Type 3, formation 2: values 599 to 614.
	/// </summary>
	[AttributeMeta("troop_type3_formation2_attack_addition")]
	TROOP_TYPE3_FORMATION2_ATTACK_ADDITION,
	[AttributeMeta("troop_type3_formation2_attack_bonus")]
	TROOP_TYPE3_FORMATION2_ATTACK_BONUS,
	[AttributeMeta("troop_type3_formation2_attack_affix")]
	TROOP_TYPE3_FORMATION2_ATTACK_AFFIX,
	[AttributeMeta("troop_type3_formation2_attack_boost")]
	TROOP_TYPE3_FORMATION2_ATTACK_BOOST,
	[AttributeMeta("troop_type3_formation2_defence_addition")]
	TROOP_TYPE3_FORMATION2_DEFENCE_ADDITION,
	[AttributeMeta("troop_type3_formation2_defence_bonus")]
	TROOP_TYPE3_FORMATION2_DEFENCE_BONUS,
	[AttributeMeta("troop_type3_formation2_defence_affix")]
	TROOP_TYPE3_FORMATION2_DEFENCE_AFFIX,
	[AttributeMeta("troop_type3_formation2_defence_boost")]
	TROOP_TYPE3_FORMATION2_DEFENCE_BOOST,
	/// <summary>
	/// In these blocks a value is 487 + 48 × (type - 1) + 16 × (formation - 1) + 4 × stat +
	/// modifier, with stat 0 to 3 for attack, defence, load, march speed. For example
	/// TROOP_TYPE3_FORMATION2_LOAD_AFFIX is 487 + 96 + 16 + 8 + 2 = 609.
	/// </summary>
	[AttributeMeta("troop_type3_formation2_load_addition")]
	TROOP_TYPE3_FORMATION2_LOAD_ADDITION,
	[AttributeMeta("troop_type3_formation2_load_bonus")]
	TROOP_TYPE3_FORMATION2_LOAD_BONUS,
	[AttributeMeta("troop_type3_formation2_load_affix")]
	TROOP_TYPE3_FORMATION2_LOAD_AFFIX,
	[AttributeMeta("troop_type3_formation2_load_boost")]
	TROOP_TYPE3_FORMATION2_LOAD_BOOST,
	[AttributeMeta("troop_type3_formation2_march_speed_addition")]
	TROOP_TYPE3_FORMATION2_MARCH_SPEED_ADDITION,
	[AttributeMeta("troop_type3_formation2_march_speed_bonus")]
	TROOP_TYPE3_FORMATION2_MARCH_SPEED_BONUS,
	[AttributeMeta("troop_type3_formation2_march_speed_affix")]
	TROOP_TYPE3_FORMATION2_MARCH_SPEED_AFFIX,
	[AttributeMeta("troop_type3_formation2_march_speed_boost")]
	TROOP_TYPE3_FORMATION2_MARCH_SPEED_BOOST,
	/// <summary>
	/// Type 3, formation 3: values 615 to 630.
	/// </summary>
	[AttributeMeta("troop_type3_formation3_attack_addition")]
	TROOP_TYPE3_FORMATION3_ATTACK_ADDITION,
	[AttributeMeta("troop_type3_formation3_attack_bonus")]
	TROOP_TYPE3_FORMATION3_ATTACK_BONUS,
	[AttributeMeta("troop_type3_formation3_attack_affix")]
	TROOP_TYPE3_FORMATION3_ATTACK_AFFIX,
	[AttributeMeta("troop_type3_formation3_attack_boost")]
	TROOP_TYPE3_FORMATION3_ATTACK_BOOST,
	[AttributeMeta("troop_type3_formation3_defence_addition")]
	TROOP_TYPE3_FORMATION3_DEFENCE_ADDITION,
	[AttributeMeta("troop_type3_formation3_defence_bonus")]
	TROOP_TYPE3_FORMATION3_DEFENCE_BONUS,
	[AttributeMeta("troop_type3_formation3_defence_affix")]
	TROOP_TYPE3_FORMATION3_DEFENCE_AFFIX,
	[AttributeMeta("troop_type3_formation3_defence_boost")]
	TROOP_TYPE3_FORMATION3_DEFENCE_BOOST,
	[AttributeMeta("troop_type3_formation3_load_addition")]
	TROOP_TYPE3_FORMATION3_LOAD_ADDITION,
	[AttributeMeta("troop_type3_formation3_load_bonus")]
	TROOP_TYPE3_FORMATION3_LOAD_BONUS,
	[AttributeMeta("troop_type3_formation3_load_affix")]
	TROOP_TYPE3_FORMATION3_LOAD_AFFIX,
	[AttributeMeta("troop_type3_formation3_load_boost")]
	TROOP_TYPE3_FORMATION3_LOAD_BOOST,
	[AttributeMeta("troop_type3_formation3_march_speed_addition")]
	TROOP_TYPE3_FORMATION3_MARCH_SPEED_ADDITION,
	[AttributeMeta("troop_type3_formation3_march_speed_bonus")]
	TROOP_TYPE3_FORMATION3_MARCH_SPEED_BONUS,
	[AttributeMeta("troop_type3_formation3_march_speed_affix")]
	TROOP_TYPE3_FORMATION3_MARCH_SPEED_AFFIX,
	[AttributeMeta("troop_type3_formation3_march_speed_boost")]
	TROOP_TYPE3_FORMATION3_MARCH_SPEED_BOOST,
	/// <summary>
	/// Type 4, values 631 to 678, the last troop type.
	/// </summary>
	[AttributeMeta("troop_type4_formation1_attack_addition")]
	TROOP_TYPE4_FORMATION1_ATTACK_ADDITION,
	[AttributeMeta("troop_type4_formation1_attack_bonus")]
	TROOP_TYPE4_FORMATION1_ATTACK_BONUS,
	[AttributeMeta("troop_type4_formation1_attack_affix")]
	TROOP_TYPE4_FORMATION1_ATTACK_AFFIX,
	[AttributeMeta("troop_type4_formation1_attack_boost")]
	TROOP_TYPE4_FORMATION1_ATTACK_BOOST,
	[AttributeMeta("troop_type4_formation1_defence_addition")]
	TROOP_TYPE4_FORMATION1_DEFENCE_ADDITION,
	[AttributeMeta("troop_type4_formation1_defence_bonus")]
	TROOP_TYPE4_FORMATION1_DEFENCE_BONUS,
	[AttributeMeta("troop_type4_formation1_defence_affix")]
	TROOP_TYPE4_FORMATION1_DEFENCE_AFFIX,
	[AttributeMeta("troop_type4_formation1_defence_boost")]
	TROOP_TYPE4_FORMATION1_DEFENCE_BOOST,
	[AttributeMeta("troop_type4_formation1_load_addition")]
	TROOP_TYPE4_FORMATION1_LOAD_ADDITION,
	[AttributeMeta("troop_type4_formation1_load_bonus")]
	TROOP_TYPE4_FORMATION1_LOAD_BONUS,
	[AttributeMeta("troop_type4_formation1_load_affix")]
	TROOP_TYPE4_FORMATION1_LOAD_AFFIX,
	[AttributeMeta("troop_type4_formation1_load_boost")]
	TROOP_TYPE4_FORMATION1_LOAD_BOOST,
	[AttributeMeta("troop_type4_formation1_march_speed_addition")]
	TROOP_TYPE4_FORMATION1_MARCH_SPEED_ADDITION,
	[AttributeMeta("troop_type4_formation1_march_speed_bonus")]
	TROOP_TYPE4_FORMATION1_MARCH_SPEED_BONUS,
	[AttributeMeta("troop_type4_formation1_march_speed_affix")]
	TROOP_TYPE4_FORMATION1_MARCH_SPEED_AFFIX,
	[AttributeMeta("troop_type4_formation1_march_speed_boost")]
	TROOP_TYPE4_FORMATION1_MARCH_SPEED_BOOST,
	/// <summary>
	/// Type 4, formation 2: values 647 to 662.
	/// </summary>
	[AttributeMeta("troop_type4_formation2_attack_addition")]
	TROOP_TYPE4_FORMATION2_ATTACK_ADDITION,
	[AttributeMeta("troop_type4_formation2_attack_bonus")]
	TROOP_TYPE4_FORMATION2_ATTACK_BONUS,
	[AttributeMeta("troop_type4_formation2_attack_affix")]
	TROOP_TYPE4_FORMATION2_ATTACK_AFFIX,
	[AttributeMeta("troop_type4_formation2_attack_boost")]
	TROOP_TYPE4_FORMATION2_ATTACK_BOOST,
	[AttributeMeta("troop_type4_formation2_defence_addition")]
	TROOP_TYPE4_FORMATION2_DEFENCE_ADDITION,
	[AttributeMeta("troop_type4_formation2_defence_bonus")]
	TROOP_TYPE4_FORMATION2_DEFENCE_BONUS,
	[AttributeMeta("troop_type4_formation2_defence_affix")]
	TROOP_TYPE4_FORMATION2_DEFENCE_AFFIX,
	[AttributeMeta("troop_type4_formation2_defence_boost")]
	TROOP_TYPE4_FORMATION2_DEFENCE_BOOST,
	[AttributeMeta("troop_type4_formation2_load_addition")]
	TROOP_TYPE4_FORMATION2_LOAD_ADDITION,
	[AttributeMeta("troop_type4_formation2_load_bonus")]
	TROOP_TYPE4_FORMATION2_LOAD_BONUS,
	[AttributeMeta("troop_type4_formation2_load_affix")]
	TROOP_TYPE4_FORMATION2_LOAD_AFFIX,
	[AttributeMeta("troop_type4_formation2_load_boost")]
	TROOP_TYPE4_FORMATION2_LOAD_BOOST,
	[AttributeMeta("troop_type4_formation2_march_speed_addition")]
	TROOP_TYPE4_FORMATION2_MARCH_SPEED_ADDITION,
	[AttributeMeta("troop_type4_formation2_march_speed_bonus")]
	TROOP_TYPE4_FORMATION2_MARCH_SPEED_BONUS,
	[AttributeMeta("troop_type4_formation2_march_speed_affix")]
	TROOP_TYPE4_FORMATION2_MARCH_SPEED_AFFIX,
	[AttributeMeta("troop_type4_formation2_march_speed_boost")]
	TROOP_TYPE4_FORMATION2_MARCH_SPEED_BOOST,
	/// <summary>
	/// Type 4, formation 3: values 663 to 678, ending the troop type and formation keys.
	/// </summary>
	[AttributeMeta("troop_type4_formation3_attack_addition")]
	TROOP_TYPE4_FORMATION3_ATTACK_ADDITION,
	[AttributeMeta("troop_type4_formation3_attack_bonus")]
	TROOP_TYPE4_FORMATION3_ATTACK_BONUS,
	[AttributeMeta("troop_type4_formation3_attack_affix")]
	TROOP_TYPE4_FORMATION3_ATTACK_AFFIX,
	[AttributeMeta("troop_type4_formation3_attack_boost")]
	TROOP_TYPE4_FORMATION3_ATTACK_BOOST,
	[AttributeMeta("troop_type4_formation3_defence_addition")]
	TROOP_TYPE4_FORMATION3_DEFENCE_ADDITION,
	[AttributeMeta("troop_type4_formation3_defence_bonus")]
	TROOP_TYPE4_FORMATION3_DEFENCE_BONUS,
	[AttributeMeta("troop_type4_formation3_defence_affix")]
	TROOP_TYPE4_FORMATION3_DEFENCE_AFFIX,
	[AttributeMeta("troop_type4_formation3_defence_boost")]
	TROOP_TYPE4_FORMATION3_DEFENCE_BOOST,
	[AttributeMeta("troop_type4_formation3_load_addition")]
	TROOP_TYPE4_FORMATION3_LOAD_ADDITION,
	[AttributeMeta("troop_type4_formation3_load_bonus")]
	TROOP_TYPE4_FORMATION3_LOAD_BONUS,
	[AttributeMeta("troop_type4_formation3_load_affix")]
	TROOP_TYPE4_FORMATION3_LOAD_AFFIX,
	[AttributeMeta("troop_type4_formation3_load_boost")]
	TROOP_TYPE4_FORMATION3_LOAD_BOOST,
	[AttributeMeta("troop_type4_formation3_march_speed_addition")]
	TROOP_TYPE4_FORMATION3_MARCH_SPEED_ADDITION,
	[AttributeMeta("troop_type4_formation3_march_speed_bonus")]
	TROOP_TYPE4_FORMATION3_MARCH_SPEED_BONUS,
	[AttributeMeta("troop_type4_formation3_march_speed_affix")]
	TROOP_TYPE4_FORMATION3_MARCH_SPEED_AFFIX,
	[AttributeMeta("troop_type4_formation3_march_speed_boost")]
	TROOP_TYPE4_FORMATION3_MARCH_SPEED_BOOST,
	/// <summary>
	/// Per-biome stems, values 679 to 698: attack, defence, attack multiplier, ally stats gained
	/// and hero ability multiplier. Each is written with a biome index at the end, so biome 3's
	/// defence boost is per_biome_defence_boost_3.
	/// </summary>
	[AttributeMeta("per_biome_attack_addition", IndexType = AttributeIndexType.BIOME)]
	PER_BIOME_ATTACK_ADDITION,
	[AttributeMeta("per_biome_attack_bonus", IndexType = AttributeIndexType.BIOME)]
	PER_BIOME_ATTACK_BONUS,
	[AttributeMeta("per_biome_attack_affix", IndexType = AttributeIndexType.BIOME)]
	PER_BIOME_ATTACK_AFFIX,
	[AttributeMeta("per_biome_attack_boost", IndexType = AttributeIndexType.BIOME)]
	PER_BIOME_ATTACK_BOOST,
	[AttributeMeta("per_biome_defence_addition", IndexType = AttributeIndexType.BIOME)]
	PER_BIOME_DEFENCE_ADDITION,
	[AttributeMeta("per_biome_defence_bonus", IndexType = AttributeIndexType.BIOME)]
	PER_BIOME_DEFENCE_BONUS,
	[AttributeMeta("per_biome_defence_affix", IndexType = AttributeIndexType.BIOME)]
	PER_BIOME_DEFENCE_AFFIX,
	[AttributeMeta("per_biome_defence_boost", IndexType = AttributeIndexType.BIOME)]
	PER_BIOME_DEFENCE_BOOST,
	/// <summary>
	/// Attack multiplier per biome, values 687 to 690; ATTACK_MULTIPLIER_* at 91 is its form
	/// without an index.
	/// </summary>
	[AttributeMeta("per_biome_attack_multiplier_addition", IndexType = AttributeIndexType.BIOME)]
	PER_BIOME_ATTACK_MULTIPLIER_ADDITION,
	[AttributeMeta("per_biome_attack_multiplier_bonus", IndexType = AttributeIndexType.BIOME)]
	PER_BIOME_ATTACK_MULTIPLIER_BONUS,
	[AttributeMeta("per_biome_attack_multiplier_affix", IndexType = AttributeIndexType.BIOME)]
	PER_BIOME_ATTACK_MULTIPLIER_AFFIX,
	[AttributeMeta("per_biome_attack_multiplier_boost", IndexType = AttributeIndexType.BIOME)]
	PER_BIOME_ATTACK_MULTIPLIER_BOOST,
	/// <summary>
	/// Ally stats gained per biome, values 691 to 694; the indexed form of ALLY_STATS_GAINED_* at
	/// 151.
	/// </summary>
	[AttributeMeta("per_biome_ally_stats_gained_addition", IndexType = AttributeIndexType.BIOME)]
	PER_BIOME_ALLY_STATS_GAINED_ADDITION,
	[AttributeMeta("per_biome_ally_stats_gained_bonus", IndexType = AttributeIndexType.BIOME)]
	PER_BIOME_ALLY_STATS_GAINED_BONUS,
	[AttributeMeta("per_biome_ally_stats_gained_affix", IndexType = AttributeIndexType.BIOME)]
	PER_BIOME_ALLY_STATS_GAINED_AFFIX,
	[AttributeMeta("per_biome_ally_stats_gained_boost", IndexType = AttributeIndexType.BIOME)]
	PER_BIOME_ALLY_STATS_GAINED_BOOST,
	[AttributeMeta("per_biome_hero_ability_multiplier_addition", IndexType = AttributeIndexType.BIOME)]
	PER_BIOME_HERO_ABILITY_MULTIPLIER_ADDITION,
	[AttributeMeta("per_biome_hero_ability_multiplier_bonus", IndexType = AttributeIndexType.BIOME)]
	PER_BIOME_HERO_ABILITY_MULTIPLIER_BONUS,
	[AttributeMeta("per_biome_hero_ability_multiplier_affix", IndexType = AttributeIndexType.BIOME)]
	PER_BIOME_HERO_ABILITY_MULTIPLIER_AFFIX,
	[AttributeMeta("per_biome_hero_ability_multiplier_boost", IndexType = AttributeIndexType.BIOME)]
	PER_BIOME_HERO_ABILITY_MULTIPLIER_BOOST,
	/// <summary>
	/// Per-hero-biome stems, values 699 to 718: the same five stems as the per-biome block, in the
	/// same order and 20 values later. They are typed HERO_BIOME, so their suffix is read as a hero
	/// biome rather than a biome.
	/// </summary>
	[AttributeMeta("per_hero_biome_attack_addition", IndexType = AttributeIndexType.HERO_BIOME)]
	PER_HERO_BIOME_ATTACK_ADDITION,
	[AttributeMeta("per_hero_biome_attack_bonus", IndexType = AttributeIndexType.HERO_BIOME)]
	PER_HERO_BIOME_ATTACK_BONUS,
	[AttributeMeta("per_hero_biome_attack_affix", IndexType = AttributeIndexType.HERO_BIOME)]
	PER_HERO_BIOME_ATTACK_AFFIX,
	[AttributeMeta("per_hero_biome_attack_boost", IndexType = AttributeIndexType.HERO_BIOME)]
	PER_HERO_BIOME_ATTACK_BOOST,
	[AttributeMeta("per_hero_biome_defence_addition", IndexType = AttributeIndexType.HERO_BIOME)]
	PER_HERO_BIOME_DEFENCE_ADDITION,
	[AttributeMeta("per_hero_biome_defence_bonus", IndexType = AttributeIndexType.HERO_BIOME)]
	PER_HERO_BIOME_DEFENCE_BONUS,
	[AttributeMeta("per_hero_biome_defence_affix", IndexType = AttributeIndexType.HERO_BIOME)]
	PER_HERO_BIOME_DEFENCE_AFFIX,
	[AttributeMeta("per_hero_biome_defence_boost", IndexType = AttributeIndexType.HERO_BIOME)]
	PER_HERO_BIOME_DEFENCE_BOOST,
	[AttributeMeta("per_hero_biome_attack_multiplier_addition", IndexType = AttributeIndexType.HERO_BIOME)]
	PER_HERO_BIOME_ATTACK_MULTIPLIER_ADDITION,
	[AttributeMeta("per_hero_biome_attack_multiplier_bonus", IndexType = AttributeIndexType.HERO_BIOME)]
	PER_HERO_BIOME_ATTACK_MULTIPLIER_BONUS,
	[AttributeMeta("per_hero_biome_attack_multiplier_affix", IndexType = AttributeIndexType.HERO_BIOME)]
	PER_HERO_BIOME_ATTACK_MULTIPLIER_AFFIX,
	[AttributeMeta("per_hero_biome_attack_multiplier_boost", IndexType = AttributeIndexType.HERO_BIOME)]
	PER_HERO_BIOME_ATTACK_MULTIPLIER_BOOST,
	[AttributeMeta("per_hero_biome_ally_stats_gained_addition", IndexType = AttributeIndexType.HERO_BIOME)]
	PER_HERO_BIOME_ALLY_STATS_GAINED_ADDITION,
	[AttributeMeta("per_hero_biome_ally_stats_gained_bonus", IndexType = AttributeIndexType.HERO_BIOME)]
	PER_HERO_BIOME_ALLY_STATS_GAINED_BONUS,
	[AttributeMeta("per_hero_biome_ally_stats_gained_affix", IndexType = AttributeIndexType.HERO_BIOME)]
	PER_HERO_BIOME_ALLY_STATS_GAINED_AFFIX,
	[AttributeMeta("per_hero_biome_ally_stats_gained_boost", IndexType = AttributeIndexType.HERO_BIOME)]
	PER_HERO_BIOME_ALLY_STATS_GAINED_BOOST,
	[AttributeMeta("per_hero_biome_hero_ability_multiplier_addition", IndexType = AttributeIndexType.HERO_BIOME)]
	PER_HERO_BIOME_HERO_ABILITY_MULTIPLIER_ADDITION,
	[AttributeMeta("per_hero_biome_hero_ability_multiplier_bonus", IndexType = AttributeIndexType.HERO_BIOME)]
	PER_HERO_BIOME_HERO_ABILITY_MULTIPLIER_BONUS,
	[AttributeMeta("per_hero_biome_hero_ability_multiplier_affix", IndexType = AttributeIndexType.HERO_BIOME)]
	PER_HERO_BIOME_HERO_ABILITY_MULTIPLIER_AFFIX,
	[AttributeMeta("per_hero_biome_hero_ability_multiplier_boost", IndexType = AttributeIndexType.HERO_BIOME)]
	PER_HERO_BIOME_HERO_ABILITY_MULTIPLIER_BOOST,
	/// <summary>
	/// Per-PvE-level stems, values 719 to 734: normal and elite energy efficiency, then attack and
	/// defence, each with a PvE level suffix. PER_PVE_LEVEL_DEFENCE_BOOST, the last member, is 734.
	/// </summary>
	[AttributeMeta("per_pve_level_attribute_pve_energy_efficiency_percentile_addition", IndexType = AttributeIndexType.PVE_LEVEL)]
	PER_PVE_LEVEL_ATTRIBUTE_PVE_ENERGY_EFFICIENCY_PERCENTILE_ADDITION,
	[AttributeMeta("per_pve_level_attribute_pve_energy_efficiency_percentile_bonus", IndexType = AttributeIndexType.PVE_LEVEL)]
	PER_PVE_LEVEL_ATTRIBUTE_PVE_ENERGY_EFFICIENCY_PERCENTILE_BONUS,
	[AttributeMeta("per_pve_level_attribute_pve_energy_efficiency_percentile_affix", IndexType = AttributeIndexType.PVE_LEVEL)]
	PER_PVE_LEVEL_ATTRIBUTE_PVE_ENERGY_EFFICIENCY_PERCENTILE_AFFIX,
	[AttributeMeta("per_pve_level_attribute_pve_energy_efficiency_percentile_boost", IndexType = AttributeIndexType.PVE_LEVEL)]
	PER_PVE_LEVEL_ATTRIBUTE_PVE_ENERGY_EFFICIENCY_PERCENTILE_BOOST,
	[AttributeMeta("per_pve_level_attribute_pve_energy_efficiency_elite_percentile_addition", IndexType = AttributeIndexType.PVE_LEVEL)]
	PER_PVE_LEVEL_ATTRIBUTE_PVE_ENERGY_EFFICIENCY_ELITE_PERCENTILE_ADDITION,
	[AttributeMeta("per_pve_level_attribute_pve_energy_efficiency_elite_percentile_bonus", IndexType = AttributeIndexType.PVE_LEVEL)]
	PER_PVE_LEVEL_ATTRIBUTE_PVE_ENERGY_EFFICIENCY_ELITE_PERCENTILE_BONUS,
	[AttributeMeta("per_pve_level_attribute_pve_energy_efficiency_elite_percentile_affix", IndexType = AttributeIndexType.PVE_LEVEL)]
	PER_PVE_LEVEL_ATTRIBUTE_PVE_ENERGY_EFFICIENCY_ELITE_PERCENTILE_AFFIX,
	[AttributeMeta("per_pve_level_attribute_pve_energy_efficiency_elite_percentile_boost", IndexType = AttributeIndexType.PVE_LEVEL)]
	PER_PVE_LEVEL_ATTRIBUTE_PVE_ENERGY_EFFICIENCY_ELITE_PERCENTILE_BOOST,
	/// <summary>
	/// Attack and defence by PvE level, values 727 to 734; there is no load or march speed form by
	/// PvE level.
	/// </summary>
	[AttributeMeta("per_pve_level_attack_addition", IndexType = AttributeIndexType.PVE_LEVEL)]
	PER_PVE_LEVEL_ATTACK_ADDITION,
	[AttributeMeta("per_pve_level_attack_bonus", IndexType = AttributeIndexType.PVE_LEVEL)]
	PER_PVE_LEVEL_ATTACK_BONUS,
	[AttributeMeta("per_pve_level_attack_affix", IndexType = AttributeIndexType.PVE_LEVEL)]
	PER_PVE_LEVEL_ATTACK_AFFIX,
	[AttributeMeta("per_pve_level_attack_boost", IndexType = AttributeIndexType.PVE_LEVEL)]
	PER_PVE_LEVEL_ATTACK_BOOST,
	[AttributeMeta("per_pve_level_defence_addition", IndexType = AttributeIndexType.PVE_LEVEL)]
	PER_PVE_LEVEL_DEFENCE_ADDITION,
	[AttributeMeta("per_pve_level_defence_bonus", IndexType = AttributeIndexType.PVE_LEVEL)]
	PER_PVE_LEVEL_DEFENCE_BONUS,
	[AttributeMeta("per_pve_level_defence_affix", IndexType = AttributeIndexType.PVE_LEVEL)]
	PER_PVE_LEVEL_DEFENCE_AFFIX,
	[AttributeMeta("per_pve_level_defence_boost", IndexType = AttributeIndexType.PVE_LEVEL)]
	PER_PVE_LEVEL_DEFENCE_BOOST,
}
