/*
 * Caches the string forms of AttributeType values: the plain enum name, and that name with one of
 * four suffixes. Each form lives in its own lazily created dictionary that uses the integer-based
 * comparer and is presized to the number of enum names. For example, a member named X yields
 * "X_BONUS" from GetBonusAttributeString. Because lookups use dictionaries rather than arrays, any
 * integer value can be passed without an index error.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Kraken.Data
{
	/// <summary>
	/// Caches string values for AttributeTypes.
	/// </summary>
	public static class AttributeTypeExtension
	{
		/// <summary>
		/// These are the suffixes appended to the enum name by the four Get...AttributeString
		/// methods below.
		/// </summary>
		public const string AdditionSuffix = "_ADDITION";
		public const string BonusSuffix = "_BONUS";
		public const string AffixSuffix = "_AFFIX";
		public const string BoostSuffix = "_BOOST";
		
		private class EqualityComparer : IEqualityComparer<AttributeType>
		{
			public EqualityComparer()
			{
			}

			public bool Equals(AttributeType x, AttributeType y)
			{
				return x == y;
			}

			public int GetHashCode(AttributeType obj)
			{
				return (int)obj;
			}
		}

		public static IEqualityComparer<AttributeType> GetEqualityComparer()
		{
			return new EqualityComparer();
		}

		private static Dictionary<AttributeType, string> typeToStringMap;
		private static Dictionary<AttributeType, string> typeToAdditionStringMap;
		private static Dictionary<AttributeType, string> typeToBonusStringMap;
		private static Dictionary<AttributeType, string> typeToAffixStringMap;
		private static Dictionary<AttributeType, string> typeToBoostStringMap;
		
		/// <summary>
		/// -1 marks "not yet counted", so reflection over the names runs only once.
		/// </summary>
		private static int nameCount = -1;
		public static int GetNameCount()
		{
			if (nameCount < 0)
				nameCount = Enum.GetNames(typeof(AttributeType)).Length;
			return nameCount;
		}

		public static string ToStringCached(this AttributeType attributeType)
		{
			if (typeToStringMap == null)
				typeToStringMap = new Dictionary<AttributeType, string>(GetNameCount(), GetEqualityComparer());
			string stringValue;
			if (!typeToStringMap.TryGetValue(attributeType, out stringValue))
			{
				// Enum.GetName returns null for a value with no member. That null is cached, and
				// the suffixed forms then become only the suffix, for example "_ADDITION".
				stringValue = Enum.GetName(typeof(AttributeType), attributeType);
				typeToStringMap[attributeType] = stringValue;
			}
			return stringValue;
		}

		public static string GetAdditionAttributeString(this AttributeType attributeType)
		{
			if (typeToAdditionStringMap == null)
				typeToAdditionStringMap = new Dictionary<AttributeType, string>(GetNameCount(), GetEqualityComparer());
			string stringValue;
			if (!typeToAdditionStringMap.TryGetValue(attributeType, out stringValue))
			{
				// Building on ToStringCached also fills the plain-name cache as a side effect.
				stringValue = attributeType.ToStringCached() + AdditionSuffix;
				typeToAdditionStringMap[attributeType] = stringValue;
			}
			return stringValue;
		}

		public static string GetBonusAttributeString(this AttributeType attributeType)
		{
			if (typeToBonusStringMap == null)
				typeToBonusStringMap = new Dictionary<AttributeType, string>(GetNameCount(), GetEqualityComparer());
			string stringValue;
			if (!typeToBonusStringMap.TryGetValue(attributeType, out stringValue))
			{
				// Same pattern as above, with the "_BONUS" suffix in its own dictionary.
				stringValue = attributeType.ToStringCached() + BonusSuffix;
				typeToBonusStringMap[attributeType] = stringValue;
			}
			return stringValue;
		}
		
		public static string GetAffixAttributeString(this AttributeType attributeType)
		{
			if (typeToAffixStringMap == null)
				typeToAffixStringMap = new Dictionary<AttributeType, string>(GetNameCount(), GetEqualityComparer());
			string stringValue;
			if (!typeToAffixStringMap.TryGetValue(attributeType, out stringValue))
			{
				// Same pattern as above, with the "_AFFIX" suffix.
				stringValue = attributeType.ToStringCached() + AffixSuffix;
				typeToAffixStringMap[attributeType] = stringValue;
			}
			return stringValue;
		}
		
		public static string GetBoostAttributeString(this AttributeType attributeType)
		{
			if (typeToBoostStringMap == null)
				typeToBoostStringMap = new Dictionary<AttributeType, string>(GetNameCount(), GetEqualityComparer());
			string stringValue;
			if (!typeToBoostStringMap.TryGetValue(attributeType, out stringValue))
			{
				// Same pattern as above, with the "_BOOST" suffix.
				stringValue = attributeType.ToStringCached() + BoostSuffix;
				typeToBoostStringMap[attributeType] = stringValue;
			}
			return stringValue;
		}
	}
}
