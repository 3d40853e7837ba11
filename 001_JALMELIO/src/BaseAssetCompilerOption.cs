/// <summary>
/// Compile-time switches for bundle handling; all are off by default.
/// </summary>
public class BaseAssetCompilerOption
{
    //actual use of raw bundle by a given game is also controlled by whether or not the RawAssets folder directory exists in the project; not by this "option". 
    public static bool EDITOR_BUNDLE_RAW                                => false; 
    public static bool EDITOR_DOWNLOAD_BUNDLE                           => false; 
    public static bool EDITOR_DOWNLOAD_REMOTE_BUNDLE                    => false; 
    public static bool DEBUG_DOWNLOAD_REMOTE_TEST_BUNDLE                => false; 
    public static bool SUSPEND_BUNDLE                                   => false; 
    public static bool TRIM_BUNDLE_CALLER                               => false; 
    public static bool DONT_UNLOAD_BUNDLE                               => false;
}
