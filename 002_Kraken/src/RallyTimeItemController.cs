using UnityEngine.UI;
using UnityEngine;
using JALMELIO;
using JALMELIO.Utility;
using TMPro;

/// <summary>
/// One rally time option in the list.
/// </summary>
public class RallyTimeItemController : PoolableObject {

	public TextMeshProUGUI rallyTimeText;
	public TMP_ColorGradient rallyTimeTextSelectedColorGradient;
	public Image checkMark;

	/// <summary>
	/// Seconds.
	/// </summary>
	int rallyTime;     //expect in seconds
	RallyTimeModalController parent;

	bool isChecked;
	TMP_ColorGradient rallyTimeTextOriginalColorGradient;

	public int RallyTime {
		get { return rallyTime; }
	}

	public void Setup(int rallyTime, RallyTimeModalController parent) {

		this.rallyTime = rallyTime;
		this.parent = parent;
		isChecked = false;

		// The template gradient is saved once, before any Check changes it, so UnCheck can restore
		// it.
		if( rallyTimeTextOriginalColorGradient == null)
		rallyTimeTextOriginalColorGradient = rallyTimeText.colorGradientPreset;  // only do this once, because we need two default gradient to reflect other item when we switch
		rallyTimeText.text = KrakenUtility.FormatFullTimeSpan(rallyTime);
		UnCheck();
	}

	public void Check() {
		rallyTimeText.colorGradientPreset = rallyTimeTextSelectedColorGradient;
		checkMark.gameObject.SetActive(true);
		isChecked = true;
	}

	public void UnCheck() {
		rallyTimeText.colorGradientPreset = rallyTimeTextOriginalColorGradient;  //ever change color to orange, if this is the one, it return to default.
		checkMark.gameObject.SetActive(false);
		isChecked = false;
	}

	/// <summary>
	/// Clicking a checked item does nothing, so it can't be unchecked by itself; the parent handles
	/// the others.
	/// </summary>
	public void OnCheckMarkContainerClicked () {
		if (!isChecked) {
			Check();
			parent.OnRallyTimeItemChecked(this);   //call method in rallyTimeModalcontroller script
		}
	}
}
