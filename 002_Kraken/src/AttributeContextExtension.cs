using System.Collections.Generic;

/// <summary>
/// AttributeContext helpers for the game's global code; the cached lookups live in
/// Kraken.Data.AttributeContextExtension.
/// </summary>
public static class AttributeContextExtension
{
	/// <summary>
	/// The context's prefix in attribute names, or null for a context with none.
	/// </summary>
	public static string GetStringValue(this AttributeContext attributeContext)
	{
		return Kraken.Data.AttributeContextExtension.GetStringValue(attributeContext);
	}

	/// <summary>
	/// The context and every context it implies; a shared list, not to be changed.
	/// </summary>
	public static List<AttributeContext> GetConnectedValues(this AttributeContext attributeContext)
	{
		return Kraken.Data.AttributeContextExtension.GetConnectedValues(attributeContext);
	}
}
