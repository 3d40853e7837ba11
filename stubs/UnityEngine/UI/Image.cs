// Stand-in for Unity's UI Image: keeps sprite, type and fill amount; nothing is drawn.
namespace UnityEngine.UI
{
	public class Image : MaskableGraphic
	{
		public enum Type
		{
			Simple = 0,
			Sliced = 1,
			Tiled = 2,
			Filled = 3
		}

		[SerializeField] Sprite m_Sprite;
		[SerializeField] Type m_Type = Type.Simple;
		[SerializeField] float m_FillAmount = 1f;

		[System.NonSerialized] Sprite m_OverrideSprite;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set { m_Sprite = value; }
		}

		/// <summary>Shown instead of sprite while set; reads back the sprite when none is set.</summary>
		public Sprite overrideSprite
		{
			get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; }
			set { m_OverrideSprite = value; }
		}

		/// <summary>True when the shown sprite has a nine-slice border.</summary>
		public bool hasBorder
		{
			get
			{
				Sprite shown = overrideSprite;
				return shown != null && shown.border.sqrMagnitude > 0f;
			}
		}

		public Type type
		{
			get { return m_Type; }
			set { m_Type = value; }
		}

		/// <summary>Kept between 0 and 1, as Unity does.</summary>
		public float fillAmount
		{
			get { return m_FillAmount; }
			set { m_FillAmount = Mathf.Clamp01(value); }
		}
	}
}
