/*
 * A table row for one inventory counter unit. Setup reads how many of the unit the user owns from
 * ItemStore, starts an asynchronous icon load, fills in the name, value and ownership texts, and
 * picks which of three action buttons is visible. The button handlers Use, Buy and NoneOwned pass
 * through to the action delegate given to Setup. They either act directly with an amount of 1 or
 * open a stack or purchase modal that receives the same delegate, unit and modal formatter. Setup
 * has to run before any handler, because the handlers read the fields it stores.
 */
using JALMELIO;
using JALMELIO.Utility;
using Tacticsoft;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class InventoryItemController : TableViewCell 
{
    // inherits reuse identifier from TableViewCell

    public Image icon;
    public TextMeshProUGUI valueText;
    public GameObject valueMount;
    public TextMeshProUGUI nameText;
    public GameObject jewelIcon;
    public TextMeshProUGUI ownedText;
    public GameObject useButton;
    public GameObject buyAndUseButton;
    public GameObject disabledUseButton;

    [Header("Tutorial")]
    public TutorialUIItem tutorialUseItem;
    public TutorialUIItem tutorialBuyItem;
    public TutorialUIItem tutorialMissingItem;

    private IInventoryItemActionDelegate actionDelegate;
    private InventoryCounterUnit icu;
    private InventoryValueFormatter formatter;
    private InventoryValueFormatter modalFormatter;
    private int ownedCount;
    private bool bulkBuy;
    private bool bulkUse;
    
    /// <summary>
    /// Turns a unit's numeric value into display text; a null formatter hides the value area.
    /// </summary>
    public delegate string InventoryValueFormatter(float value);

    public void Use()
    {
        // The stack modal opens only when bulk use is allowed and more than one is owned; with
        // exactly one owned, that single unit is used directly.
        if (bulkUse && ownedCount > 1)
        {
            KrakenScreenController.Instance.ShowModal<InventoryStackModalController>(
                actionDelegate,
                icu,
                modalFormatter);
        }
        else
        {
            actionDelegate.Use(icu, 1);
        }
    }

    public void Buy()
    {
        // Unlike Use, buying ignores the owned count, so bulk buy alone decides between the modal
        // and buying one.
        if (bulkBuy)
        {
            KrakenScreenController.Instance.ShowModal<InventoryPointsPurchaseModalController>(
                actionDelegate,
                icu,
                modalFormatter);
        }
        else
        {
            actionDelegate.Buy(icu, 1);
        }
    }

    public void NoneOwned()
    {
        actionDelegate.NoneOwned(icu);
    }

    /// <summary>
    /// Wraps string.Format with the given pattern; for example, "x{0:F0}" with 3.0 gives "x3".
    /// </summary>
    public static InventoryValueFormatter GetDefaultValueFormatter(string valueFormat = "{0}")
    {
        return (float value) =>
        {
            return string.Format(valueFormat, value);
        };
    }

    public void Setup(IInventoryItemActionDelegate actionDelegate, InventoryCounterUnit inventoryCounterUnit,
        string valueFormat = "{0}", bool bulkBuy = true, bool bulkUse = true)
    {
        // This overload uses the same formatter for the row and the modal, and canUse keeps its
        // default of true.
        var formatter = GetDefaultValueFormatter(valueFormat);
        Setup(actionDelegate, inventoryCounterUnit, formatter, formatter, bulkBuy, bulkUse);
    }    
    
    
    public void Setup(IInventoryItemActionDelegate actionDelegate, InventoryCounterUnit inventoryCounterUnit, InventoryValueFormatter formatter,
        InventoryValueFormatter modalFormatter, bool bulkBuy = true, bool bulkUse = true, bool canUse = true)
    {
        // Rows are reused by the table view, so asset queries made for the unit this row showed
        // before are cleared before a new icon is requested.
        AssetStore.Instance.ClearQueriedAssets(gameObject);
        this.actionDelegate = actionDelegate;
        this.formatter = formatter;
        this.modalFormatter = modalFormatter;
        this.bulkBuy = bulkBuy;
        this.bulkUse = bulkUse;
        icu = inventoryCounterUnit;
        // ownedCount is read once here, and the row shows this snapshot until Setup runs again.
        ownedCount = Singleton<ItemStore>.Instance.GetOwnedCount(inventoryCounterUnit.id);
        bool hasInventoryItems = ownedCount > 0;
        // Any positive points cost means the item can be bought.
        bool needToBuy = inventoryCounterUnit.pointsCost > 0;

        nameText.text = inventoryCounterUnit.name;
        AssetStore.Instance.GetItemAssetAsync(gameObject, inventoryCounterUnit, OnItemAssetLoaded, true);
        if (formatter == null)
        {
            valueMount.SetActive(false);
        }
        else
        {
            valueMount.SetActive(true);
            valueText.text = formatter(inventoryCounterUnit.DisplayValue);
        }
        
        // The jewel icon appears only next to a price, that is, when nothing is owned and the item
        // costs points.
        jewelIcon.SetActive(!hasInventoryItems && needToBuy);        
        
        // The text shows the owned count if any are owned. Otherwise it shows the price if the
        // item costs points, or else a bold "Own: 0". For example, owning 0 with a cost of 50
        // shows the formatted 50.
        if (hasInventoryItems)
        {
            ownedText.text = string.Format("Own: <b>{0}</b>", ownedCount);
        }
        else if (!hasInventoryItems && needToBuy)
        {
            ownedText.text = KrakenUtility.FormatItemCount(
                    inventoryCounterUnit.pointsCost, true, true, true);
        }
        else if (!hasInventoryItems)
        {
            ownedText.text = string.Format("Own: <b>{0}</b>", ownedCount);
        }
        
        // Tutorial names are set only while a tutorial is running, and each includes the unit id
        // so each row's buttons have distinct names.
        if (TutorialController.RunningInstance != null)
        {
            tutorialUseItem.SetTutorialItemName(string.Format("InventoryDialogControllerItem-{0}-UseBtn", inventoryCounterUnit.id));
            tutorialBuyItem.SetTutorialItemName(string.Format("InventoryDialogControllerItem-{0}-BuyBtn", inventoryCounterUnit.id));
            tutorialMissingItem.SetTutorialItemName(string.Format("InventoryDialogControllerItem-{0}-ErrorBtn", inventoryCounterUnit.id));
        }

        // Exactly one of the three buttons is active: Use when something is owned and canUse is
        // true, otherwise Buy-and-use if the item costs points, otherwise the disabled Use button.
        // With canUse false, an owned item that costs points still shows Buy-and-use.
        bool showUseButton = hasInventoryItems && canUse;
        useButton.SetActive(showUseButton);
        buyAndUseButton.SetActive((!showUseButton) && needToBuy);
        disabledUseButton.SetActive((!showUseButton) && (!needToBuy));
    }

    private void OnItemAssetLoaded(Sprite loadedAsset)
    {
        // The sprite arrives asynchronously, so the icon reference is checked at that point.
        if (icon != null)
        {
            icon.sprite = loadedAsset;
        }
    }

	public override void Clean()
	{
        // Asset queries tied to this row's GameObject are cleared before the base cell cleanup.
        AssetStore.Instance.ClearQueriedAssets(gameObject);
        base.Clean();
	}
}
