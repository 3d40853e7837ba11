using Kraken.Data;

/// <summary>
/// Whom an attribute applies to. The helper's value is the target's part of the attribute name;
/// a target also reads the targets it implies (a troop type and formation reads the attributes of
/// all troops, which read the general ones). The PER_ targets are indexed: their attributes carry
/// an id suffix (troop id, biome, PvE level) given with IndexedAttributeTarget. TROOP_TYPE{t}_FORMATION{f}
/// is built from a troop by AttributeStore.GetAttributeTarget. Values run from 0 without gaps.
/// </summary>
public enum AttributeTarget
{
	[AttributeHelper("")]
	GENERAL = 0,

	[AttributeHelper("TROOPS_", AttributeTarget.GENERAL)]
	TROOPS,

	[AttributeHelper("TROOP_TYPE1_FORMATION1_", AttributeTarget.TROOPS)]
	TROOP_TYPE1_FORMATION1,
	[AttributeHelper("TROOP_TYPE1_FORMATION2_", AttributeTarget.TROOPS)]
	TROOP_TYPE1_FORMATION2,
	[AttributeHelper("TROOP_TYPE1_FORMATION3_", AttributeTarget.TROOPS)]
	TROOP_TYPE1_FORMATION3,
	[AttributeHelper("TROOP_TYPE2_FORMATION1_", AttributeTarget.TROOPS)]
	TROOP_TYPE2_FORMATION1,
	[AttributeHelper("TROOP_TYPE2_FORMATION2_", AttributeTarget.TROOPS)]
	TROOP_TYPE2_FORMATION2,
	[AttributeHelper("TROOP_TYPE2_FORMATION3_", AttributeTarget.TROOPS)]
	TROOP_TYPE2_FORMATION3,
	[AttributeHelper("TROOP_TYPE3_FORMATION1_", AttributeTarget.TROOPS)]
	TROOP_TYPE3_FORMATION1,
	[AttributeHelper("TROOP_TYPE3_FORMATION2_", AttributeTarget.TROOPS)]
	TROOP_TYPE3_FORMATION2,
	[AttributeHelper("TROOP_TYPE3_FORMATION3_", AttributeTarget.TROOPS)]
	TROOP_TYPE3_FORMATION3,
	[AttributeHelper("TROOP_TYPE4_FORMATION1_", AttributeTarget.TROOPS)]
	TROOP_TYPE4_FORMATION1,
	[AttributeHelper("TROOP_TYPE4_FORMATION2_", AttributeTarget.TROOPS)]
	TROOP_TYPE4_FORMATION2,
	[AttributeHelper("TROOP_TYPE4_FORMATION3_", AttributeTarget.TROOPS)]
	TROOP_TYPE4_FORMATION3,

	[AttributeHelper("PER_TROOP_")]
	PER_TROOP,
	[AttributeHelper("PER_BIOME_")]
	PER_BIOME,
	[AttributeHelper("PER_HERO_BIOME_")]
	PER_HERO_BIOME,
	[AttributeHelper("PER_PVE_LEVEL_")]
	PER_PVE_LEVEL,
}
