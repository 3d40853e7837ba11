/*
 * Lazily caches, for each AttributeTarget value, its enum name and the AttributeHelper attribute
 * on its field. It then serves the helper's string and the transitive set of values each value
 * implies. The name and helper caches are arrays indexed by the value's integer and sized by the
 * name count, so members must be numbered 0 to count-1. The implied-value map is filled for all
 * members at once on the first GetConnectedValues call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Kraken.Data
{
	public static class AttributeTargetExtension
	{
		/// <summary>
		/// Equality and hash use the underlying integer directly.
		/// </summary>
		private class EqualityComparer : IEqualityComparer<AttributeTarget>
		{
			public EqualityComparer()
			{
			}

			public bool Equals(AttributeTarget x, AttributeTarget y)
			{
				return x == y;
			}

			public int GetHashCode(AttributeTarget obj)
			{
				return (int)obj;
			}
		}

		public static IEqualityComparer<AttributeTarget> GetEqualityComparer()
		{
			return new AttributeTargetExtension.EqualityComparer();
		}

		private static AttributeHelper[] typeToAttributeHelperMap;

		private static Dictionary<AttributeTarget, List<AttributeTarget>> typeToImpliedValuesMap;

		private static string[] typeToStringMap = null;

		public static string ToStringCached(this AttributeTarget attributeTarget)
		{
			if (typeToStringMap == null)
			{
				var count = Enum.GetNames(typeof(AttributeTarget)).Length;
				typeToStringMap = new string[count];
			}

			// A member whose integer falls outside 0 to count-1 throws IndexOutOfRangeException.
			var stringValue = typeToStringMap[(int)attributeTarget];
			if (stringValue == null)
			{
				stringValue = Enum.GetName(typeof(AttributeTarget), attributeTarget);
				typeToStringMap[(int)attributeTarget] = stringValue;
			}

			return stringValue;
		}

		private static AttributeHelper GetAttributeHelper(this AttributeTarget attributeTarget)
		{
			if (typeToAttributeHelperMap == null)
			{
				var count = Enum.GetNames(typeof(AttributeTarget)).Length;
				typeToAttributeHelperMap = new AttributeHelper[count];
			}

			var attributeHelper = typeToAttributeHelperMap[(int)attributeTarget];
			if (attributeHelper == null)
			{
				var stringValue = attributeTarget.ToStringCached();
				// A field without the attribute yields null, and because null means "not cached",
				// reflection runs again on each call.
				attributeHelper = AttributeDataExtension.GetAttributeHelperFromMember(typeof(AttributeTarget), stringValue);
				typeToAttributeHelperMap[(int)attributeTarget] = attributeHelper;
			}

			return attributeHelper;
		}

		public static string GetStringValue(this AttributeTarget attributeTarget)
		{
			AttributeHelper helper = attributeTarget.GetAttributeHelper();
			// Null both when there is no attribute and when it carries no string.
			return helper != null ? helper.Value : null;
		}

		public static List<AttributeTarget> GetConnectedValues(this AttributeTarget attributeTarget)
		{
			InitImpliedValuesMap();
			// The returned list is the cached instance, so changes a caller makes to it persist.
			return typeToImpliedValuesMap[attributeTarget];
		}

		private static void InitImpliedValuesMap()
		{
			if (typeToImpliedValuesMap == null)
			{
				// The map is set before the loop so nested GetConnectedValues calls return without
				// rebuilding it.
				typeToImpliedValuesMap = new Dictionary<AttributeTarget, List<AttributeTarget>>(GetEqualityComparer());
				foreach (AttributeTarget enumValue in Enum.GetValues(typeof(AttributeTarget)))
				{
					AttributeHelper attributeHelper = enumValue.GetAttributeHelper();

					var valueSet = new Dictionary<AttributeTarget, bool>();
					// Each value's list includes itself; the dictionary keys act as a
					// duplicate-free set.
					valueSet[enumValue] = true;

					if (attributeHelper != null)
					{
						// Every entry in ImpliedValues must be a boxed AttributeTarget, or the
						// foreach cast throws.
						foreach (AttributeTarget impliedValue in attributeHelper.ImpliedValues)
						{
							// The implied value must already be processed, meaning it is earlier
							// in Enum.GetValues order, or the lookup throws KeyNotFoundException.
							// For example, if Y implies X and Z implies Y, Z's list is {Z, Y, X}.
							foreach (AttributeTarget value in impliedValue.GetConnectedValues())
							{
								valueSet[value] = true;
							}
						}
					}

					typeToImpliedValuesMap[enumValue] = new List<AttributeTarget>(valueSet.Keys);
				}
			}
		}
	}
}
