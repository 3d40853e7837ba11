/*
 * Routes the player to the store screens, gated by the ConfigStore storeEnabled flag. When the
 * store is disabled, every link shows an alert modal instead. Otherwise it opens the matching
 * store modal or menu and passes its arguments through.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StoreService {
    public static void JewelStoreLink(int amount) {
        if (!Singleton<ConfigStore>.Instance.storeEnabled) {
            string resourceString = "Jewels";
            // With amount 50 the alert reads "You need 50 Jewels to complete this action."
            string title = String.Format("Insufficient {0}", resourceString);
            string message = String.Format("You need {0} {1} to complete this action.", amount, resourceString);
            KrakenScreenController.Instance.ShowAlertModal(title, message);
        } else {
            KrakenScreenController.Instance.ShowModal<StoreModalController>(StoreModalController.StoreType.JEWEL);
        }
    }

    public static void ResourceStoreLink(int res1Amount = 0, int res2Amount = 0, int res3Amount = 0, int res4Amount = 0, bool hideMenusOnPurchase = false, PurchaseButtonCallback successCallback = null, PurchaseButtonCallback failureCallback = null) {
        if (!Singleton<ConfigStore>.Instance.storeEnabled) {
            String title = "Insufficient Resources";
            // The four amounts map in order to the gold, food, stone and villager titles, and only
            // positive amounts get a line.
            List<string> resourceLines = new List<string>();
            if (res1Amount > 0) {
                resourceLines.Add(String.Format("{0} {1}", res1Amount, SingletonBehaviour<StringContainerController>.Instance.resourceStringContainer.AssetByType(ResourceType.GOLD).title));
            }
            if (res2Amount > 0) {
                resourceLines.Add(String.Format("{0} {1}", res2Amount, SingletonBehaviour<StringContainerController>.Instance.resourceStringContainer.AssetByType(ResourceType.FOOD).title));
            }
            if (res3Amount > 0) {
                resourceLines.Add(String.Format("{0} {1}", res3Amount, SingletonBehaviour<StringContainerController>.Instance.resourceStringContainer.AssetByType(ResourceType.STONE).title));
            }
            if (res4Amount > 0) {
                resourceLines.Add(String.Format("{0} {1}", res4Amount, SingletonBehaviour<StringContainerController>.Instance.resourceStringContainer.AssetByType(ResourceType.VILLAGER).title));
            }
            // Lines join with " and ", so 100 gold and 20 stone give "You need 100 <gold title>
            // and 20 <stone title> to complete the action."
            String message = String.Format("You need {0} to complete the action.", String.Join(" and ", resourceLines.ToArray()));
            // failureCallback is run from the alert's action when set; successCallback is never
            // used on this path.
            KrakenScreenController.Instance.ShowAlertModal(title, message, null, () => {
                if (failureCallback != null) {
                    failureCallback();
                }
            });
        } else {
            // In the enabled case the amounts, hideMenusOnPurchase and both callbacks go to the
            // store modal unchanged.
            KrakenScreenController.Instance.ShowModal<StoreModalController>(
                StoreModalController.StoreType.RESOURCE,
                res1Amount,
                res2Amount,
                res3Amount,
                res4Amount,
                hideMenusOnPurchase,
                successCallback,
                failureCallback
            );
        }
    }

    public static void SpeedupStoreLink(AbstractTimerTracker tracker, bool useInventory, Action speedupCallback, Action purchaseCallback, Action cancelCallback = null) {
        if (!Singleton<ConfigStore>.Instance.storeEnabled) {
            // With the store off, the tracker supplies the no-purchase title and message, and none
            // of the three callbacks is invoked.
            KrakenScreenController.Instance.ShowAlertModal(
                tracker.SpeedupTitleNoIAP,
                tracker.SpeedupMessageNoIAP
            );
        }
        else {
            // useInventory and the speedup, purchase and cancel actions are forwarded to the
            // speedup modal as given.
            KrakenScreenController.Instance.ShowModal<SpeedupModalController>(tracker, useInventory, speedupCallback, purchaseCallback, cancelCallback);
        }
    }

    /// <summary>
    /// Shows the store menu, or a fixed not-available alert when purchases are off.
    /// </summary>
    public static void StoreLink() {
        if (!Singleton<ConfigStore>.Instance.storeEnabled) {
            KrakenScreenController.Instance.ShowAlertModal(
                "Not Available",
                "Purchases are not available at this time. Please check back later!"
            );
        }
        else {
            KrakenScreenController.Instance.ShowMenu<StoreMenuController>();
        }
    }

    /// <summary>
    /// Same check as StoreLink(), but the menu opens on the given tab.
    /// </summary>
    public static void StoreLink(StoreMenuController.Tab tabIndex) {
        if (!Singleton<ConfigStore>.Instance.storeEnabled) {
            KrakenScreenController.Instance.ShowAlertModal(
                "Not Available",
                "Purchases are not available at this time. Please check back later!"
            );
        }
        else {
            KrakenScreenController.Instance.ShowMenu<StoreMenuController>(tabIndex);
        }
    }
}
