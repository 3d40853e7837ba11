/*
 * Builds an opaque Color from the low 24 bits of a 0xRRGGBB integer, so 0xFF8000 gives (1, about
 * 0.502, 0, 1).
 */
using UnityEngine;

namespace JALMELIO.Utility
{
	public static class ColorUtility
	{
		public static Color CreateFromRGBInt(int color)
		{
			float r = ((color >> 16) & 0xFF) / 255.0f;
			float g = ((color >> 8) & 0xFF) / 255.0f;
			float b = ((color >> 0) & 0xFF) / 255.0f;
			return new Color(r, g, b, 1);
		}
	}
}
