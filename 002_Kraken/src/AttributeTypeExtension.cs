/// <summary>
/// The attribute key names of an AttributeType for the game's global code ("NAME_ADDITION" and so
/// on); the cached strings live in Kraken.Data.AttributeTypeExtension.
/// </summary>
public static class AttributeTypeExtension
{
	public static string GetAdditionAttributeString(this AttributeType attributeType)
	{
		return Kraken.Data.AttributeTypeExtension.GetAdditionAttributeString(attributeType);
	}

	public static string GetBonusAttributeString(this AttributeType attributeType)
	{
		return Kraken.Data.AttributeTypeExtension.GetBonusAttributeString(attributeType);
	}

	public static string GetAffixAttributeString(this AttributeType attributeType)
	{
		return Kraken.Data.AttributeTypeExtension.GetAffixAttributeString(attributeType);
	}

	public static string GetBoostAttributeString(this AttributeType attributeType)
	{
		return Kraken.Data.AttributeTypeExtension.GetBoostAttributeString(attributeType);
	}
}
