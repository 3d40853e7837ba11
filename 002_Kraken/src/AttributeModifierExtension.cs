/// <summary>
/// Flag test for AttributeModifier that callers reach by class name; same rule as
/// Kraken.Data.AttributeModifierExtension (any bit of the flag counts).
/// </summary>
public static class AttributeModifierExtension
{
	public static bool HasFlag(AttributeModifier attributeModifier, AttributeModifier flag)
	{
		return Kraken.Data.AttributeModifierExtension.HasFlag(attributeModifier, flag);
	}
}
