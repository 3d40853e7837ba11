using UnityEngine;

namespace JALMELIO.Extension
{
    public static class ColorExtension
    {
        /// <summary>
        /// "RRGGBB" for rich text colour tags, with "AA" appended when the colour is not opaque.
        /// </summary>
        public static string ToHex(this Color color)
        {
            int r = Mathf.Clamp(Mathf.RoundToInt(color.r * 255f), 0, 255);
            int g = Mathf.Clamp(Mathf.RoundToInt(color.g * 255f), 0, 255);
            int b = Mathf.Clamp(Mathf.RoundToInt(color.b * 255f), 0, 255);
            int a = Mathf.Clamp(Mathf.RoundToInt(color.a * 255f), 0, 255);
            return a >= 255 ? string.Format("{0:X2}{1:X2}{2:X2}", r, g, b) : string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", r, g, b, a);
        }
    }
}
