using System;

/// <summary>
/// Which parts of an attribute a query applies: each flag reads the attribute key with the same
/// suffix (_ADDITION, _BONUS, _AFFIX, _BOOST).
/// </summary>
[Flags]
public enum AttributeModifier
{
	ADDITION = 1,
	BONUS = 2,
	AFFIX = 4,
	BOOST = 8,
	ALL = ADDITION | BONUS | AFFIX | BOOST,
}
