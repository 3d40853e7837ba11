using JALMELIO;
using BestHTTP;
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class BaseAssetConfig : object {

    public string LOCAL_BUNDLE_RELATIVE_BASE_PATH => assetBuildConfig.BUNDLE_TARGET_PATH;
    public string LOCAL_BUNDLE_DIRECTORY => $"{this.LOCAL_BUNDLE_RELATIVE_BASE_PATH}/{BaseUtility.editorPlatform}";

    /// <summary>
    /// With the test-bundle option off, the remote base folder name is assets.
    /// </summary>
    public virtual string REMOTE_BUNDLE_RELATIVE_BASE_PATH => $"{(BaseAssetCompilerOption.DEBUG_DOWNLOAD_REMOTE_TEST_BUNDLE ? "assets_test" : "assets")}";
    public string REMOTE_BUNDLE_ABSOLUTE_BASE_PATH {
        get {
            var projectPath = Application.dataPath.Replace("/Assets", string.Empty);
            var editorPath = $"file://{projectPath}/{LOCAL_BUNDLE_RELATIVE_BASE_PATH}";
            var staticServerPath = $"{ASSET_SERVER_URL}/{REMOTE_BUNDLE_RELATIVE_BASE_PATH}";

            // Only the editor can read the local build output; players always use the server path.
            return Application.isEditor ? (BaseAssetCompilerOption.EDITOR_DOWNLOAD_REMOTE_BUNDLE ? staticServerPath : editorPath) : staticServerPath;
        }
    }

    public abstract string ASSET_SERVER_URL { get; }
    public abstract RemoteClientConfiguration ASSET_SERVER_CONFIG { get; }

    public string REMOTE_BUNDLE_DIRECTORY => $"{this.REMOTE_BUNDLE_ABSOLUTE_BASE_PATH}/{BaseUtility.thePlatform}";
    public string REMOTE_META_BUNDLE_HASH_FILE_NAME => this.assetBuildConfig.BUNDLE_TARGET_HASHES_FILE_NAME;

    //destinatio bundle directory
    public virtual string DOWNLOADED_BUNDLE_RELATIVE_BASE_PATH => "AssetBundlesDownloaded";
    public string DOWNLOADED_BUNDLE_ABSOLUTE_BASE_PATH {
        get {
            // In the editor with downloading off, downloaded bundles resolve to the build output
            // folder itself, so no separate copy location is used.
            var result = Application.isEditor ? 
            (BaseAssetCompilerOption.EDITOR_DOWNLOAD_BUNDLE ? DOWNLOADED_BUNDLE_RELATIVE_BASE_PATH : this.LOCAL_BUNDLE_RELATIVE_BASE_PATH) :
            $"{Application.persistentDataPath}/{DOWNLOADED_BUNDLE_RELATIVE_BASE_PATH}";
            return result;
        }
    }

    /// <summary>
    /// The editor path gets a platform subfolder like the build output; on device the base path is
    /// used directly.
    /// </summary>
    public string DOWNLOADED_BUNDLE_DIRECTORY => Application.isEditor ? $"{DOWNLOADED_BUNDLE_ABSOLUTE_BASE_PATH}/{BaseUtility.editorPlatform}" : $"{this.DOWNLOADED_BUNDLE_ABSOLUTE_BASE_PATH}";

    //preload bundle directory

    public string PRELOADED_BUNDLE_DIRECTORY => $"{Application.streamingAssetsPath}/AssetBundlePreload/{BaseUtility.thePlatform}";
       

    //filenames
    public string DOWNLOADED_BUNDLE_INFO_FILENAME => "DownloadedBundles.json";
    public string META_BUNDLE_NAME => this.assetBuildConfig.META_BUNDLE_NAME;
    public string META_MAP_FILE_NAME => this.assetBuildConfig.META_MAP_FILE_NAME;
    public string META_SIZE_INFO_FILE_NAME => this.assetBuildConfig.META_SIZE_INFO_FILE_NAME;
    public string META_PRIORITY_FILE_NAME => this.assetBuildConfig.META_PRIORITY_FILE_NAME;
    public string META_PERSISTENCY_FILE_NAME => this.assetBuildConfig.META_PERSISTENCY_FILE_NAME;
    public string META_VARIANTS_FILE_NAME => this.assetBuildConfig.META_VARIANTS_FILE_NAME;
    public string META_HASHES_FILE_NAME => this.assetBuildConfig.META_HASHES_FILE_NAME;

    public virtual float PRE_GAME_DOWNLOAD_CAPACITY => 0.0f;
    public virtual float BUNDLE_STALE_TIME_LIMIT => 5f;
    public virtual float CALLER_TRIM_TIME_INTERVAL => 1.0f;
    public virtual float MEMORY_PRESSURE_LIMIT => 500f;

    public virtual string ORIGINAL_BUNDLE_VARIANT_SUFFIX => "xxhdpi";
    public virtual List<string> OVERRIDE_PREFERRED_BUNDLE_VARIANTS => null;
    public virtual List<string> OVERRIDE_UNDESIRABLE_BUNDLE_VARIANTS => null;


    readonly BaseAssetBuildConfig assetBuildConfig;
    public readonly string DEFAULT_TEMP_FILE_SUFFIX = "_temp";
    public readonly string EDITOR_BUNDLE_RAW_VARIANT_OVERRIDE;


    public BaseAssetConfig() {
        // Calls the abstract GetAssetBuildConfig from the base constructor, before any subclass
        // constructor body runs, so an override must not rely on state that body sets.
        assetBuildConfig = this.GetAssetBuildConfig();
    }

    protected abstract BaseAssetBuildConfig GetAssetBuildConfig();

    string GetBundlePath(string bundleDirectory, string bundleName, string bundleVariant=null) {
        string bundlePath = null;

        // Returns null while BaseUtility.thePlatform is null, and both public path getters then
        // return null too. Spaces are escaped with a backslash. Example: directory d, name my
        // bundle and variant hd give d/my\ bundle.hd.
        if (BaseUtility.thePlatform != null) {
            // An empty variant is treated like a missing one, so no trailing dot is added.
            if (!string.IsNullOrEmpty(bundleVariant) ) {
                bundlePath = $"{bundleDirectory}/{bundleName}.{bundleVariant}".Replace(" ", "\\ ");
            }
            else {
                bundlePath = $"{bundleDirectory}/{bundleName}".Replace(" ", "\\ ");
            }
        }

        return bundlePath;
    }

    public string GetRemoteBundlePath(string bundleName, string bundleVariant) {
        return this.GetBundlePath( this.REMOTE_BUNDLE_DIRECTORY, bundleName, bundleVariant );
    }

    public string GetDownloadedBundlePath(string bundleName) {
        // Downloaded files are addressed by bundle name alone; no variant is appended.
        return this.GetBundlePath( this.DOWNLOADED_BUNDLE_DIRECTORY, bundleName );
    }

    /// <summary>
    /// Gets an asset path valid within source directory
    /// </summary>
    public string GetRawBundlePath(string bundleName, string variant = null) {
        return assetBuildConfig.GetRawBundlePath(bundleName, variant);
    }

    /// <summary>
    /// Gets an asset path valid within source directory
    /// </summary>
    public string GetRawAssetPath(string bundleName, string assetName, string variant = null) {
        return assetBuildConfig.GetRawAssetPath(bundleName, assetName, variant);
    }
}
