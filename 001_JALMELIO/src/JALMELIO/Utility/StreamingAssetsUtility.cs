using System.IO;
using Newtonsoft.Json;

namespace JALMELIO.Utility
{
    /// <summary>
    /// Reads files shipped in the streaming assets folder.
    /// </summary>
    public static class StreamingAssetsUtility
    {
        /// <summary>
        /// The text of the file, or null when it does not exist.
        /// </summary>
        public static string GetStreamingAssetText(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return null;
            }
            return File.ReadAllText(path);
        }

        /// <summary>
        /// The file parsed as JSON; default when it does not exist. Malformed JSON throws.
        /// </summary>
        public static T GetJsonStreamingAsset<T>(string path)
        {
            var text = GetStreamingAssetText(path);
            if (text == null)
            {
                return default(T);
            }
            return JsonConvert.DeserializeObject<T>(text);
        }
    }
}
