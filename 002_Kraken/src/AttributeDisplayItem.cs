/*
 * Fills one attribute row in a stat table: a name, an icon and one or two value labels, laid out
 * by a display style. SetAttribute looks up the attribute's render options and fills the name and
 * icon. It then picks a style case; each case calls SetupDisplay to format a value into the left
 * or right label and Colorize to colour it. After the switch it shows or hides the labels and
 * copies the left label's font onto the right one. Every label has a TextMeshPro field and a
 * legacy Text field, and the TextMeshPro one is used whenever it is assigned. SetAttributeOverride
 * shows fixed text instead, and SetupDatum fills the row from an IStatDatum.
 */
using UnityEngine;
using UnityEngine.UI;
using Tacticsoft;
using TMPro;

/// <summary>
/// Implements IStatItem, so a table can also fill the row through SetupDatum and release it through
/// Clean.
/// </summary>
public class AttributeDisplayItem : MonoBehaviour, IStatItem {
	private enum Side { LEFT, RIGHT };

	[Header ("Table Components")]
	public Image backgroundColor;

	[Header ("Attribute Description")]
	public Image attributeIcon;
	public Text attributeName;
	public TMP_Text tmpAttributeName;

	[Header ("Value Rendering")]
	public Text leftValue;
	public TMP_Text tmpLeftValue;
	public Image comparisonIcon;
	public Text rightValue;
	public TMP_Text tmpRightValue;

	[Header ("Required Resources")]
	public Sprite changeIcon;
	public Sprite upgradeIcon;
	public Sprite defaultAttributeIcon;

	[Space]
	public string zeroReplacementString;

	[Space]
	public Color positiveColor;
	public Color neutralColor;
	public Color negativeColor;

	bool _displayDifference;
	/// <summary>
	/// When set, the right label in COMPARISON, UPGRADE and DOWNGRADE shows a signed delta instead
	/// of the target. It also makes a drop to a zero target colour as negative instead of neutral.
	/// </summary>
	public bool DisplayDifference {
		get { return _displayDifference; }
		set { _displayDifference = value; }
	}

	bool _displayBonus;
	/// <summary>
	/// Read only by the CURRENT style. There it is passed as the difference flag with a baseline of
	/// 0, so the value gets a leading sign.
	/// </summary>
	public bool DisplayBonus {
		get { return _displayBonus; }
		set { _displayBonus = value; }
	}

	private Quaternion normalOrientation = Quaternion.identity;
	private Quaternion upsidedownOrientation = Quaternion.Euler (new Vector3 (0f, 0f, 180f));

