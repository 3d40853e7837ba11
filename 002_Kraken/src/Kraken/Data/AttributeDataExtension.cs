using System;
using System.Reflection;

namespace Kraken.Data
{
	public static class AttributeDataExtension
	{
		/// <summary>
		/// Gets the AttributeHelper data on a given enum member.
		/// </summary>
		/// <param name="enumType">The given Enum to use</param>
		/// <param name="memberString">The member of the enum containing the desired Attribute data</param>
		/// <returns>A AttributeHelper containing Attribute data</returns>
		public static AttributeHelper GetAttributeHelperFromMember(Type enumType, string memberString)
		{
			FieldInfo info = enumType.GetField(memberString);
			AttributeHelper attributeHelper = (AttributeHelper) Attribute.GetCustomAttribute(info, typeof(AttributeHelper), false);
			return attributeHelper;
		}
	}
}
