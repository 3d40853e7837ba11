// Stand-in for Unity's TextGenerator and TextGenerationSettings: text size estimated from character counts, nothing is rasterised.
namespace UnityEngine
{
	public struct TextGenerationSettings
	{
		public int fontSize;
		public bool richText;
		public Vector2 generationExtents;
	}

	public class TextGenerator
	{
		/// <summary>Wraps at generationExtents.x as Unity's wrapping text does.</summary>
		public float GetPreferredHeight(string str, TextGenerationSettings settings)
		{
			return TextMetrics.Measure(str, settings.fontSize, settings.generationExtents.x, settings.richText).y;
		}
	}

	/// <summary>
	/// Fixed-pitch estimate shared by the text stand-ins: every character is half the font size wide and a line is
	/// 1.2 font sizes high (times the line spacing). Rich text tags take no room. A positive maxWidth wraps at spaces.
	/// </summary>
	internal static class TextMetrics
	{
		public const float CharWidthFactor = 0.5f;
		public const float LineHeightFactor = 1.2f;

		public struct Glyph
		{
			public int line;
			public int column;
			public bool isTag;
		}

		public static float CharWidth(float fontSize)
		{
			return fontSize * CharWidthFactor;
		}

		public static float LineHeight(float fontSize)
		{
			return fontSize * LineHeightFactor;
		}

		/// <summary>Line and column of every character of the raw text (tags included, placed where the next character goes).</summary>
		public static Glyph[] Layout(string text, float fontSize, float maxWidth, bool richText, out int lines, out int widest)
		{
			text = text ?? string.Empty;
			Glyph[] glyphs = new Glyph[text.Length];
			float charWidth = CharWidth(fontSize);
			int maxChars = (maxWidth > 0f && charWidth > 0f) ? Mathf.Max(1, (int)(maxWidth / charWidth)) : int.MaxValue;
			int line = 0;
			int column = 0;
			int lastSpace = -1;
			bool any = false;
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				int close = (richText && c == '<') ? text.IndexOf('>', i + 1) : -1;
				if (close > i)
				{
					for (int j = i; j <= close; j++)
					{
						glyphs[j] = new Glyph { line = line, column = column, isTag = true };
					}
					i = close;
					continue;
				}
				any = true;
				if (c == '\n')
				{
					glyphs[i] = new Glyph { line = line, column = column };
					line++;
					column = 0;
					lastSpace = -1;
					continue;
				}
				if (column >= maxChars && c != ' ')
				{
					line++;
					column = 0;
					if (lastSpace >= 0)
					{
						// Word wrap: the characters after the last space move down with the current word.
						for (int j = lastSpace + 1; j < i; j++)
						{
							glyphs[j].line = line;
							glyphs[j].column = column;
							if (!glyphs[j].isTag) column++;
						}
					}
					lastSpace = -1;
				}
				glyphs[i] = new Glyph { line = line, column = column };
				column++;
				if (c == ' ') lastSpace = i;
			}
			widest = 0;
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (!glyphs[i].isTag && c != ' ' && c != '\n') widest = Mathf.Max(widest, glyphs[i].column + 1);
			}
			lines = any ? line + 1 : 0;
			return glyphs;
		}

		public static Vector2 Measure(string text, float fontSize, float maxWidth, bool richText)
		{
			int lines;
			int widest;
			Layout(text, fontSize, maxWidth, richText, out lines, out widest);
			return new Vector2(widest * CharWidth(fontSize), lines * LineHeight(fontSize));
		}
	}
}
