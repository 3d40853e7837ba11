/*
 * Enum helpers: one fills a value-to-name cache passed by ref, and the other finds the largest
 * numeric value among an enum's members.
 */
using System;
using System.Collections.Generic;

public static class EnumUtils
{
    public delegate IEqualityComparer<TEnum> GetEqualityComparerMethod<TEnum>();

    /// <summary>
    /// The comparer factory is called every time, even when the cache already exists and the
    /// comparer goes unused.
    /// </summary>
    public static void InitEnumStringCache<TEnum>(ref Dictionary<TEnum, string> typeToStringMap, GetEqualityComparerMethod<TEnum> getEqualityComparerMethod) where TEnum : struct, IComparable, IFormattable, IConvertible
    {
        InitEnumStringCache<TEnum>(ref typeToStringMap, getEqualityComparerMethod());
    }

    public static void InitEnumStringCache<TEnum>(ref Dictionary<TEnum, string> typeToStringMap, IEqualityComparer<TEnum> equalityComparer) where TEnum : struct, IComparable, IFormattable, IConvertible
    {
        // Fills the map only when it is null, so repeat calls leave an existing map untouched. The
        // struct constraint cannot require an enum, hence the runtime IsEnum check.
        if(typeToStringMap == null)
        {
            Type type = typeof(TEnum);
            if(!type.IsEnum)
            {
                throw new ArgumentException("TEnum must be an enumerated type");
            }

            Array types = Enum.GetValues(type);
            typeToStringMap = new Dictionary<TEnum, string>(types.Length, equalityComparer);

            for(int i = 0; i < types.Length; ++i)
            {
                TEnum typeValue = (TEnum)types.GetValue(i);
                // Indexer assignment, not Add, so members sharing a value overwrite each other
                // instead of throwing.
                typeToStringMap[typeValue] = Enum.GetName(type, typeValue);
            }
        }
    }

    /// <summary>
    /// For members 0, 10 and 3 this returns 10, and for an enum with no members it returns
    /// int.MinValue.
    /// </summary>
    public static int GetLargestEnumValue<TEnum>() where TEnum : struct, IComparable, IFormattable, IConvertible
    {
        int largestValue = int.MinValue;
        Type type = typeof(TEnum);
        var values = Enum.GetValues(type);

        foreach(TEnum value in values)
        {
            int intValue = Convert.ToInt32(value);
            if(intValue > largestValue)
            {
                largestValue = intValue;
            }
        }

        return largestValue;
    }
}
