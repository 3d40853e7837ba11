/*
 * Shows one rank entry's name and icon; Clean has nothing to reset because SetupDatum overwrites
 * both fields each time.
 */
using UnityEngine;
using UnityEngine.UI;
using JALMELIO;
using TMPro;

public class RankDisplayItem : MonoBehaviour, IRankItem
{
	public TextMeshProUGUI name;
	public Image display;

	public void Clean()
	{

	}

	public void SetupDatum(IRankDatum rankDatum)
	{
		name.text = rankDatum.DisplayName;
		display.sprite = rankDatum.DisplayIcon;
	}
}
