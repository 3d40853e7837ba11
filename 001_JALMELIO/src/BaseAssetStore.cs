using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JALMELIO.Utility;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Keeps the game's asset bundles up to date (through an AssetDownloader) and hands out assets by
/// name. An asset is read from its bundle when that bundle has been downloaded, otherwise it is the
/// engine's blank asset for the type. Loaded assets are cached by name and type; every caller that
/// asks for an asset is remembered with the bundle it came from, so bundles no caller holds any
/// more can be unloaded (ClearQueriedAssets, TrimAssetBundlesImmediate).
/// </summary>
public abstract class BaseAssetStore : BaseStore<BaseAssetStore>
{
    protected readonly AssetDownloader downloader;
    protected readonly BaseAssetConfig assetConfig;

    private readonly HashSet<string> requiredBundles = new HashSet<string>();
    private readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
    private readonly Dictionary<string, AssetBundle> loadedBundles = new Dictionary<string, AssetBundle>();
    private readonly Dictionary<string, float> bundleLastUsed = new Dictionary<string, float>();
    private readonly Dictionary<object, HashSet<string>> callerBundles = new Dictionary<object, HashSet<string>>();
    private bool downloadStarted;
    private bool trimming;
    private bool delayedDownloadStarted;

    /// <summary>
    /// Bundle an asset is read from when it has no bundle of its own.
    /// </summary>
    protected const string NO_BUNDLE = "";

    protected BaseAssetStore(BaseAssetConfig assetConfig)
    {
        this.assetConfig = assetConfig;
        downloader = new AssetDownloader(assetConfig);
    }

    /// <summary>
    /// True once the last download pass has ended, whether it succeeded or not (see status).
    /// </summary>
    public bool done {
        get { return downloader.done; }
    }

    public AssetDownloadStatus status {
        get { return downloader.status; }
    }

    /// <summary>
    /// Names the bundle that holds an asset; NO_BUNDLE when none does.
    /// </summary>
    protected virtual string GetBundleNameForAsset(string assetName)
    {
        return NO_BUNDLE;
    }

    // ------------ Downloads ------------

    public void AddRequiredBundles(IEnumerable<string> bundles)
    {
        if (bundles == null) {
            return;
        }
        foreach (var bundle in bundles) {
            requiredBundles.Add(bundle);
        }
    }

    /// <summary>
    /// Starts a full download pass; progress and result are read from done and status.
    /// </summary>
    public void DownloadAssets()
    {
        if (downloader.running) {
            return;
        }
        downloadStarted = true;
        delayedDownloadStarted = false;
        RunCoroutine(DownloadAndReload(downloader.Download(requiredBundles.ToList())));
    }

    /// <summary>
    /// Fetches the bundles the pre-game pass left for later. Runs once per full pass.
    /// </summary>
    public void DownloadDelayedAssets()
    {
        if (!downloadStarted || delayedDownloadStarted || downloader.running || downloader.delayedBundles.Count == 0) {
            return;
        }
        delayedDownloadStarted = true;
        RunCoroutine(DownloadAndReload(downloader.DownloadDelayed()));
    }

    private IEnumerator DownloadAndReload(IEnumerator download)
    {
        yield return download;
        // Bundles may have been replaced: assets are read again from the new files.
        UnloadAllBundles();
        if (!trimming) {
            trimming = true;
            RunCoroutine(TrimLoop());
        }
    }

    /// <summary>
    /// Every CALLER_TRIM_TIME_INTERVAL seconds, bundles no live caller holds and not used for
    /// BUNDLE_STALE_TIME_LIMIT seconds are unloaded.
    /// </summary>
    private IEnumerator TrimLoop()
    {
        while (true) {
            yield return new WaitForSeconds(Mathf.Max(0.1f, assetConfig.CALLER_TRIM_TIME_INTERVAL));
            TrimAssetBundles(assetConfig.BUNDLE_STALE_TIME_LIMIT);
        }
    }

    /// <summary>
    /// Forgets every loaded asset and removes all downloaded bundles.
    /// </summary>
    public void ClearCache()
    {
        Clean();
        downloader.ClearCache();
        downloadStarted = false;
    }

    public string GetMetaBundleVersion()
    {
        string hash;
        foreach (var entry in downloader.localHashes) {
            if (AssetBundleUtility.GetBundleNameFromBundleFileName(entry.Key) == assetConfig.META_BUNDLE_NAME) {
                return entry.Value;
            }
        }
        return downloader.remoteHashes.TryGetValue(assetConfig.META_BUNDLE_NAME, out hash) ? hash : "none";
    }

    // ------------ Asset access ------------

    public T GetAsset<T>(object caller, string assetName) where T : Object
    {
        return LoadAsset(caller, assetName, typeof(T)) as T;
    }

