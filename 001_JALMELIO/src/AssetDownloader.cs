/*
 * Runs as a coroutine, driven each frame by the caller, that syncs the downloaded bundle folder
 * with the server. Download indexes local files, fetches and parses the JSON manifest into
 * remoteHashes and remoteSizes, and keeps one variant per bundle. It then deletes unlisted local
 * bundles and splits the rest into an immediate set and delayedBundles. DownloadBundles runs at
 * most three Fetch requests at once and passes each payload to Store, or copies a matching
 * preloaded file instead. localHashes is saved to the info file after each stored bundle. The
 * shared status object shows the current step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BestHTTP;
using JALMELIO.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Brings the downloaded bundle folder in line with the asset server: reads the server's bundle hash
/// list, removes local bundles the server no longer lists, copies preloaded bundles or downloads
/// the changed ones (a few at a time, each written to a temp file and then moved in place), and
/// records what it holds. Bundles beyond the pre-game capacity are left for a delayed pass.
/// Every step is reported through status.
/// </summary>
public class AssetDownloader
{
    /// <summary>
    /// Receives a text for every download error, e.g. to send it as feedback.
    /// </summary>
    public static Action<string> ERROR_REPORTER;

    /// <summary>
    /// When set, a lack of free disk space does not stop the download.
    /// </summary>
    public static bool BYPASS_EXCEPTION = false;

    /// <summary>
    /// Only this many HTTP fetches are in flight at once; preloaded copies happen inline and take
    /// no slot.
    /// </summary>
    private const int MAX_CONCURRENT_DOWNLOADS = 3;
    /// <summary>
    /// Counts attempts, not extra tries: with 3, a bundle or the manifest is fetched at most three
    /// times.
    /// </summary>
    private const int MAX_RETRIES = 3;
    private const float RETRY_WAIT = 1.0f;
    /// <summary>
    /// Seconds, passed to the request as its timeout.
    /// </summary>
    private const int REQUEST_TIMEOUT = 60;
    /// <summary>
    /// Converts PRE_GAME_DOWNLOAD_CAPACITY (megabytes) to bytes, and planned bytes back to
    /// megabytes for the space error text.
    /// </summary>
    private const float BYTES_PER_MB = 1024f * 1024f;

    public readonly AssetDownloadStatus status = new AssetDownloadStatus();
    public bool done { get; private set; }
    public bool running { get; private set; }

    /// <summary>
    /// Bundle file name ("name" or "name.variant") to hash, as listed by the server.
    /// </summary>
    public readonly Dictionary<string, string> remoteHashes = new Dictionary<string, string>();
    /// <summary>
    /// Bundle file name to hash, for the bundles held in the downloaded folder.
    /// </summary>
    public readonly Dictionary<string, string> localHashes = new Dictionary<string, string>();
    /// <summary>
    /// Bundles left for the delayed pass.
    /// </summary>
    public readonly List<string> delayedBundles = new List<string>();

    private readonly BaseAssetConfig config;
    /// <summary>
    /// Filled only for manifest entries that carry a size; a bundle without one counts as 0 bytes
    /// when planning.
    /// </summary>
    private readonly Dictionary<string, long> remoteSizes = new Dictionary<string, long>();

    public AssetDownloader(BaseAssetConfig config)
    {
        this.config = config;
        status.Update(AssetDownloadStatus.Status.INITIALIZING);
    }

    private string DownloadedInfoPath {
        get { return Path.Combine(config.DOWNLOADED_BUNDLE_DIRECTORY, config.DOWNLOADED_BUNDLE_INFO_FILENAME); }
    }

    public string GetDownloadedBundlePath(string bundleFileName)
    {
        return Path.Combine(config.DOWNLOADED_BUNDLE_DIRECTORY, bundleFileName);
    }

    public static void ReportError(string error)
    {
        Logging.LogError("AssetDownloader: {0}", error);
        if (ERROR_REPORTER != null) {
            ERROR_REPORTER(error);
        }
    }

    /// <summary>
    /// Full pass: manifest, cleanup, then the required bundles and as many others as the pre-game
    /// capacity allows. requiredBundles are bundle names that must be present before the game.
    /// </summary>
    public IEnumerator Download(ICollection<string> requiredBundles)
    {
        running = true;
        done = false;
        delayedBundles.Clear();

        status.Update(AssetDownloadStatus.Status.INITIALIZING);
        // Gives the caller a frame to show INITIALIZING before any file or network work.
        yield return null;

        // Null also when the platform is not set or reading the configured addresses throws; local
        // files are then left untouched.
        string remoteDirectory = GetRemoteDirectory();
        if (remoteDirectory == null) {
            // No asset server in the settings: the game runs on what it ships with.
            Logging.LogWarning("AssetDownloader: no asset server is configured; no bundles are downloaded");
            Finish(AssetDownloadStatus.Status.SUCCESS);
            yield break;
        }

        status.Update(AssetDownloadStatus.Status.INDEXING_LOCAL_ASSETS);
        // Only entries whose files still exist are kept, so a deleted file shows up as needing a
        // download.
        LoadLocalIndex();
        yield return null;

        // Manifest
        string manifestUrl = $"{remoteDirectory}/{config.REMOTE_META_BUNDLE_HASH_FILE_NAME}";
        byte[] manifestData = null;
        // Stops at the first attempt that returns data; a failed attempt waits RETRY_WAIT seconds
        // before the loop checks again.
        for (int attempt = 0; attempt < MAX_RETRIES && manifestData == null; attempt++) {
            status.Update(attempt == 0 ? AssetDownloadStatus.Status.DOWNLOADING_MANIFEST : AssetDownloadStatus.Status.DOWNLOADING_MANIFEST_RETRY);
            var fetch = new Fetch(manifestUrl);
            // Points the status at this fetch's progress while keeping the step just set, so the
            // manifest download shows its own progress.
            status.Update(fetch.progress, status.status, null);
            while (!fetch.finished) {
                yield return null;
            }
            if (fetch.error == null) {
                manifestData = fetch.data;
            } else {
                ReportError($"manifest {manifestUrl}: {fetch.error}");
                yield return new WaitForSeconds(RETRY_WAIT);
            }
        }
        if (manifestData == null) {
            Finish(AssetDownloadStatus.Status.META_HASH_DOWNLOAD_ERROR, manifestUrl);
            yield break;
        }
        if (!ParseManifest(manifestData)) {
            Finish(AssetDownloadStatus.Status.META_HASH_DESERIALIZATION_ERROR);
            yield break;
        }

        // Drop what the server no longer lists
        status.Update(AssetDownloadStatus.Status.REMOVING_UNUSED_ASSETS);
        // Iterates a copy of the keys because entries are removed inside the loop.
        foreach (var bundle in localHashes.Keys.ToList()) {
            if (!remoteHashes.ContainsKey(bundle)) {
                TryDelete(GetDownloadedBundlePath(bundle));
                localHashes.Remove(bundle);
            }
        }
        // Saved right away so the info file stops listing the bundles just deleted.
        SaveLocalIndex();
        yield return null;

        // What is needed now and what can wait
        status.Update(AssetDownloadStatus.Status.CALCULATING_DOWNLOAD);
        // Every key here exists in remoteHashes, so NeedsDownload can index it directly.
        var needed = remoteHashes.Keys.Where(NeedsDownload).ToList();
        var now = new List<string>();
        float capacity = config.PRE_GAME_DOWNLOAD_CAPACITY * BYTES_PER_MB;
        float planned = 0;
        // Required bundles sort first so their sizes count toward capacity before optional ones
        // are weighed. Example with capacity 50 MB: required 30 MB (planned 30), optional 15 MB
        // (45, fits), optional 10 MB (55 > 50, delayed).
        foreach (var bundle in needed.OrderBy(b => IsRequired(b, requiredBundles) ? 0 : 1)) {
            long size = remoteSizes.TryGetValue(bundle, out size) ? size : 0;
            // Required bundles and the meta bundle always go in the immediate set, even past
            // capacity, and their size still adds to planned, which can push later optional
            // bundles into the delayed list.
            if (IsRequired(bundle, requiredBundles) || new AssetBundleNameAndVariant(bundle).name == config.META_BUNDLE_NAME || planned + size <= capacity) {
                now.Add(bundle);
                planned += size;
            } else {
                delayedBundles.Add(bundle);
            }
        }

        // Checks space only for the immediate set; delayed bundles are not counted.
        // BYPASS_EXCEPTION skips the check.
        if (!BYPASS_EXCEPTION && !HasFreeSpace((long)planned)) {
            Finish(AssetDownloadStatus.Status.SPACE_NEEDED_ERROR, string.Format("{0:F1} MB", planned / BYTES_PER_MB));
            yield break;
        }

        yield return DownloadBundles(remoteDirectory, now);
        // On success DownloadBundles leaves DOWNLOADING_BUNDLE; it ends with MOVE_ERROR or
        // DOWNLOAD_ERROR when a bundle runs out of attempts, and that status and bundle name are
        // kept as the final result.
        if (status.status != AssetDownloadStatus.Status.DOWNLOADING_BUNDLE) {
            // an error status was set while downloading
            Finish(status.status, status.details);
            yield break;
        }
        Finish(AssetDownloadStatus.Status.SUCCESS);
    }

    /// <summary>
    /// Downloads the bundles the full pass left for later.
    /// </summary>
    public IEnumerator DownloadDelayed()
    {
        if (delayedBundles.Count == 0) {
            yield break;
        }
        string remoteDirectory = GetRemoteDirectory();
        if (remoteDirectory == null) {
            yield break;
        }
        running = true;
        done = false;
        // Copied before clearing so a failure here starts the delayed list empty; failed delayed
        // bundles are not re-queued for another delayed pass.
        var bundles = new List<string>(delayedBundles);
        delayedBundles.Clear();
        yield return DownloadBundles(remoteDirectory, bundles);
        Finish(status.status == AssetDownloadStatus.Status.DOWNLOADING_BUNDLE ? AssetDownloadStatus.Status.SUCCESS : status.status, status.details);
    }

    /// <summary>
    /// Removes every downloaded bundle and the record of them.
    /// </summary>
    public void ClearCache()
    {
        status.Update(AssetDownloadStatus.Status.CLEARING_CACHE);
        try {
            if (Directory.Exists(config.DOWNLOADED_BUNDLE_DIRECTORY)) {
                // Recursive delete also removes the info file; remoteHashes and delayedBundles are
                // kept.
                Directory.Delete(config.DOWNLOADED_BUNDLE_DIRECTORY, true);
            }
        } catch (Exception e) {
            ReportError("clearing the cache failed: " + e.Message);
        }
        localHashes.Clear();
        // Reset so the owner can tell that a new pass is needed.
        done = false;
        status.Update(AssetDownloadStatus.Status.INITIALIZING);
    }

    private void Finish(AssetDownloadStatus.Status finalStatus, string details = null)
    {
        // Null progress clears the progress object from the final status.
        status.Update(null, finalStatus, details);
        running = false;
        done = true;
    }

    private string GetRemoteDirectory()
    {
        try {
            if (string.IsNullOrEmpty(config.ASSET_SERVER_URL) || BaseUtility.thePlatform == null) {
                return null;
            }
            return config.REMOTE_BUNDLE_DIRECTORY;
        } catch (Exception e) {
            Logging.LogWarning("AssetDownloader: asset server address unavailable: {0}", e.Message);
            return null;
        }
    }

    private static bool IsRequired(string bundleFileName, ICollection<string> requiredBundles)
    {
        if (requiredBundles == null) {
            return false;
        }
        // A required entry may name either the full file name ("name.variant") or just the bundle
        // name, so both forms are checked.
        return requiredBundles.Contains(bundleFileName) || requiredBundles.Contains(AssetBundleUtility.GetBundleNameFromBundleFileName(bundleFileName));
    }

    private bool NeedsDownload(string bundle)
    {
        string localHash;
        // A bundle is fetched again when it is missing from the local index or its recorded hash
        // differs from the server's.
        if (!localHashes.TryGetValue(bundle, out localHash) || localHash != remoteHashes[bundle]) {
            return true;
        }
        // Covers a file removed after the index was loaded.
        return !File.Exists(GetDownloadedBundlePath(bundle));
    }

    private bool ParseManifest(byte[] data)
    {
        // Cleared first so a failed parse leaves no entries from an earlier manifest.
        remoteHashes.Clear();
        remoteSizes.Clear();
        try {
            var json = JObject.Parse(System.Text.Encoding.UTF8.GetString(data));
            foreach (var property in json.Properties()) {
                // Each entry is either an object with "hash" and optional "size", or a plain hash
                // string. A size value that cannot convert to long throws and fails the whole
                // parse.
                if (property.Value.Type == JTokenType.Object) {
                    remoteHashes[property.Name] = (string)property.Value["hash"];
                    var size = property.Value["size"];
                    if (size != null) {
                        remoteSizes[property.Name] = (long)size;
                    }
                } else {
                    remoteHashes[property.Name] = (string)property.Value;
                }
            }
            // Runs after all entries are read, because choosing a variant needs the whole group.
            SelectVariants();
            return true;
        } catch (Exception e) {
            ReportError("manifest could not be read: " + e.Message);
            return false;
        }
    }

    /// <summary>
    /// Keeps one variant of each bundle the server lists in several: the first preferred variant,
    /// else the original one, else the plain bundle, else any variant that is not undesirable.
    /// </summary>
    private void SelectVariants()
    {
        var preferred = new List<string>();
        if (config.OVERRIDE_PREFERRED_BUNDLE_VARIANTS != null) {
            preferred.AddRange(config.OVERRIDE_PREFERRED_BUNDLE_VARIANTS);
        }
        // Both fallbacks come after any configured overrides, so overrides win when present.
        preferred.Add(config.ORIGINAL_BUNDLE_VARIANT_SUFFIX);
        // Null matches a file whose parsed variant is null, so the plain bundle is tried last
        // among the preferred choices.
        preferred.Add(null);
        var undesirable = config.OVERRIDE_UNDESIRABLE_BUNDLE_VARIANTS ?? new List<string>();

        // Groups a snapshot of the keys, so removing losers from remoteHashes below does not alter
        // the sequence being grouped.
        foreach (var group in remoteHashes.Keys.ToList().GroupBy(file => new AssetBundleNameAndVariant(file).name)) {
            var files = group.ToList();
            // A bundle listed once is kept whatever its variant, even an undesirable one.
            if (files.Count < 2) {
                continue;
            }
            string chosen = null;
            foreach (var variant in preferred) {
                chosen = files.FirstOrDefault(file => new AssetBundleNameAndVariant(file).variant == variant);
                if (chosen != null) {
                    break;
                }
            }
            if (chosen == null) {
                // When every variant is undesirable the first file in the group is kept anyway, so
                // each listed bundle keeps one entry.
                chosen = files.FirstOrDefault(file => !undesirable.Contains(new AssetBundleNameAndVariant(file).variant)) ?? files[0];
            }
            // Losing variants leave both maps, so they are neither downloaded nor kept locally;
            // cleanup then deletes any local copy.
            foreach (var file in files) {
                if (file != chosen) {
                    remoteHashes.Remove(file);
                    remoteSizes.Remove(file);
                }
            }
        }
    }

    private void LoadLocalIndex()
    {
        localHashes.Clear();
        try {
            if (File.Exists(DownloadedInfoPath)) {
                var saved = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(DownloadedInfoPath));
                if (saved != null) {
                    foreach (var kv in saved) {
                        if (File.Exists(GetDownloadedBundlePath(kv.Key))) {
                            localHashes[kv.Key] = kv.Value;
                        }
                    }
                }
            }
        } catch (Exception e) {
            ReportError("local bundle list could not be read: " + e.Message);
            // An unreadable index counts as empty, so every listed bundle is fetched again or
            // copied from the preloaded folder.
            localHashes.Clear();
        }
    }

    private void SaveLocalIndex()
    {
        // Keeps the current progress object and clears details while the status switches to the
        // save step; callers set DOWNLOADING_BUNDLE again afterwards.
        status.Update(status.download, AssetDownloadStatus.Status.UPDATING_LOCAL_ASSET_LIST, null);
        try {
            Directory.CreateDirectory(config.DOWNLOADED_BUNDLE_DIRECTORY);
            // Rewrites the whole map each time, so the file lists exactly the bundles stored so
            // far if the pass stops midway.
            File.WriteAllText(DownloadedInfoPath, JsonConvert.SerializeObject(localHashes));
        } catch (Exception e) {
            ReportError("local bundle list could not be written: " + e.Message);
        }
    }

    private bool HasFreeSpace(long bytes)
    {
        // Nothing planned (all bundles current) needs no drive lookup.
        if (bytes <= 0) {
            return true;
        }
        try {
            Directory.CreateDirectory(config.DOWNLOADED_BUNDLE_DIRECTORY);
            var drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(config.DOWNLOADED_BUNDLE_DIRECTORY)));
            // Requires strictly more free space than planned; equal space counts as not enough.
            return drive.AvailableFreeSpace > bytes;
        } catch (Exception) {
            // unknown: let the download try
            return true;
        }
    }

    private static void TryDelete(string path)
    {
        try {
            if (File.Exists(path)) {
                File.Delete(path);
            }
        } catch (Exception e) {
            ReportError($"could not remove {path}: {e.Message}");
        }
    }

    private IEnumerator DownloadBundles(string remoteDirectory, List<string> bundles)
    {
        var inProgress = new Dictionary<AssetBundleNameAndVariant, float>();
        var progress = new ConcurrentDownloadProgress(inProgress);
        progress.downloadsTotal = bundles.Count;
        status.Update(progress, AssetDownloadStatus.Status.DOWNLOADING_BUNDLE, null);
        Directory.CreateDirectory(config.DOWNLOADED_BUNDLE_DIRECTORY);

        // Failed bundles are enqueued again at the back, so other bundles start before a retry.
        var queue = new Queue<string>(bundles);
        var active = new Dictionary<string, Fetch>();
        var attempts = new Dictionary<string, int>();
        bool failed = false;

        // Ends when everything is stored or one bundle has failed all its attempts.
        while (!failed && (queue.Count > 0 || active.Count > 0)) {
            while (queue.Count > 0 && active.Count < MAX_CONCURRENT_DOWNLOADS) {
                var bundle = queue.Dequeue();
                // A preloaded file with a matching hash is copied and counted as done without a
                // request.
                if (CopyPreloaded(bundle)) {
                    progress.downloadsCompleted++;
                    continue;
                }
                var parts = new AssetBundleNameAndVariant(bundle);
                string url = config.GetRemoteBundlePath(parts.name, parts.variant);
                active[bundle] = new Fetch(url);
                // The progress object is built over this map, so each entry is the live fraction
                // of one running fetch.
                inProgress[parts] = 0f;
            }

            // Walks a copy because finished fetches are removed from active inside the loop.
            foreach (var entry in active.ToList()) {
                if (failed) {
                    break;
                }
                var bundle = entry.Key;
                var fetch = entry.Value;
                var parts = new AssetBundleNameAndVariant(bundle);
                if (!fetch.finished) {
                    inProgress[parts] = fetch.progress.progress;
                    continue;
                }
                active.Remove(bundle);
                inProgress.Remove(parts);

                // A transport error wins; Store runs only for a fetch without an error.
                string error = fetch.error ?? Store(bundle, fetch.data);
                if (error == null) {
                    progress.downloadsCompleted++;
                    // Saved after each bundle so stored bundles are recorded even if a later one
                    // fails.
                    SaveLocalIndex();
                    status.Update(progress, AssetDownloadStatus.Status.DOWNLOADING_BUNDLE, null);
                    continue;
                }
                ReportError($"bundle {bundle}: {error}");
                // Counts failures per bundle. With MAX_RETRIES 3: failures 1 and 2 re-queue,
                // failure 3 ends the pass.
                int tries = attempts.TryGetValue(bundle, out tries) ? tries + 1 : 1;
                attempts[bundle] = tries;
                if (tries < MAX_RETRIES) {
                    status.Update(progress, AssetDownloadStatus.Status.DOWNLOADING_BUNDLE_RETRY, bundle);
                    queue.Enqueue(bundle);
                } else {
                    // Store's move failures start with "move"; write failures, hash mismatches and
                    // HTTP errors map to DOWNLOAD_ERROR.
                    status.Update(progress, error.StartsWith("move") ? AssetDownloadStatus.Status.MOVE_ERROR : AssetDownloadStatus.Status.DOWNLOAD_ERROR, bundle);
                    failed = true;
                }
            }
            // Waits once per sweep when the last status set in it was the retry status, then
            // returns to DOWNLOADING_BUNDLE.
            if (!failed && status.status == AssetDownloadStatus.Status.DOWNLOADING_BUNDLE_RETRY) {
                status.Update(AssetDownloadStatus.Status.DOWNLOAD_ITERATION_RETRY_WAIT);
                yield return new WaitForSeconds(RETRY_WAIT);
                status.Update(progress, AssetDownloadStatus.Status.DOWNLOADING_BUNDLE, null);
            }
            yield return null;
        }
        // After a failure the other running fetches are aborted and their data is never stored.
        foreach (var fetch in active.Values) {
            fetch.Abort();
        }
    }

    /// <summary>
    /// Writes a downloaded bundle beside its final place, checks its hash and moves it in. Returns
    /// an error text, or null.
    /// </summary>
    private string Store(string bundle, byte[] data)
    {
        string target = GetDownloadedBundlePath(bundle);
        // The temp file sits in the same folder, so the move stays within one directory.
        string temp = target + config.DEFAULT_TEMP_FILE_SUFFIX;
        try {
            // A response without data writes an empty file; its hash then fails any valid MD5
            // check.
            File.WriteAllBytes(temp, data ?? new byte[0]);
        } catch (Exception e) {
            return "write failed: " + e.Message;
        }
        string expected = remoteHashes[bundle];
        string actual = AssetBundleUtility.GetBundleHash(temp);
        // The check runs only when the manifest hash is 32 hex digits; any other value is accepted
        // unchecked. The expected value is lowercased before comparison.
        if (!string.IsNullOrEmpty(expected) && IsMd5(expected) && expected.ToLower() != actual) {
            TryDelete(temp);
            return $"hash mismatch ({actual} instead of {expected})";
        }
        try {
            // File.Move fails when the target exists, so the old bundle is deleted first.
            if (File.Exists(target)) {
                File.Delete(target);
            }
            File.Move(temp, target);
        } catch (Exception e) {
            return "move failed: " + e.Message;
        }
        // Recorded only after the file is in its final place, so the index never names a
        // half-written bundle.
        localHashes[bundle] = expected;
        return null;
    }

    private bool CopyPreloaded(string bundle)
    {
        string preloaded = Path.Combine(config.PRELOADED_BUNDLE_DIRECTORY, bundle);
        if (!File.Exists(preloaded)) {
            return false;
        }
        string expected = remoteHashes[bundle];
        // Unlike Store, a preloaded file is used only with a non-empty expected hash that matches
        // exactly; otherwise the bundle is downloaded.
        if (string.IsNullOrEmpty(expected) || AssetBundleUtility.GetBundleHash(preloaded) != expected.ToLower()) {
            return false;
        }
        status.Update(status.download, AssetDownloadStatus.Status.COPYING_PRELOADED_BUNDLE, bundle);
        try {
            // Overwrites any stale file of the same name.
            File.Copy(preloaded, GetDownloadedBundlePath(bundle), true);
            localHashes[bundle] = expected;
            SaveLocalIndex();
            status.Update(status.download, AssetDownloadStatus.Status.DOWNLOADING_BUNDLE, null);
            return true;
        } catch (Exception e) {
            ReportError($"copy of preloaded {bundle} failed: {e.Message}");
            status.Update(status.download, AssetDownloadStatus.Status.DOWNLOADING_BUNDLE, null);
            return false;
        }
    }

    private static bool IsMd5(string hash)
    {
        // Exactly 32 hexadecimal characters in either case.
        return hash.Length == 32 && hash.All(Uri.IsHexDigit);
    }

    /// <summary>
    /// One GET request, finished when its callback has run.
    /// </summary>
    private class Fetch
    {
        public bool finished;
        public byte[] data;
        public string error;
        public readonly IDownloadProgress progress;
        private readonly HTTPRequest request;

        public Fetch(string url)
        {
            // OnFinished runs when the request ends; the owner polls finished instead of waiting
            // on the request.
            request = new HTTPRequest(new Uri(url), HTTPMethods.Get, OnFinished);
            request.Timeout = TimeSpan.FromSeconds(REQUEST_TIMEOUT);
            progress = new SingleDownloadProgress(request);
            // A Send that throws marks the fetch finished with that error, so the polling loop
            // handles it like a failed request.
            try {
                request.Send();
            } catch (Exception e) {
                error = e.Message;
                finished = true;
            }
        }

        public void Abort()
        {
            if (!finished) {
                request.Abort();
            }
        }

        private void OnFinished(HTTPRequest req, HTTPResponse response)
        {
            // Data is taken only from a finished request with a success status; otherwise the
            // error is the HTTP status code, or the request state name when no response came back.
            if (req.State == HTTPRequestStates.Finished && response != null && response.IsSuccess) {
                data = response.Data;
            } else if (response != null) {
                error = $"HTTP {response.StatusCode}";
            } else {
                error = req.State.ToString();
            }
            finished = true;
        }
    }
}
