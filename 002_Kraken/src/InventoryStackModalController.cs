/*
 * Lets the player use several units of an owned inventory item at once, chosen with a slider.
 * Setup stores the delegate, item and formatter. OnShow sets the slider range from 1 up to a
 * maximum from GetMaximumItemCount, loads the icon, and renders the initial texts. Use closes
 * every modal and passes the slider value to the delegate.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using JALMELIO.Observation;
using JALMELIO.UI;
using JALMELIO.Utility;
using JALMELIO;

public class InventoryStackModalController : KrakenModalController, ISliderMenuActionSource {

	public Image icon;
	public TextMeshProUGUI nameText;

	public TextMeshProUGUI usedText;

	public TextMeshProUGUI requirementValue;
	public TextMeshProUGUI requirementMaxValue;

	public CustomSliderView sliderMenu;

	IInventoryItemActionDelegate actionDelegate;
	InventoryCounterUnit icu;
	InventoryItemController.InventoryValueFormatter formatter;

	string usedTextFormat = "{0}/{1}";  //2 of 8

	static InventoryItemController.InventoryValueFormatter defaultAmountFormatter = InventoryItemController.GetDefaultValueFormatter("x{0}");

	public void Use() {
		KrakenScreenController.Instance.HideModals();
		// The slider value is cast to int for the use count.
		actionDelegate.Use(icu, (int)sliderMenu.currentValue);
	}

	public override void Setup(params object[] args) {
		if (args.Length == 3) {
			actionDelegate = args[0] as IInventoryItemActionDelegate;
			icu = args[1] as InventoryCounterUnit;
			formatter = args[2] as InventoryItemController.InventoryValueFormatter;
		} else {
			Logging.LogError("inventory stack modal controller requires 3 specific arguments");
		}
	}

	public override void OnShow () {
		base.OnShow ();

		AssetStore.Instance.ClearQueriedAssets(gameObject);

		sliderMenu.SetActionSource(this);

		sliderMenu.minValue = 1;
		sliderMenu.maxValue = GetMaximumItemCount();

		nameText.text = icu.name;

		AssetStore.Instance.GetItemAssetAsync(gameObject, icu, OnItemAssetLoaded, true);

		// The slider starts at its minimum of 1, and the labels are then rendered once by hand.
		sliderMenu.currentValue = sliderMenu.minValue; 

		OnSliderValueChanged(sliderMenu.currentValue);
	}

	/// <summary>
	/// The maximum starts at the owned count. If the delegate's target value is positive and below
	/// what all owned units would give, the maximum is cut to the units needed, rounded up. For
	/// example, an owned count of 10, a unit value of 100 and a target of 300 give a maximum of 3.
	/// </summary>
	int GetMaximumItemCount() {
		var maxPerUse = Singleton<ItemStore>.Instance.GetOwnedCount(icu.id);

		var requiredUseValue = actionDelegate.TargetValue;
		if (requiredUseValue > 0 && requiredUseValue < icu.value * maxPerUse) {
			maxPerUse = Mathf.CeilToInt(requiredUseValue / icu.value);
		}

		return maxPerUse;
	}
		

	void OnItemAssetLoaded(Sprite loadedAsset) {
		icon.sprite = loadedAsset;
	}

	/// <summary>
	/// The count text reads as "current/max". The "/target" suffix appears only when a formatter
	/// was given and the target value is positive.
	/// </summary>
	public void OnSliderValueChanged(float value) {
		usedText.text = string.Format(usedTextFormat, KrakenUtility.FormatDouble(sliderMenu.currentValue, true, true), KrakenUtility.FormatDouble(sliderMenu.maxValue, true, true));
		if (formatter == null) {
			requirementValue.text = defaultAmountFormatter(sliderMenu.currentValue);
			requirementMaxValue.text = string.Empty;
		} else {
			requirementValue.text = formatter(icu.DisplayValue * sliderMenu.currentValue);

			var requiredUseValue = actionDelegate.TargetValue;
			if (requiredUseValue > 0) {
				requirementMaxValue.text = "/" + formatter(requiredUseValue);
			} else {
				requirementMaxValue.text = string.Empty;
			}
		}
	}
}
