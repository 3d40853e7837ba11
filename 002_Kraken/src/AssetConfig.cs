/*
 * Supplies BaseAssetConfig with runtime asset settings through one shared instance: the asset
 * server address and configuration from KrakenConfig, remote and local bundle paths, fixed numeric
 * limits, and bundle variant preferences taken from the device configuration when it is available.
 */
using System;
using System.Collections.Generic;

public class AssetConfig : BaseAssetConfig {
  public static readonly AssetConfig instance = new AssetConfig();

  protected override BaseAssetBuildConfig GetAssetBuildConfig() {
    return AssetBuildConfig.instance;
  }

  public override string ASSET_SERVER_URL {
    // Built in two steps: the server's AssetServerUrl format receives the current operating system
    // user name, and that result plus assetBundleVersion fill assetServerFormat.
    get { return String.Format(KrakenConfig.Instance.serverConfiguration.assetServerFormat, String.Format(KrakenConfig.Instance.serverConfiguration.AssetServerUrl, System.Environment.UserName), KrakenConfig.Instance.assetBundleVersion); }
  }

  public override RemoteClientConfiguration ASSET_SERVER_CONFIG {
    get { return KrakenConfig.Instance.serverConfiguration; }
  }

  public override string REMOTE_BUNDLE_RELATIVE_BASE_PATH {
    // A compiler option switches remote downloads to the test bundle folder.
    get { return String.Format("{0}", BaseAssetCompilerOption.DEBUG_DOWNLOAD_REMOTE_TEST_BUNDLE ? "assets_test" : "assets"); }
  }

  public override string DOWNLOADED_BUNDLE_RELATIVE_BASE_PATH {
    get { return "AssetBundlesDownloaded"; }
  }

  public override float PRE_GAME_DOWNLOAD_CAPACITY {
    get { return 50.0f; }
  }

  public override float BUNDLE_STALE_TIME_LIMIT {
    get { return 5.0f; }
  }

  public override float CALLER_TRIM_TIME_INTERVAL {
    get { return 1.0f; }
  }

  public override float MEMORY_PRESSURE_LIMIT {
    get { return 350.0f; }
  }

  public override List<string> OVERRIDE_PREFERRED_BUNDLE_VARIANTS {
    get {
      // Falls back to the base list while ConfigStore or its DeviceConfig is still null.
      if (Singleton<ConfigStore>.Instance != null && Singleton<ConfigStore>.Instance.DeviceConfig != null) {
        return Singleton<ConfigStore>.Instance.DeviceConfig.AssetBundleVariantPreferredList;
      }
      return base.OVERRIDE_PREFERRED_BUNDLE_VARIANTS;
    }
  }

  public override List<string> OVERRIDE_UNDESIRABLE_BUNDLE_VARIANTS {
    get {
      if (Singleton<ConfigStore>.Instance != null && Singleton<ConfigStore>.Instance.DeviceConfig != null) {
        return Singleton<ConfigStore>.Instance.DeviceConfig.AssetBundleVariantUndesirableList;
      }
      return base.OVERRIDE_UNDESIRABLE_BUNDLE_VARIANTS;
    }
  }
}
