using System.Collections.Generic;

/// <summary>
/// AttributeTarget helpers for the game's global code; the cached lookups live in
/// Kraken.Data.AttributeTargetExtension.
/// </summary>
public static class AttributeTargetExtension
{
	/// <summary>
	/// The target's part of attribute names, or null for a target with none.
	/// </summary>
	public static string GetStringValue(this AttributeTarget attributeTarget)
	{
		return Kraken.Data.AttributeTargetExtension.GetStringValue(attributeTarget);
	}

	/// <summary>
	/// The target and every target it implies; a shared list, not to be changed.
	/// </summary>
	public static List<AttributeTarget> GetConnectedValues(this AttributeTarget attributeTarget)
	{
		return Kraken.Data.AttributeTargetExtension.GetConnectedValues(attributeTarget);
	}
}
