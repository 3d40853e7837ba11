/*
 * Lets the player buy a chosen quantity of an inventory item with points. Setup stores the action
 * delegate, item and optional formatter. OnShow loads the icon, resets the quantity to 1, and
 * starts watching the points balance. Each balance update, increment or decrement re-renders the
 * cost, the balance and the amount text through OnValueChanged. Buy hands the amount to the
 * delegate, which hides the modal through the success callback. OnHide removes the balance
 * observation added by OnShow.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using JALMELIO.Observation;
using JALMELIO.UI;
using JALMELIO.Utility;
using JALMELIO;


public class InventoryPointsPurchaseModalController : KrakenModalController {

	public Image icon;
	public TextMeshProUGUI nameText;

	public TextMeshProUGUI pointsCostText;
	public TextMeshProUGUI pointsOwnedText;

	public Color costBelowOwnedColor;
	public Color costAboveOwnedColor;

	public TextMeshProUGUI requirementValue;

	public Button increaseSliderButton;
	public Button decreaseSliderButton;

	IInventoryItemActionDelegate actionDelegate;
	InventoryCounterUnit icu;
	InventoryItemController.InventoryValueFormatter formatter;

	int pointsOwned;
	/// <summary>
	/// The quantity to buy. The decrease button is disabled at 1, so the buttons keep it at 1 or
	/// more.
	/// </summary>
	int amount = 1;

	static InventoryItemController.InventoryValueFormatter defaultAmountFormatter = InventoryItemController.GetDefaultValueFormatter("x{0}");

	public void Buy() {
		actionDelegate.Buy(icu, amount, HideModalOnBuySuccess);
	}

	void HideModalOnBuySuccess() {
		KrakenScreenController.Instance.HideModal<InventoryPointsPurchaseModalController>();
	}

	/// <summary>
	/// The arguments are cast with as, so a wrong type becomes null instead of throwing. Any count
	/// other than 3 only logs an error.
	/// </summary>
	public override void Setup(params object[] args) {
		if (args.Length == 3) {
			actionDelegate = args[0] as IInventoryItemActionDelegate;
			icu = args[1] as InventoryCounterUnit;
			formatter = args[2] as InventoryItemController.InventoryValueFormatter;
		} else {
			Logging.LogError("inventory points purchase modal controller requires 3 specific arguments");
		}
	}

	public override void OnShow () {
		base.OnShow ();

		nameText.text = icu.name;

		// Earlier asset queries for this object are cleared first, so a late-loading icon from a
		// previous item cannot overwrite the new one.
		AssetStore.Instance.ClearQueriedAssets(gameObject);
		AssetStore.Instance.GetItemAssetAsync(gameObject, icu, OnItemAssetLoaded, true);

		amount = 1;

		Singleton<BankStore>.Instance.bankAccountAmounts.ObserveKey((int)BankStore.BankType.Points, OnBankAccountPointsUpdated);
		// The current balance is pushed through the update handler once, because the observer
		// fires only on later changes.
		OnBankAccountPointsUpdated(0, GetPointsOwned());
	}

	int GetPointsOwned() {
		Singleton<BankStore>.Instance.bankAccountAmounts.TryGetValue ((int)BankStore.BankType.Points, out pointsOwned);
		return pointsOwned;
	}

	public override void OnHide () {
		Singleton<BankStore>.Instance.bankAccountAmounts.RemoveObservationOnKey((int)BankStore.BankType.Points, OnBankAccountPointsUpdated);
		base.OnHide ();
	}

	void OnBankAccountPointsUpdated (int oldValue, int newValue) {
		pointsOwned = newValue;
		OnValueChanged (amount);
	}
		
	void OnItemAssetLoaded(Sprite loadedAsset) {
		icon.sprite = loadedAsset;
	}

	/// <summary>
	/// The float argument is ignored, and everything is derived from amount. For example, a
	/// pointsCost of 250 and an amount of 3 gives 750, which is shown in the below-owned colour
	/// when 750 is not more than pointsOwned.
	/// </summary>
	public void OnValueChanged(float value) {
		var pointsCost = icu.pointsCost * amount;

		pointsCostText.text = KrakenUtility.FormatDouble (pointsCost, true, true);
		pointsCostText.color = pointsCost <= pointsOwned ? costBelowOwnedColor : costAboveOwnedColor;
	
		pointsOwnedText.text = KrakenUtility.FormatDouble(pointsOwned, true, true);

		// Without a formatter the plain count is shown, such as "x3". With one, the item's display
		// value times the amount is formatted.
		if (formatter == null) {
			requirementValue.text = defaultAmountFormatter(amount);
		} else {
			requirementValue.text = formatter(icu.DisplayValue * amount);
		}

		decreaseSliderButton.interactable = (amount > 1);
	}


	public void OnIncrementClicked() {
		amount += 1;
		OnValueChanged(amount);
	}

	public void OnDecrementClicked() {
		amount -= 1;
		OnValueChanged(amount);
	}

}
