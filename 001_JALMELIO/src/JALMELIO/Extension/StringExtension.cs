using System.Collections.Generic;

namespace JALMELIO.Extension
{
    public static class StringExtension
    {
        /// <summary>
        /// Splits a string into pieces of at most length characters; the last piece holds the rest.
        /// An empty string gives no pieces.
        /// </summary>
        public static string[] Chop(this string value, int length)
        {
            var pieces = new List<string>();
            if (!string.IsNullOrEmpty(value) && length > 0)
            {
                for (int i = 0; i < value.Length; i += length)
                {
                    pieces.Add(value.Substring(i, System.Math.Min(length, value.Length - i)));
                }
            }
            return pieces.ToArray();
        }
    }
}
