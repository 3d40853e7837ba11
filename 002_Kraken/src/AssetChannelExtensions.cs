/*
 * Gives AssetChannel an equality comparer based on its integer value and a string lookup built
 * lazily into a shared static map.
 */
using System.Collections.Generic;

public static class AssetChannelExtensions {

  private static Dictionary<AssetChannel, string> typeToStringMap = null;

  public static IEqualityComparer<AssetChannel> GetEqualityComparer() {
    return new EqualityComparer();
  }

  private class EqualityComparer : IEqualityComparer<AssetChannel> {
    public bool Equals(AssetChannel x, AssetChannel y) {
      return x == y;
    }
    public int GetHashCode(AssetChannel obj) {
      return (int)obj;
    }
  }

  public static string ToStringCached(this AssetChannel assetChannel) {
    EnumUtils.InitEnumStringCache(ref AssetChannelExtensions.typeToStringMap, AssetChannelExtensions.GetEqualityComparer);
    // The Dictionary indexer throws KeyNotFoundException for any channel missing from the map.
    return AssetChannelExtensions.typeToStringMap[assetChannel];
  }
}
