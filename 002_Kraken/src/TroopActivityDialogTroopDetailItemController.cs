/*
 * Shows one titled troop statistic: Setup writes the title and the formatted count in the asset
 * container's stat colors, and shows the background only when turnOnBackground is passed as true.
 */
using UnityEngine;
using UnityEngine.UI;

public class TroopActivityDialogTroopDetailItemController : MonoBehaviour
{
    public TMPro.TextMeshProUGUI titleText;
    public TMPro.TextMeshProUGUI valueText;

    public GameObject backgroundObject;

    public void Setup(string title, ulong value, bool turnOnBackground = false) {
        var colorAsset = SingletonBehaviour<AssetContainerController>.Instance.colorAsset;
        this.titleText.text = title;
        this.titleText.color = colorAsset.statNameText;

        this.valueText.text = KrakenUtility.FormatTroopCount(value);
        this.valueText.color = colorAsset.statValueAbsoluteText;

        backgroundObject.gameObject.SetActive(turnOnBackground);
    }
}
