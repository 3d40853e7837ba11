/// <summary>
/// Helpers for RealmMapBiome.
/// </summary>
public static class RealmMapBiomeExtensions
{
	private static int? largestEnumValue;

	/// <summary>
	/// The largest biome value, computed once; sorting layers reserve one slot per biome up to it.
	/// </summary>
	public static int GetLargestEnumValue()
	{
		if (!largestEnumValue.HasValue)
		{
			largestEnumValue = EnumUtils.GetLargestEnumValue<RealmMapBiome>();
		}
		return largestEnumValue.Value;
	}
}