	public void SetAttribute (AttributeDisplay.DisplayStyle style, string attribute,
		float current, float target, AttributeStringContainer attributeStrings, bool highlightRow = false) {
		AttributeRenderOptions attributeRenderOptions = attributeStrings.GetAttributeRenderOptions (attribute);

		if (tmpAttributeName != null) {
			tmpAttributeName.text = attributeRenderOptions.name;
		} else if (attributeName != null) {
			attributeName.text = attributeRenderOptions.name;
		}

		if (attributeIcon != null) {
			attributeIcon.sprite = attributeRenderOptions.icon;
			// Falls back to defaultAttributeIcon when the render options have no icon.
			attributeIcon.sprite = attributeIcon.sprite != null ? attributeIcon.sprite : defaultAttributeIcon;
		}

		if (backgroundColor != null) {
			backgroundColor.enabled = highlightRow;
		}

		// Defaults: left label hidden, right label shown. Styles that need both labels set
		// activeLeftValue to true.
		bool activeLeftValue = false;
		bool activeRightValue = true;
		bool extendsCostSpace = true;

		switch (style) {
		case AttributeDisplay.DisplayStyle.CURRENT:
			if (comparisonIcon != null) {
				comparisonIcon.gameObject.SetActive (false);
				comparisonIcon.transform.localRotation = normalOrientation;
			}
			// With a baseline of 0 and DisplayBonus set, the difference equals the value itself,
			// so 5 renders as "+5".
			SetupDisplay (Side.RIGHT, DisplayBonus, attribute, 0f, current, attributeStrings);
			Colorize (Side.RIGHT, neutralColor);
			break;
		case AttributeDisplay.DisplayStyle.DISPLAY:
			if (comparisonIcon != null) {
				comparisonIcon.gameObject.SetActive (false);
				comparisonIcon.transform.localRotation = normalOrientation;
			}
			SetupDisplay (Side.RIGHT, false, attribute, 0f, target, attributeStrings);
			// A baseline of 0 makes a positive target colour as positive. A zero target colours as
			// neutral unless DisplayDifference is set, and a negative target colours as negative.
			Colorize (Side.RIGHT, 0f, target);
			break;
		case AttributeDisplay.DisplayStyle.COMPARISON:
			if (comparisonIcon != null) {
				comparisonIcon.gameObject.SetActive (true);
				comparisonIcon.transform.localRotation = normalOrientation;
				comparisonIcon.sprite = changeIcon;
			}
			SetupDisplay (Side.LEFT, false, attribute, 0f, current, attributeStrings);
			Colorize (Side.LEFT, neutralColor);
			extendsCostSpace = true;
			// Example: current 10 and target 14 with DisplayDifference give "+4" in the positive
			// colour; without it the label shows the formatted 14.
			SetupDisplay (Side.RIGHT, DisplayDifference, attribute, current, target, attributeStrings);
			Colorize (Side.RIGHT, current, target);
			break;
		case AttributeDisplay.DisplayStyle.UPGRADE:
			if (comparisonIcon != null) {
				comparisonIcon.gameObject.SetActive (false);
				comparisonIcon.transform.localRotation = normalOrientation;
			}
			activeLeftValue = true;
			SetupDisplay (Side.LEFT, false, attribute, 0f, current, attributeStrings);
			Colorize (Side.LEFT, neutralColor);
			SetupDisplay (Side.RIGHT, DisplayDifference, attribute, current, target, attributeStrings);
			Colorize (Side.RIGHT, current, target);
			break;
		case AttributeDisplay.DisplayStyle.DOWNGRADE:
			if (comparisonIcon != null) {
				comparisonIcon.gameObject.SetActive (false);
				comparisonIcon.transform.localRotation = normalOrientation;
			}
			activeLeftValue = true;
			SetupDisplay (Side.LEFT, false, attribute, 0f, current, attributeStrings);
			Colorize (Side.LEFT, neutralColor);
			SetupDisplay (Side.RIGHT, DisplayDifference, attribute, current, target, attributeStrings);
			Colorize (Side.RIGHT, current, target);
			break;
		case AttributeDisplay.DisplayStyle.MAXED:
			if (comparisonIcon != null) {
				comparisonIcon.gameObject.SetActive (false);
			}
			// The right label keeps its own font here, and instead of a formatted value it gets
			// the literal "MAX" in the positive colour.
			extendsCostSpace = false;
			activeLeftValue = true;
			SetupDisplay (Side.LEFT, false, attribute, 0f, current, attributeStrings);
			Colorize (Side.LEFT, neutralColor);
			Colorize (Side.RIGHT, positiveColor);
			if (tmpRightValue != null) {
				tmpRightValue.text = "MAX";
			} else if (rightValue != null) {
				rightValue.text = "MAX";
			}
			break;
		}

		// Visibility is applied after the switch. When both label variants are assigned, only the
		// TextMeshPro one is toggled.
		if (tmpLeftValue != null) {
			tmpLeftValue.gameObject.SetActive (activeLeftValue);
		} else if (leftValue != null) {
			leftValue.gameObject.SetActive (activeLeftValue);
		}

		if (tmpRightValue != null) {
			tmpRightValue.gameObject.SetActive (activeRightValue);
		} else if (rightValue != null) {
			rightValue.gameObject.SetActive (activeRightValue);
		}

		// The right label takes the left label's font and size in every style except MAXED.
		if (extendsCostSpace && tmpLeftValue != null && tmpRightValue != null) {
			tmpRightValue.font = tmpLeftValue.font;
			tmpRightValue.fontSize = tmpLeftValue.fontSize;
		} else if (extendsCostSpace && leftValue != null && rightValue != null) {
			rightValue.font = leftValue.font;
			rightValue.fontSize = leftValue.fontSize;
		}
	}

