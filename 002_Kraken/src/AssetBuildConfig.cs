/*
 * Supplies fixed asset-bundle build paths and metadata file names to BaseAssetBuildConfig through
 * one shared instance, and decides which assets go into the bundle map.
 */
using System;

public class AssetBuildConfig : BaseAssetBuildConfig {
  public static readonly AssetBuildConfig instance = new AssetBuildConfig();

  public override string BUNDLE_SOURCE_BASE_PATH {
    get { return "Assets/Bundles"; }
  }

  public override string BUNDLE_SOURCE_FOLDER_NAME {
    get { return "Bundle"; }
  }

  public override string BUNDLE_TARGET_PATH {
    get { return String.Format("{0}", "AssetBundles"); }
  }

  public override string META_BUNDLE_NAME {
    get { return "meta"; }
  }

  public override string META_MAP_FILE_NAME {
    get { return "BundleMap.json"; }
  }

  public override string META_SIZE_INFO_FILE_NAME {
    get { return "BundleSizeInfo.json"; }
  }

  public override string META_PRIORITY_FILE_NAME {
    get { return "BundlePriority.asset"; }
  }

  public override string META_PERSISTENCY_FILE_NAME {
    get { return "BundlePersistency.asset"; }
  }

  /// <summary>
  /// An asset is mappable when the text before its first underscore is wrapped in square brackets:
  /// "[ui]_button" gives "[ui]" and passes, while "ui_button" fails; a name with no underscore is
  /// tested whole.
  /// </summary>
  public override bool IsMappableAsset(string assetName) {
    char assetDelimiter = '_';
    string[] assetNameItems = assetName.Split(assetDelimiter);

    if (assetNameItems.Length == 0) {
      return false;
    }

    string resourceType = assetNameItems[0];

    if (resourceType.StartsWith("[") && resourceType.EndsWith("]")) {
      return true;
    }

    return false;
  }
}
