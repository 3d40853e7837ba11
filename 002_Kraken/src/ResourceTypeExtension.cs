/*
 * Provides equality comparers that hash the two resource enums by their integer value, casts
 * between the base and extended enums, and a cached enum-to-string lookup held in one static map.
 */
using System.Collections.Generic;

#region EqualityComparers
public class ResourceTypeEqualityComparer : IEqualityComparer<ResourceType>
{
    bool IEqualityComparer<ResourceType>.Equals(ResourceType x, ResourceType y) { return x == y; }
    /// <summary>
    /// Distinct enum values hash to distinct ints, matching the == test above.
    /// </summary>
    int IEqualityComparer<ResourceType>.GetHashCode(ResourceType obj) { return (int)obj; }
}

public class ExtendedResourceTypeEqualityComparer : IEqualityComparer<ExtendedResourceType>
{
    bool IEqualityComparer<ExtendedResourceType>.Equals(ExtendedResourceType x, ExtendedResourceType y) { return x == y; }
    int IEqualityComparer<ExtendedResourceType>.GetHashCode(ExtendedResourceType obj) { return (int)obj; }
}
#endregion

public static class ResourceTypeExtension
{
    private static Dictionary<ResourceType, string> typeToStringMap = null;

    /// <summary>
    /// The cast keeps the numeric value, so it only makes sense for values both enums define.
    /// </summary>
    public static ResourceType ToBaseType(this ExtendedResourceType resourceType)
    {
        // Only included to avoid casting
        return (ResourceType)resourceType;
    }

    public static ExtendedResourceType ToExtendedType(this ResourceType resourceType)
    {
        // Only included to avoid casting
        return (ExtendedResourceType)resourceType;
    }

    public static string ToStringCached(this ResourceType resourceType)
    {
        EnumUtils.InitEnumStringCache(ref typeToStringMap, () => new ResourceTypeEqualityComparer());
        // Dictionary's indexer throws KeyNotFoundException for any value the cache lacks.
        return typeToStringMap[resourceType];
    }
}
