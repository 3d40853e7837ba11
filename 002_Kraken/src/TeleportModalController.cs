/*
 * Shows a single item, with its icon, description and owned quantity, and buttons to use it or buy
 * one with points. Setup resolves the item from the tech tree, so it must run before OnShow, which
 * reads item.id to observe that item's count and the points balance. Both updates re-evaluate the
 * buttons. Use and a successful Buy both invoke the same stored callback.
 */
using UnityEngine;
using UnityEngine.UI;
using JALMELIO.Observation;
using JALMELIO.Utility;
using Newtonsoft.Json.Linq;


public class TeleportModalController : KrakenModalController {

	public delegate void UseItemCallback();

	public Sprite teleportIcon;
	public Sprite shield8Icon;
	public Sprite shield24Icon;

	public Image icon;
	public Text titleText;
	public Text quantityText;
	public Text descriptionText;
	public ButtonStyleController useButton;
	public ButtonStyleController buyButton;
	public Text buyText;

	CounterUnit item;
	int quantity;

	UseItemCallback callback;

	/// <summary>
	/// Convert.ToInt32 accepts any boxed numeric type as the id. The callback is cast with as, so a
	/// wrong type leaves it null and the buttons then do nothing beyond their own work.
	/// </summary>
	public override void Setup(params object[] args) {
		if (args.Length != 2) {
			Logging.LogError("{0}: 2 parameters expected [(int) itemId, (UseItemCallback) callback], got {1}", Logging.GetLogPrefix(this), args.Length);
			return;
		}

		var itemId = System.Convert.ToInt32(args[0]);
		callback = args[1] as UseItemCallback;

		item = Singleton<TechTreeStore>.Instance.techTree.items[itemId];
		titleText.text = item.name;
		descriptionText.text = item.description;
		buyText.text = string.Format("{0:n0}", item.pointsCost);

		if (itemId == 1901000001) { // Teleport
			icon.sprite = teleportIcon;
		}
		else if (itemId == 2871) { // Shield Charge 8hr
			icon.sprite = shield8Icon;
		}
		else if (itemId == 2872) { // Shield Charge 24hr
			icon.sprite = shield24Icon;
		}
		else {
			icon.sprite = null;
		}

		// The item count is read from the store once, so the texts are correct before the
		// observers start.
		if (Singleton<ItemStore>.Instance.userItems.ContainsKey(itemId)) {
			OnUserItemUpdate(null, Singleton<ItemStore>.Instance.userItems[itemId]);
		}
		else {
			SetItemQuantity(0);
		}
	}

	public override void OnShow() {
		base.OnShow();
		Singleton<ItemStore>.Instance.userItems.ObserveKey(item.id, OnUserItemUpdate);
		Singleton<BankStore>.Instance.bankAccountAmounts.ObserveKey((int) BankStore.BankType.Points, OnPointsUpdate);
	}

	public override void OnHide() {
		Singleton<ItemStore>.Instance.userItems.RemoveObservationOnKey(item.id, OnUserItemUpdate);
		Singleton<BankStore>.Instance.bankAccountAmounts.RemoveObservationOnKey((int) BankStore.BankType.Points, OnPointsUpdate);
		base.OnHide();
	}

	public void OnUserItemUpdate(UserCounterUnit oldValue, UserCounterUnit newValue) {
		SetItemQuantity(newValue.count);
	}

	public void OnPointsUpdate(int oldValue, int newValue) {
		// The buy button is refreshed only while it matters: the modal is active, none are owned,
		// and the item has a price. The balance is read back from the store, not from newValue.
		if (gameObject.activeSelf && quantity <= 0 && item.pointsCost > 0) {
			buyButton.interactable = Singleton<BankStore>.Instance.bankAccountAmounts[(int)BankStore.BankType.Points] >= item.pointsCost;
		}
	}

	void SetItemQuantity(int quantity) {
		this.quantity = quantity;

		quantityText.text = string.Format("Quantity: {0}", quantity);
		useButton.interactable = quantity > 0;
		// Items with no points cost hide the buy button. It is enabled only when the points
		// balance covers the cost.
		buyButton.gameObject.SetActive(item.pointsCost > 0);
		buyButton.interactable = Singleton<BankStore>.Instance.bankAccountAmounts[(int)BankStore.BankType.Points] >= item.pointsCost;
	}

	public void OnUseButtonClicked() {
		if (callback != null) {
			callback();
		}
	}

	public void OnBuyButtonClicked () {
		if (item == null) {
			return;
		}

		ActivityIndicatorController.StartActivityIndicator(gameObject);
		// One unit is bought. On success the use callback runs straight away, and the activity
		// indicator covers the modal until the server replies.
		PointsManager.BuyItem(item.id, 1, (JObject data) => {
			ActivityIndicatorController.StopActivityIndicator(gameObject);
			if (callback != null) {
				callback();
			}
		}, KrakenUtility.GetDefaultFailureCallback(gameObject));
	}
}
