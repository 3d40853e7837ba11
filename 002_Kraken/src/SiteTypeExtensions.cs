using System;
using System.Collections.Generic;

public static class SiteTypeExtensions
{
	/// <summary>
	/// Filled on first use by EnumUtils.InitEnumStringCache and then reused for every later lookup.
	/// </summary>
	private static Dictionary<SiteType, string> typeToStringMap;

	// Method converts enum to string with preserved cached dictionary
	public static string ToStringCached(this SiteType siteType)
	{
		// The comparer compares the int values directly, so dictionary lookups on SiteType do not
		// box the enum.
		EnumUtils.InitEnumStringCache(ref typeToStringMap, () => new EqualityComparer());
		// Returns an empty string, not null, for a value that has no cached entry.
		return typeToStringMap.ContainsKey(siteType) ? typeToStringMap[siteType] : String.Empty;
	}

	// Method returns an equality comparer for SiteType values
	public static IEqualityComparer<SiteType> GetEqualityComparer()
	{
		return new EqualityComparer();
	}

	/// <summary>
	/// Hashes by the underlying int, so two SiteType values are equal exactly when their numeric
	/// values match.
	/// </summary>
	private class EqualityComparer : IEqualityComparer<SiteType>
	{
		public bool Equals(SiteType x, SiteType y)
		{
			return (x == y);
		}

		public int GetHashCode(SiteType obj)
		{
			return (int)obj;
		}
	}
}
