// Stand-in for TextMesh Pro's TMP_Text and TextMeshProUGUI: keep the string and style; sizes and character positions come from a fixed-pitch estimate.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : MaskableGraphic
	{
		[SerializeField] protected string m_text = string.Empty;
		[SerializeField] protected TMP_FontAsset m_fontAsset;
		[SerializeField] protected Material m_sharedMaterial;
		[SerializeField] protected float m_fontSize = 36f;
		[SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
		[SerializeField] protected bool m_enableVertexGradient;
		[SerializeField] protected VertexGradient m_fontColorGradient = new VertexGradient(Color.white);
		[SerializeField] protected TMP_ColorGradient m_fontColorGradientPreset;
		[SerializeField] protected Color32 m_outlineColor = new Color32(0, 0, 0, 255);

		[System.NonSerialized] Material m_fontMaterialInstance;

		public virtual string text
		{
			get { return m_text; }
			set { m_text = value ?? string.Empty; }
		}

		public void SetText(string sourceText)
		{
			text = sourceText;
		}

		public float alpha
		{
			get { return color.a; }
			set
			{
				Color c = color;
				c.a = value;
				color = c;
			}
		}

		public TMP_FontAsset font
		{
			get { return m_fontAsset; }
			set { m_fontAsset = value; }
		}

		public float fontSize
		{
			get { return m_fontSize; }
			set { m_fontSize = value; }
		}

		public FontStyles fontStyle
		{
			get { return m_fontStyle; }
			set { m_fontStyle = value; }
		}

		/// <summary>The material shared with other labels using the same font (the font's own when none is set).</summary>
		public virtual Material fontSharedMaterial
		{
			get { return m_sharedMaterial != null ? m_sharedMaterial : (m_fontAsset != null ? m_fontAsset.material : null); }
			set
			{
				m_sharedMaterial = value;
				m_fontMaterialInstance = null;
			}
		}

		/// <summary>Reading it gives this label its own copy of the shared material, which it then uses, as TextMesh Pro does.</summary>
		public virtual Material fontMaterial
		{
			get
			{
				if (m_fontMaterialInstance == null)
				{
					Material shared = fontSharedMaterial;
					m_fontMaterialInstance = shared != null ? new Material(shared) : new Material(defaultMaterial);
					m_sharedMaterial = m_fontMaterialInstance;
				}
				return m_fontMaterialInstance;
			}
			set
			{
				m_sharedMaterial = value;
				m_fontMaterialInstance = null;
			}
		}

		public bool enableVertexGradient
		{
			get { return m_enableVertexGradient; }
			set { m_enableVertexGradient = value; }
		}

		public VertexGradient colorGradient
		{
			get { return m_fontColorGradient; }
			set { m_fontColorGradient = value; }
		}

		public TMP_ColorGradient colorGradientPreset
		{
			get { return m_fontColorGradientPreset; }
			set { m_fontColorGradientPreset = value; }
		}

		public Color32 outlineColor
		{
			get { return m_outlineColor; }
			set { m_outlineColor = value; }
		}

		// ---- Sizes: a fixed-pitch estimate of the laid-out text (rich text tags take no room) ----

		public Vector2 GetPreferredValues(float width, float height)
		{
			return GetPreferredValues(m_text, width, height);
		}

		/// <summary>Size of the given text wrapped at width (no wrap when width is 0 or less); height does not limit it.</summary>
		public Vector2 GetPreferredValues(string text, float width, float height)
		{
			return TextMetrics.Measure(text, m_fontSize, width, true);
		}

		/// <summary>
		/// Per-character positions of the current text laid out at the current width, one entry per character of the
		/// raw text (a rich text tag's characters sit where the next character goes); computed on each read.
		/// </summary>
		public TMP_TextInfo textInfo
		{
			get
			{
				int lines;
				int widest;
				RectTransform rt = rectTransform;
				float width = rt != null ? rt.rect.width : 0f;
				TextMetrics.Glyph[] glyphs = TextMetrics.Layout(m_text, m_fontSize, width, true, out lines, out widest);
				float charWidth = TextMetrics.CharWidth(m_fontSize);
				float lineHeight = TextMetrics.LineHeight(m_fontSize);
				TMP_TextInfo info = new TMP_TextInfo();
				info.characterInfo = new TMP_CharacterInfo[glyphs.Length];
				for (int i = 0; i < glyphs.Length; i++)
				{
					info.characterInfo[i] = new TMP_CharacterInfo
					{
						character = m_text[i],
						index = i,
						topLeft = new Vector3(glyphs[i].column * charWidth, -glyphs[i].line * lineHeight, 0f)
					};
				}
				return info;
			}
		}
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}
}
