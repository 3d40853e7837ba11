/*
 * Stat list row that only shows a title, written to the TextMeshPro field when one is assigned and
 * otherwise to the legacy Text field.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ListTitleDisplayItem : MonoBehaviour, IStatItem
{
	public Text text;

	public TMP_Text tmpText;

	public void SetTitle(string title)
	{
		if (tmpText != null)
		{
			tmpText.text = title;
		}
		else if (text != null)
		{
			text.text = title;
		}
	}

	public void SetupDatum(IStatDatum statDatum)
	{
		SetTitle(statDatum.DisplayName);
	}

	public void Clean()
	{
	}
}
