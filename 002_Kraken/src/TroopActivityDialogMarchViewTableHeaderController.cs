/*
 * Table header cell; Setup copies the given string into its label.
 */
using UnityEngine;
using UnityEngine.UI;

public class TroopActivityDialogMarchViewTableHeaderController : Tacticsoft.TableViewCell
{
    public TMPro.TextMeshProUGUI label;

    public void Setup(string label) {
        this.label.text = label;
    }
}
