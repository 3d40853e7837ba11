/*
 * Reports true when the modifier shares any set bit with flag.
 */
namespace Kraken.Data
{
	public static class AttributeModifierExtension
	{
		public static bool HasFlag(this AttributeModifier attributeModifier, AttributeModifier flag)
		{
			return (attributeModifier & flag) != 0;
		}
	}
}
