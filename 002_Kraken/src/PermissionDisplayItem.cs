/*
 * Rank list row that writes the datum's display value to its text.
 */
using TMPro;
using UnityEngine;

public class PermissionDisplayItem : MonoBehaviour, IRankItem
{
	public TextMeshProUGUI name;

	public void Clean()
	{
	}

	public void SetupDatum(IRankDatum rankDatum)
	{
		name.text = rankDatum.DisplayValue;
	}
}
