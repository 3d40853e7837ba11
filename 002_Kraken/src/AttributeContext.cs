using Kraken.Data;

/// <summary>
/// The situation an attribute applies in. The helper's value is the prefix of the attribute names
/// of that context (NONE has none); a context also reads the contexts it implies, so a PvP attack
/// also counts the general attributes. Values run from 0 without gaps (the extension caches index
/// by value), and an implied context has a lower value than the one implying it.
/// </summary>
public enum AttributeContext
{
	[AttributeHelper("")]
	NONE = 0,

	/// <summary>No known situation: its prefix names no attribute, so only base values count.</summary>
	[AttributeHelper("UNKNOWN_")]
	UNKNOWN,

	[AttributeHelper("RES1_", AttributeContext.NONE)]
	RES1,
	[AttributeHelper("RES2_", AttributeContext.NONE)]
	RES2,
	[AttributeHelper("RES3_", AttributeContext.NONE)]
	RES3,
	[AttributeHelper("RES4_", AttributeContext.NONE)]
	RES4,
	[AttributeHelper("JEWEL_", AttributeContext.NONE)]
	JEWEL,
	[AttributeHelper("SPECIAL_", AttributeContext.NONE)]
	SPECIAL,

	[AttributeHelper("PVP_ATTACKER_", AttributeContext.NONE)]
	PVP_ATTACKER,
	[AttributeHelper("PVP_DEFENDER_", AttributeContext.NONE)]
	PVP_DEFENDER,
	[AttributeHelper("PVE_ATTACKER_", AttributeContext.NONE)]
	PVE_ATTACKER,

	[AttributeHelper("BUILDING_")]
	BUILDING,
	[AttributeHelper("RESEARCH_")]
	RESEARCH,
	[AttributeHelper("EQUIPMENT_")]
	EQUIPMENT,
	/// <summary>Every source of power together: building, research and equipment power.</summary>
	[AttributeHelper("POWER_ALL_", AttributeContext.BUILDING, AttributeContext.RESEARCH, AttributeContext.EQUIPMENT)]
	POWER_ALL,
}
