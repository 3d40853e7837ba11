using System;
using System.Collections.Generic;
using JALMELIO.Utility;
using Newtonsoft.Json.Linq;
using Prime31;
using UnityEngine;

namespace JALMELIO.IAP
{
    /// <summary>
    /// Buys in-app products through the platform store (Prime31's billing). A paid purchase is then
    /// handed to the game server, which checks it and grants the product; only the server's answer
    /// counts as bought. A store that does not pay (or a server that refuses) ends the purchase as
    /// failed.
    /// </summary>
    public class BaseIAPController : SingletonBehaviour<BaseIAPController>
    {
        /// <summary>
        /// The end of a purchase: successful only when the server granted it. errorCode is 0 on
        /// success, 1 when the store did not pay, 2 when the server refused.
        /// </summary>
        public delegate void PurchaseCompletion(bool successful, int errorCode, string error);

        public const int ERROR_NONE = 0;
        public const int ERROR_STORE = 1;
        public const int ERROR_SERVER = 2;

        /// <summary>
        /// The store's licence key, set on the component.
        /// </summary>
        public string androidPublicKey;

        private bool initialized;

        protected virtual void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
            Initialize();
        }

        private void Initialize()
        {
            if (!initialized)
            {
                Prime31.IAP.init(androidPublicKey);
                initialized = true;
            }
        }

        /// <summary>
        /// Asks the store for the listings of the given product ids; the callback gets those it
        /// knows (null when the request failed).
        /// </summary>
        public void RequestProductData(string[] productIds, Action<List<IAPProduct>> callback)
        {
            Initialize();
            Prime31.IAP.requestProductData(productIds, productIds, products =>
            {
                if (callback != null)
                {
                    callback(products);
                }
            });
        }

        public void PurchaseConsumableProduct(GameObject requestingController, string productId)
        {
            PurchaseConsumableProduct(requestingController, productId, null);
        }

        /// <summary>
        /// Buys one of productId. The requesting controller is the screen that asked (for logs).
        /// </summary>
        public void PurchaseConsumableProduct(GameObject requestingController, string productId, PurchaseCompletion completion)
        {
            Initialize();
            string requester = requestingController != null ? requestingController.name : "unknown";
            Logging.Log("BaseIAPController: {0} buys {1}", requester, productId);

            Prime31.IAP.purchaseConsumableProduct(productId, (paid, storeError) =>
            {
                if (!paid)
                {
                    Logging.LogWarning("BaseIAPController: store did not complete {0}: {1}", productId, storeError);
                    Finish(completion, false, ERROR_STORE, storeError ?? "Purchase not completed.");
                    return;
                }

                AndroidStoreManager.PurchaseProduct(productId, string.Empty,
                    result => Finish(completion, true, ERROR_NONE, null),
                    (JObject data, string message) =>
                    {
                        Logging.LogWarning("BaseIAPController: server refused {0}: {1}", productId, message);
                        Finish(completion, false, ERROR_SERVER, message);
                    });
            });
        }

        private static void Finish(PurchaseCompletion completion, bool successful, int errorCode, string error)
        {
            if (completion != null)
            {
                completion(successful, errorCode, error);
            }
        }
    }
}
