/*
 * Tells the player they lack jewels or resources, and either links to the store or offers to buy
 * the missing resources. Setup picks the store type from its first argument and fills the content
 * from the items entry for that type. In resource mode, the shortfall against the displayed
 * resources is repriced whenever they change, and the modal hides itself once nothing is missing.
 * Hiding stops observing and resets the type and targets; the purchase and close buttons each take
 * their callback once before running it.
 */
using System;
using JALMELIO.Observation;
using JALMELIO.Utility;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class StoreModalController : KrakenModalController
{
    public enum StoreType
    {
        NONE,
        JEWEL,
        RESOURCE
    }

    [Serializable]
    public class StoreModalItem
    {
        public Sprite icon;
        public string titleText;
        public string messageText;
        public Color titleColor;
    }

	/// <summary>
	/// Set only by the resource setup; chooses between hiding everything and hiding only this modal
	/// on purchase.
	/// </summary>
	private bool hideMenusOnPurchase;
    public Text title;
    public Text message;
    public Image icon;
    public Button storeButton;
    public Button purchaseButton;
    public Text purchaseText;

    /// <summary>
    /// Entries are read by position: index 0 for the jewel modal and index 1 for the resource
    /// modal.
    /// </summary>
    public StoreModalItem[] items;

    private PurchaseButtonCallback purchaseCallback;
    private int purchasePrice;
    private PurchaseButtonCallback cancelCallback;

    private AbstractTimerTracker tracker;

    /// <summary>
    /// Target amounts for each resource; hiding resets them to -1.
    /// </summary>
    private int targetGoldAmount;
    private int targetFoodAmount;
    private int targetStoneAmount;
    private int targetVillagerAmount;

    private StoreType storeType;

    public override void Setup(params object[] args)
    {
        if (args.Length <= 0)
        {
            Logging.LogError("{0}: at least 1 parameter expected [(StoreType) storeType, ...], got {1}",
                Logging.GetLogPrefix(this), args.Length);
        }
        else
        {
            // Parsing the argument's text accepts either a StoreType value or its name; a name not
            // in the enum makes Enum.Parse throw.
            storeType = (StoreType)(Enum.Parse(typeof(StoreType), args[0].ToString()));

            switch (storeType)
            {
                case StoreType.JEWEL:
                    // The jewel modal takes no further arguments.
                    if (args.Length != 1)
                    {
                        Logging.LogError("{0}: 1 parameter expected [(StoreType) storeType], got {1}", Logging.GetLogPrefix(this), args.Length);
                    }
                    else
                    {
                        SetupJewelModal();
                    }
                    break;

                case StoreType.RESOURCE:
                    // The resource modal takes four integer targets, the hide-menus flag, and the
                    // success and failure callbacks, eight arguments in all.
                    if (args.Length != 8)
                    {
                        Logging.LogError("{0}: 8 parameters expected [(StoreType) storeType, (int) res1Amount, (int) res2Amount, (int) res3Amount, (int) res3Amount, (bool) hideMenusOnPurchase, (PurchaseButtonCallback) successCallback, (PurchaseButtonCallback) failureCallback], got {1}", Logging.GetLogPrefix(this), args.Length);
                    }
                    else
                    {
                        SetupResourcesModal(Convert.ToInt32(args[1]), Convert.ToInt32(args[2]), Convert.ToInt32(args[3]),
                            Convert.ToInt32(args[4]), Convert.ToBoolean(args[5]),
                            (PurchaseButtonCallback) args[6], (PurchaseButtonCallback) args[7]);
                    }
                    break;

                default:
                    // NONE and any other value log an error and leave the type as NONE, so
                    // resource updates are ignored.
                    Logging.LogError("{0}: Invalid StoreType value",
                        Logging.GetLogPrefix(this));
                    storeType = StoreType.NONE;
                    break;
            }            
        }
    }

	public override void OnShow()
	{
		base.OnShow();
		// Observing while shown lets the price follow resource changes; OnHide removes this
		// observation.
		ResourceStore.Instance.displayedResources.Observe(OnOwnedResourcesUpdate);
	}

	public override void OnHide()
	{
		ResourceStore.Instance.displayedResources.RemoveObservation(OnOwnedResourcesUpdate);

		storeType = StoreType.NONE;

		targetGoldAmount = -1;
		targetFoodAmount = -1;
		targetStoneAmount = -1;
		targetVillagerAmount = -1;

		base.OnHide();
	}

	private void OnOwnedResourcesUpdate()
	{
		if (storeType == StoreType.RESOURCE)
		{
			UpdatePurchaseResources();
		}
	}

	public void SetupJewelModal()
    {
        StoreModalItem i = items[0];

        title.text = i.titleText;
		title.color = i.titleColor;
        message.text = i.messageText;
        icon.sprite = i.icon;
        

        storeButton.gameObject.SetActive(true);
        purchaseButton.gameObject.SetActive(false);

        // The jewel modal shows only the store button, so no purchase callback is kept.
        purchaseCallback = null;
        AudioController.Instance.PlayNotificationLowJewel();
    }

    public void SetupResourcesModal(int res1Amount, int res2Amount, int res3Amount, int res4Amount, bool hideMenusOnPurchase, PurchaseButtonCallback successCallback, PurchaseButtonCallback failureCallback)
    {
		this.hideMenusOnPurchase = hideMenusOnPurchase;

        StoreModalItem i = items[1];

        title.text = i.titleText;
		title.color = i.titleColor;
        message.text = i.messageText;
        icon.sprite = i.icon;
        
        storeButton.gameObject.SetActive(false);
        purchaseButton.gameObject.SetActive(true);

        this.targetGoldAmount = res1Amount;
        this.targetFoodAmount = res2Amount;
        this.targetStoneAmount = res3Amount;
        this.targetVillagerAmount = res4Amount;

        this.purchaseCallback = successCallback;
        this.cancelCallback = failureCallback;

        // Pricing runs at once, so if the player already has enough, the modal hides during setup.
        UpdatePurchaseResources();
        AudioController.Instance.PlayNotificationLowRes();
    }

	private void UpdatePurchaseResources()
	{
		// Each shortfall is the target minus the displayed amount, rounded up: a gold target of
		// 500 with 120 displayed gives 380. A resource already at or above its target gives zero
		// or less.
		int gold = Mathf.CeilToInt(this.targetGoldAmount - ResourceStore.Instance.displayedResources[(int)ResourceType.GOLD].amount);
		int food = Mathf.CeilToInt(this.targetFoodAmount - ResourceStore.Instance.displayedResources[(int)ResourceType.FOOD].amount);
		int stone = Mathf.CeilToInt(this.targetStoneAmount - ResourceStore.Instance.displayedResources[(int)ResourceType.STONE].amount);
		int villager = Mathf.CeilToInt(this.targetVillagerAmount - ResourceStore.Instance.displayedResources[(int)ResourceType.VILLAGER].amount);

		// Any positive shortfall keeps the modal open with a fresh price, shown with group
		// separators and no decimals, such as 1,250. When all four are covered, the modal hides
		// itself.
		if (gold > 0 || food > 0 || stone > 0 || villager > 0)
		{
			purchasePrice = ConfigStore.Instance.GetResourcesPrice(gold, food, stone, villager);

			purchaseText.text = string.Format("Purchase for {0:n0}", purchasePrice);
		}
		else
		{
			KrakenScreenController.Instance.HideModal<StoreModalController>();
		}
	}

	public void OnStoreButtonClicked()
	{
		// All modals and dialogs close before the store opens; hiding this modal forgets its type,
		// so the type is read first.
		StoreType shownType = storeType;
		KrakenScreenController.Instance.HideModals();
		KrakenScreenController.Instance.HideDialogs();

		if (shownType == StoreType.JEWEL)
		{
			StoreService.StoreLink(StoreMenuController.Tab.Jewel);
		}
		else
		{
			StoreService.StoreLink();
		}
    }

    public void OnPurchaseButtonClicked()
    {
        // The callback is taken and cleared before hiding, so a repeated click cannot run it
        // twice.
        PurchaseButtonCallback callback = purchaseCallback;
        purchaseCallback = null;

		if (hideMenusOnPurchase)
		{
			KrakenScreenController.Instance.HideAll();
		}
		else
		{
			KrakenScreenController.Instance.HideModal<StoreModalController>();	
		}

        if (callback != null)
        {
            callback();
        }
    }

    public void OnCloseButtonClicked()
    {
        // Closing hides first, then takes and clears the failure callback and runs it once.
        KrakenScreenController.Instance.HideModal<StoreModalController>();

        PurchaseButtonCallback callback = cancelCallback;
        cancelCallback = null;

        if (callback != null)
        {
            callback();
        }
    }
}