	/// <summary>
	/// Shows overrideText on the right label in the positive colour and hides the left label and
	/// the comparison icon. No values are formatted or compared.
	/// </summary>
	public void SetAttributeOverride (AttributeDisplay.DisplayStyle style, string attribute, string overrideText, AttributeStringContainer attributeStrings, bool highlightRow = false) {
		AttributeRenderOptions attributeRenderOptions = attributeStrings.GetAttributeRenderOptions (attribute);

		if (tmpAttributeName != null) {
			tmpAttributeName.text = attributeRenderOptions.name;
		} else if (attributeName != null) {
			attributeName.text = attributeRenderOptions.name;
		}

		if (attributeIcon != null) {
			attributeIcon.sprite = attributeRenderOptions.icon;
			attributeIcon.sprite = attributeIcon.sprite != null ? attributeIcon.sprite : defaultAttributeIcon;
		}

		backgroundColor.enabled = highlightRow;
		comparisonIcon.gameObject.SetActive (false);

		if (tmpLeftValue != null) {
			tmpLeftValue.gameObject.SetActive (false);
		} else if (leftValue != null) {
			leftValue.gameObject.SetActive (false);
		}


		if (tmpRightValue != null) {
			tmpRightValue.gameObject.SetActive (true);
			tmpRightValue.text = overrideText;
			tmpRightValue.color = positiveColor;
		} else if (rightValue != null) {
			rightValue.gameObject.SetActive (true);
			rightValue.text = overrideText;
			rightValue.color = positiveColor;
		}
	}

	/// <summary>
	/// Builds the text for one side and writes it to that side's label. It does not change colour
	/// or visibility.
	/// </summary>
	private void SetupDisplay (Side side, bool displayDifference, string attribute, float current, float target,
		AttributeStringContainer attributeStrings) {
		AttributeRenderOptions attributeRenderOptions = attributeStrings.GetAttributeRenderOptions (attribute);

		// Get the string to display
		string value = null;
		if (displayDifference) {
			float diff = target - current;
			// The sign comes from the raw difference, and the display rule formats only its
			// magnitude. Example: current 10 and target 7 give "-" followed by the formatted 3. A
			// zero difference gets "+".
			string formatString = diff < 0f ? "-{0}" : "+{0}";
			value = string.Format (formatString,
				AttributeRenderOptionsExtensions.ApplyDisplayRule (attributeRenderOptions, Mathf.Abs (diff)));
		} else {
			// The replacement applies only when the target is exactly 0f.
			value = target == 0f && !string.IsNullOrEmpty (zeroReplacementString) ?
				zeroReplacementString :
				AttributeRenderOptionsExtensions.ApplyDisplayRule (attributeRenderOptions, target);
		}

		// Apply the value
		if (side == Side.LEFT) {
			if (tmpLeftValue != null) {
				tmpLeftValue.text = value;
			} else if (leftValue != null) {
				leftValue.text = value;
			}
		} else {
			if (tmpRightValue != null) {
				tmpRightValue.text = value;
			} else if (rightValue != null) {
				rightValue.text = value;
			}
		}
	}

	/// <summary>
	/// &amp;&amp; binds tighter than ||, so the neutral case is "equal" or "zero target without
	/// difference display". Example: current 5 and target 0 give neutral normally, and negative
	/// when DisplayDifference is set.
	/// </summary>
	private void Colorize (Side side, float current, float target) {
		Color color;
		if (target > current) {
			color = positiveColor;
		} else if (target == current || target == 0f && !DisplayDifference) {
			color = neutralColor;
		} else {
			color = negativeColor;
		}

		Colorize (side, color);
	}

	private void Colorize (Side side, Color color) {
		if (side == Side.LEFT) {
			if (tmpLeftValue != null) {
				tmpLeftValue.color = color;
			} else if (leftValue != null) {
				leftValue.color = color;
			}
		} else {
			if (tmpRightValue != null) {
				tmpRightValue.color = color;
			} else if (rightValue != null) {
				rightValue.color = color;
			}
		}
	}

	/// <summary>
	/// Nothing to release for this item.
	/// </summary>
	public void Clean () {}

	/// <summary>
	/// Writes the datum's historic value to the right label and its display name to the name label.
	/// The icon, the left label and the colours are left unchanged.
	/// </summary>
	public void SetupDatum (IStatDatum statDatum) {
		if (tmpRightValue != null) {
			tmpRightValue.text = statDatum.HistoricValue;
		} else if (rightValue != null) {
			rightValue.text = statDatum.HistoricValue;
		}

		if (tmpAttributeName != null) {
			tmpAttributeName.text = statDatum.DisplayName;
		} else if (attributeName != null) {
			attributeName.text = statDatum.DisplayName;
		}
	}
}