    /// <summary>
    /// Delivers the asset on the next frame; the default is given when nothing is found. A request
    /// that need not be sent at once (sendRequestImmediately false) loads in the background over the
    /// next frames instead.
    /// </summary>
    public void GetAssetAsync<T>(object caller, string assetName, Action<T> callback, T defaultAsset = null, bool sendRequestImmediately = true) where T : Object
    {
        if (!sendRequestImmediately) {
            GetAssetInBackgroundWithProgress<T>(caller, assetName, asset => {
                if (IsGone(caller)) {
                    return;
                }
                if (callback != null) {
                    callback(asset != null ? asset : defaultAsset);
                }
            });
            return;
        }
        RunLater(() => {
            if (IsGone(caller)) {
                return;
            }
            T asset = GetAsset<T>(caller, assetName);
            if (callback != null) {
                callback(asset != null ? asset : defaultAsset);
            }
        });
    }

    /// <summary>
    /// Gives a fresh copy of the asset, which belongs to the receiver: at once when the asset is loaded
    /// already, else once it is read.
    /// </summary>
    public void GetManagedAssetAsync<T>(string assetName, Action<T> callback) where T : Component
    {
        GetManagedCopy(assetName, callback);
    }

    public void GetManagedAssetAsync(string assetName, Action<GameObject> callback)
    {
        GetManagedCopy(assetName, callback);
    }

    private void GetManagedCopy<T>(string assetName, Action<T> callback) where T : Object
    {
        Action<T> copy = prefab => {
            if (callback != null) {
                callback(prefab != null ? Object.Instantiate(prefab) : null);
            }
        };
        if (assets.ContainsKey(CacheKey(assetName, typeof(T)))) {
            copy(GetAsset<T>(this, assetName));
            return;
        }
        GetAssetAsync<T>(this, assetName, copy);
    }

    /// <summary>
    /// Loads the asset over a few frames; the returned status tells how far it is, and the callback
    /// gets the asset when it is Done.
    /// </summary>
    public LoadingStatus GetAssetInBackgroundWithProgress<T>(object caller, string assetName, Action<T> callback) where T : Object
    {
        var loading = new LoadingStatus();
        string key = CacheKey(assetName, typeof(T));
        if (assets.ContainsKey(key)) {
            loading.state = LoadingState.NOT_NEEDED;
            T cached = GetAsset<T>(caller, assetName);
            RunLater(() => { if (callback != null) callback(cached); });
            return loading;
        }
        RunCoroutine(LoadInBackground(caller, assetName, callback, loading));
        return loading;
    }

    private IEnumerator LoadInBackground<T>(object caller, string assetName, Action<T> callback, LoadingStatus loading) where T : Object
    {
        loading.state = LoadingState.LoadingBundle;
        yield return null;
        GetBundle(GetBundleNameForAsset(assetName));
        loading.state = LoadingState.LoadingAsset;
        yield return null;
        T asset = GetAsset<T>(caller, assetName);
        loading.state = LoadingState.Done;
        if (callback != null) {
            callback(asset);
        }
    }

    /// <summary>
    /// Loads every listed asset in the background; the result maps each asset name to its loading
    /// status, and the callback gets all of them by name once they are loaded.
    /// </summary>
    public Dictionary<string, LoadingStatus> GetAssetsInBackgroundWithProgress<T>(object caller, IEnumerable<string> assetNames, Action<Dictionary<string, T>> callback) where T : Object
    {
        var result = new Dictionary<string, LoadingStatus>();
        var loaded = new Dictionary<string, T>();
        var names = assetNames.Distinct().ToList();
        if (names.Count == 0) {
            RunLater(() => { if (callback != null) callback(loaded); });
            return result;
        }
        foreach (var name in names) {
            string assetName = name;
            result[assetName] = GetAssetInBackgroundWithProgress<T>(caller, assetName, asset => {
                loaded[assetName] = asset;
                if (loaded.Count == names.Count && callback != null) {
                    callback(loaded);
                }
            });
        }
        return result;
    }

    // ------------ Release ------------

    /// <summary>
    /// The caller no longer holds anything it asked for.
    /// </summary>
    public void ClearQueriedAssets(object caller)
    {
        if (caller != null) {
            callerBundles.Remove(caller);
        }
    }

    /// <summary>
    /// Unloads at once every bundle that no live caller holds.
    /// </summary>
    public void TrimAssetBundlesImmediate()
    {
        TrimAssetBundles(0f);
    }

    /// <summary>
    /// Unloads bundles no live caller holds and that were not used for staleTime seconds.
    /// </summary>
    private void TrimAssetBundles(float staleTime)
    {
        foreach (var caller in callerBundles.Keys.ToList()) {
            if (IsGone(caller)) {
                callerBundles.Remove(caller);
            }
        }
        var held = new HashSet<string>(callerBundles.Values.SelectMany(b => b));
        foreach (var bundleName in loadedBundles.Keys.ToList()) {
            float lastUsed;
            bundleLastUsed.TryGetValue(bundleName, out lastUsed);
            if (!held.Contains(bundleName) && Time.realtimeSinceStartup - lastUsed >= staleTime) {
                UnloadBundle(bundleName);
            }
        }
    }

