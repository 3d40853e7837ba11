/*
 * Supplies default folder and file names for building asset bundles and for looking up raw source
 * assets in the project, with virtual members that a game config can override. The meta folder
 * path and its file paths are composed from these names. GetRawAssetPath searches a bundle's
 * source folder for an asset by file name. A UnityEditorDummy AssetDatabase replaces the editor
 * call outside the editor by logging an error and returning null.
 */
using UnityEngine;

public class BaseAssetBuildConfig
{
    //paths specified relative to Project folder root (where .unity3dp bleongs).  Don't start with "/"
    //variants are optional
    public virtual string BUNDLE_SOURCE_BASE_PATH                   => "Assets/Bundles";
    public virtual string BUNDLE_SOURCE_FOLDER_NAME                 => "Bundle";
    public virtual string BUNDLE_VARIANT_SOURCE_FOLDER_PREFIX       => "Bundle_";

    //paths specified relative to Project foler root
    public virtual string BUNDLE_TARGET_PATH                        => "AssetBundles";
    public virtual string BUNDLE_PRELOAD_TARGET_PATH                => "Assets/StreamingAssets/AssetBundlePreload";
    public virtual string BUNDLE_TARGET_HASHES_FILE_NAME            => "BundleHashes.json";

    //metadata, lives with source bundles
    public virtual string META_BUNDLE_NAME                          => "meta";
    public virtual string META_MAP_FILE_NAME                        => "BundleMap.json";
    public virtual string META_SIZE_INFO_FILE_NAME                  => "BundleSizeInfo.json";
    public virtual string META_PRIORITY_FILE_NAME                   => "BundlePriority.asset";
    public virtual string META_PERSISTENCY_FILE_NAME                => "BundlePersistency.asset";
    public virtual string META_VARIANTS_FILE_NAME                   => "BundleVariants.json";
    public virtual string META_HASHES_FILE_NAME                     => "BundleHashes.json"; 
    /// <summary>
    /// With the defaults this is Assets/Bundles/meta/Bundle, so the map file lies at
    /// Assets/Bundles/meta/Bundle/BundleMap.json.
    /// </summary>
    public string META_FOLDER_PATH                                  => $"{BUNDLE_SOURCE_BASE_PATH}/{META_BUNDLE_NAME}/{BUNDLE_SOURCE_FOLDER_NAME}";
    public string META_MAP_FILE_PATH                                => $"{META_FOLDER_PATH}/{META_MAP_FILE_NAME}";
    public string META_SIZE_INFO_FILE_PATH                          => $"{META_FOLDER_PATH}/{META_SIZE_INFO_FILE_NAME}";
    public string META_VARIANTS_FILE_PATH                           => $"{META_FOLDER_PATH}/{META_VARIANTS_FILE_NAME}";
    public string META_HASHES_FILE_PATH                             => $"{META_FOLDER_PATH}/{META_HASHES_FILE_NAME}";

    //asset paths relative to the overall project. MUST be below bundle source path
    public virtual string ASSET_BASE_PATH                           => "Assets";
    public virtual string BUNDLE_ASSETS_HASH_INFO_FILE_NAME         => "BundleAssetHashes.json";
    public virtual string BUNDLE_DEPENDENCIES_BUNDLE_FOLDER_SUFFIX  => "_dependencies";

    ///ovveride for custom filtering of assets to include/exclude in bundle analysis
    public virtual bool IsMappableAsset(string assetName) { return true; }

    /// <summary>
    /// Gets an asset path valid within source directory
    /// </summary>
    public string GetRawBundlePath(string bundleName, string variant = null)
    {
        // A null variant selects the plain Bundle folder, any other value Bundle_ plus the
        // variant, so an empty string gives Bundle_. Example: bundle ui with variant hd gives
        // Assets/Bundles/ui/Bundle_hd.
        var variantNameComponent = variant != null ?
            BUNDLE_VARIANT_SOURCE_FOLDER_PREFIX + variant : BUNDLE_SOURCE_FOLDER_NAME;

        return $"{BUNDLE_SOURCE_BASE_PATH}/{bundleName}/{variantNameComponent}";
    }

    /// <summary>
    /// Gets an asset path valid within source directory
    /// </summary>
    public string GetRawAssetPath(string bundleName, string assetName, string variant = null)
    {
        var bundlePath = GetRawBundlePath(bundleName, variant);

        try
        {
            // assetName is used as a search pattern, so wildcards match, and all subfolders are
            // searched.
            var files = System.IO.Directory.GetFiles(bundlePath, assetName, System.IO.SearchOption.AllDirectories);

            if (files.Length > 0) {
                // When several files match, the first entry GetFiles returns is used; that order
                // is not specified.
                return files[0];
            } 

            // No match is logged and reported as null rather than thrown.
            JALMELIO.Utility.Logging.LogError("asset {0} not found for AssetBundle {1} under {2}", assetName, bundleName, bundlePath);

            return null;
        }
        catch (System.Exception ex)
        {
            // A missing folder or an invalid pattern throws from GetFiles; it is logged and turned
            // into null, the same as a failed search.
            JALMELIO.Utility.Logging.LogError("asset {0} not found for AssetBundle {1} under {2}, error : {3}", assetName, bundleName, bundlePath, ex.ToString() );

            return null;
        }
    }
}

namespace UnityEditorDummy
{
    public class AssetDatabase
    {
        /// <summary>
        /// Always logs an error and returns null, so callers outside the editor receive no asset.
        /// </summary>
        public static Object LoadAssetAtPath(string assetPath, System.Type type)
        {
            JALMELIO.Utility.Logging.LogError("UnityEditorDummy: UnityEditor interface accessed while not in unity editor!");
            return null;
        }
    }
}
