/*
 * Styles a single pooled text row for prerequisite lists: a plain header look by default, or a
 * larger met or unmet look when a met state is given.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using JALMELIO;

public class PrerequisiteTextDisplay : MonoBehaviour
{
	[Space]
	public float baseHeight = 30.0f;
	public float specialHeight = 47.0f;

	public TextMeshProUGUI textView;
	public LayoutElement layoutElement;

	[Space]
	public Color baseColor;
	public Color metColor;
	public Color unmetColor;

	[Space]
	public TMP_FontAsset baseFont;
	public float baseFontSize;
	public TMP_FontAsset specialFont;
	public float specialFontSize;

	/// <summary>
	/// Passing null selects the base style, while any value selects the special font and height and
	/// picks the met or unmet color. Font sizes are truncated to whole numbers, so 14.7 becomes 14.
	/// Min and preferred height are set together so the layout keeps the row at exactly that
	/// height.
	/// </summary>
	public void Setup(string content, bool? overallMet = null)
	{
		textView.text = content;
		textView.fontStyle = FontStyles.Normal;

		if (overallMet.HasValue)
		{
			textView.color = overallMet.Value ? metColor : unmetColor;
			textView.font = specialFont;
			textView.fontSize = (int) specialFontSize;
			layoutElement.minHeight = layoutElement.preferredHeight = specialHeight;
		}
		else
		{
			textView.color = baseColor;
			textView.font = baseFont;
			textView.fontSize = (int) baseFontSize;
			layoutElement.minHeight = layoutElement.preferredHeight = baseHeight;
		}
	}
}
