/*
 * Shows one stat row as a title and a value, formatting the number and choosing a colour by the
 * value type.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProfileDialogStatItemController : MonoBehaviour
{
    public Text title;
    public Text value;

    public enum ValueType
    {
        ABSOLUTE = 0,
        POSITIVE_PERCENT = 1,
        RATE_PER_SECONDS = 2,
    }

	/// <summary>
	/// Examples: ABSOLUTE 1234.6 gives "1,235"; POSITIVE_PERCENT 12.5 gives "+12.5%" unrounded;
	/// RATE_PER_SECONDS 3.4 gives "3/s".
	/// </summary>
	public void Setup(string title, float value, ValueType valueType)
	{
	    var assetContainer = AssetContainerController.Instance.colorAsset;
        this.title.text = title;
	    this.title.color = assetContainer.statNameText;
	    if (valueType == ValueType.ABSOLUTE)
	    {
	        this.value.text = string.Format("{0:n0}", value);
	        this.value.color = assetContainer.statValueAbsoluteText;
	    }
	    else if (valueType == ValueType.POSITIVE_PERCENT)
	    {
	        this.value.text = string.Format("+{0}%", value);
	        this.value.color = assetContainer.statValueBonusText;
	    }
	    else if (valueType == ValueType.RATE_PER_SECONDS)
	    {
	        this.value.text = string.Format("{0:n0}/s", value);
	        this.value.color = assetContainer.statValueBonusText;
	    }
	}
}
