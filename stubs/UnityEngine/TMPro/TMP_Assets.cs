// Stand-in for TextMesh Pro's assets and style types (TMP_FontAsset, TMP_ColorGradient, VertexGradient, FontStyles): plain data.
using System;
using UnityEngine;

namespace TMPro
{
	[Flags]
	public enum FontStyles
	{
		Normal = 0x0,
		Bold = 0x1,
		Italic = 0x2,
		Underline = 0x4,
		LowerCase = 0x8,
		UpperCase = 0x10,
		SmallCaps = 0x20,
		Strikethrough = 0x40,
		Superscript = 0x80,
		Subscript = 0x100,
		Highlight = 0x200
	}

	/// <summary>
	/// Unlike TextMesh Pro's font asset, this one holds only a material, with no glyph, character
	/// or face data.
	/// </summary>
	public class TMP_FontAsset : ScriptableObject
	{
		public Material material;
	}

	/// <summary>A shared colour gradient preset (four corner colours).</summary>
	public class TMP_ColorGradient : ScriptableObject
	{
		public Color topLeft = Color.white;
		public Color topRight = Color.white;
		public Color bottomLeft = Color.white;
		public Color bottomRight = Color.white;
	}

	[Serializable]
	public struct VertexGradient
	{
		public Color topLeft;
		public Color topRight;
		public Color bottomLeft;
		public Color bottomRight;

		public VertexGradient(Color color)
		{
			topLeft = color;
			topRight = color;
			bottomLeft = color;
			bottomRight = color;
		}

		public VertexGradient(Color color0, Color color1, Color color2, Color color3)
		{
			topLeft = color0;
			topRight = color1;
			bottomLeft = color2;
			bottomRight = color3;
		}
	}
}
