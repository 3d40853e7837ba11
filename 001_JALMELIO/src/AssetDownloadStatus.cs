/*
 * Describes the state of an asset bundle download for observers. AssetDownloadStatus holds the
 * current Status code, an optional progress source and a detail string, and Update replaces all
 * three together. Progress comes from an IDownloadProgress. ConcurrentDownloadProgress combines
 * finished and partly finished bundles from a dictionary it shares with its creator.
 * SingleDownloadProgress reads the byte counts of one BestHTTP request. AssetBundleNameAndVariant
 * is a value-equal key of bundle name and variant, used to index the in-progress dictionary.
 */
using System.Linq;

public class AssetDownloadStatus
{
    public enum Status
    {
        //normal statuses
        INITIALIZING,
        INDEXING_LOCAL_ASSETS,
        UPDATING_LOCAL_ASSET_LIST,
        REMOVING_UNUSED_ASSETS,
        CALCULATING_DOWNLOAD,
        DOWNLOADING_MANIFEST,
        DOWNLOADING_MANIFEST_RETRY,
        COPYING_PRELOADED_BUNDLE,
        DOWNLOADING_BUNDLE,
        DOWNLOADING_BUNDLE_RETRY,
        SUCCESS,
        CLEARING_CACHE,

        //error statuses
        META_HASH_DOWNLOAD_ERROR,
        META_HASH_DESERIALIZATION_ERROR,
        PLATFORM_HASH_ERROR,
        META_HASH_ERROR,
        MANIFEST_ERROR,
        COPY_ERROR,
        MOVE_ERROR,
        DOWNLOAD_ERROR,
        DOWNLOAD_ITERATION_RETRY_WAIT,
        SPACE_NEEDED_ERROR,
    }

    public IDownloadProgress download { get; private set; }
    public Status status { get; private set; }
    public string details { get; private set; }

    public AssetDownloadStatus() {
    }

    public void Update(IDownloadProgress download, Status status, string details)
    {
        this.download = download;
        this.status = status;
        this.details = details;
    }

    public void Update(Status status) {
        // Clears download and details to null, so a status-only update drops the previous progress
        // source and detail text.
        Update(null, status, null); 
    }
}

public class ConcurrentDownloadProgress: IDownloadProgress
{
    /// <summary>
    /// Held by reference, so entries the creator adds or updates are seen by progress without
    /// copying; downloadsCompleted and downloadsTotal are also set from outside.
    /// </summary>
    public System.Collections.Generic.Dictionary<AssetBundleNameAndVariant, float> downloadsInProgress;
    public int downloadsCompleted;
    public int downloadsTotal;

    public ConcurrentDownloadProgress(System.Collections.Generic.Dictionary<AssetBundleNameAndVariant, float> downloadsInProgress)
    {
        this.downloadsInProgress = downloadsInProgress;
    }

    public float progress {
        get{
            // Returns 0 until downloadsTotal is above zero, which also keeps the division from
            // running on zero.
            if (downloadsTotal > 0) {
                // Adds the in-progress values to the completed count before dividing. Example: 2
                // completed, entries 0.5 and 0.25, total 5 give (2 + 0.75) / 5 = 0.55.
                return (this.downloadsCompleted + downloadsInProgress.Values.Sum() ) / (float)this.downloadsTotal;
            }
            else {
                return 0f;
            }
        }
    }
}

public class SingleDownloadProgress: IDownloadProgress
{
    readonly BestHTTP.HTTPRequest request;

    public SingleDownloadProgress(BestHTTP.HTTPRequest request)
    {
        this.request = request;
    }

    public float progress {
        get{
            // While DownloadLength is 0 or less, progress reports 0. Example: 512 of 2048 bytes
            // gives 0.25.
            if (request.DownloadLength > 0) {
                return request.Downloaded / (float)request.DownloadLength;
            }
            else {
                return 0f;
            }
        }
    }
}

public class AssetBundleNameAndVariant
{
    public readonly string name;
    public readonly string variant;

    public AssetBundleNameAndVariant(string nameAndVariant) : this( AssetBundleUtility.GetBundleNameFromBundleFileName(nameAndVariant), AssetBundleUtility.GetBundleVariantFromBundleFileName(nameAndVariant) ) { }

    public AssetBundleNameAndVariant(string name, string variant)
    {
        this.name = name;
        this.variant = variant;
    }

    /// <summary>
    /// Equals compares name and variant with string equality; GetHashCode mixes the same two fields
    /// with null counted as 0, so equal keys hash alike in dictionaries.
    /// </summary>
    public override bool Equals(object obj) => obj is AssetBundleNameAndVariant && name == ((AssetBundleNameAndVariant)obj).name && variant == ((AssetBundleNameAndVariant)obj).variant;
    public override int GetHashCode() => unchecked((17 * 23 + (this.name?.GetHashCode() ?? 0)) * 23 + (this.variant?.GetHashCode() ?? 0));
    /// <summary>
    /// Example: name ui with variant hd gives ui.hd; a null variant gives just the name.
    /// </summary>
    public override string ToString() => this.variant != null ? $"{this.name}.{this.variant}" : this.name;

}