    /// <summary>
    /// Drops every loaded bundle and cached asset (at quit or before a cache clear).
    /// </summary>
    public void Clean()
    {
        UnloadAllBundles();
        callerBundles.Clear();
    }

    // ------------ Internals ------------

    private static string CacheKey(string assetName, Type type)
    {
        return assetName + "|" + type.FullName;
    }

    private Object LoadAsset(object caller, string assetName, Type type)
    {
        if (string.IsNullOrEmpty(assetName)) {
            return null;
        }
        string bundleName = GetBundleNameForAsset(assetName) ?? NO_BUNDLE;
        Remember(caller, bundleName);

        string key = CacheKey(assetName, type);
        Object asset;
        if (assets.TryGetValue(key, out asset) && asset != null) {
            return asset;
        }

        AssetBundle bundle = GetBundle(bundleName);
        if (bundle != null) {
            try {
                asset = bundle.LoadAsset(assetName, type);
            } catch (Exception e) {
                Logging.LogWarning("BaseAssetStore: loading {0} from {1} failed: {2}", assetName, bundleName, e.Message);
                asset = null;
            }
        }
        if (asset == null) {
            asset = BlankAssets.Create(type, assetName);
        }
        asset = AsType(asset, type);
        if (asset != null) {
            assets[key] = asset;
        }
        return asset;
    }

    private static Object AsType(Object asset, Type type)
    {
        if (asset == null || type.IsInstanceOfType(asset)) {
            return asset;
        }
        var go = asset as GameObject;
        if (go != null && typeof(Component).IsAssignableFrom(type)) {
            return go.GetComponent(type);
        }
        var component = asset as Component;
        if (component != null && type == typeof(GameObject)) {
            return component.gameObject;
        }
        return null;
    }

    private void Remember(object caller, string bundleName)
    {
        if (caller != null) {
            HashSet<string> bundles;
            if (!callerBundles.TryGetValue(caller, out bundles)) {
                callerBundles[caller] = bundles = new HashSet<string>();
            }
            bundles.Add(bundleName);
        }
        bundleLastUsed[bundleName] = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// The bundle, loaded from the downloaded folder on first use; null when it was not downloaded.
    /// </summary>
    private AssetBundle GetBundle(string bundleName)
    {
        if (string.IsNullOrEmpty(bundleName)) {
            return null;
        }
        AssetBundle bundle;
        if (loadedBundles.TryGetValue(bundleName, out bundle)) {
            return bundle;
        }
        string file = downloader.localHashes.Keys.FirstOrDefault(b => AssetBundleUtility.GetBundleNameFromBundleFileName(b) == bundleName);
        if (file == null) {
            return null;
        }
        string path = downloader.GetDownloadedBundlePath(file);
        if (!File.Exists(path)) {
            return null;
        }
        try {
            bundle = AssetBundle.LoadFromFile(path);
        } catch (Exception e) {
            Logging.LogWarning("BaseAssetStore: bundle {0} could not be loaded: {1}", bundleName, e.Message);
            bundle = null;
        }
        loadedBundles[bundleName] = bundle;
        return bundle;
    }

    private void UnloadBundle(string bundleName)
    {
        AssetBundle bundle;
        if (loadedBundles.TryGetValue(bundleName, out bundle)) {
            loadedBundles.Remove(bundleName);
            if (bundle != null) {
                bundle.Unload(false);
            }
        }
        bundleLastUsed.Remove(bundleName);
        foreach (var key in assets.Keys.ToList()) {
            string assetName = key.Substring(0, key.LastIndexOf('|'));
            if ((GetBundleNameForAsset(assetName) ?? NO_BUNDLE) == bundleName) {
                assets.Remove(key);
            }
        }
    }

    private void UnloadAllBundles()
    {
        foreach (var bundle in loadedBundles.Values) {
            if (bundle != null) {
                bundle.Unload(false);
            }
        }
        loadedBundles.Clear();
        bundleLastUsed.Clear();
        assets.Clear();
    }

    private static bool IsGone(object caller)
    {
        var unityObject = caller as Object;
        return caller is Object && unityObject == null;
    }

    private static void RunCoroutine(IEnumerator routine)
    {
        if (CoroutineRunner.Instance != null) {
            CoroutineRunner.Instance.StartCoroutine(routine);
        } else {
            Logging.LogError("BaseAssetStore: no CoroutineRunner to run asset work on");
        }
    }

    private static void RunLater(Action action)
    {
        if (CoroutineRunner.Instance != null) {
            CoroutineRunner.Instance.StartCoroutine(NextFrame(action));
        } else {
            action();
        }
    }

    private static IEnumerator NextFrame(Action action)
    {
        yield return null;
        action();
    }
}
