/*
 * Pooled grid tile for a store-purchased jewel pack. It shows the pack's name, item count and
 * native listing price, and starts a consumable purchase on tap. Background loads are versioned so
 * a reused tile ignores a sprite requested for its previous product.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using JALMELIO;
using JALMELIO.Utility;
using ColorUtility = JALMELIO.Utility.ColorUtility;

public class StoreMenuJewelPackItemController : MonoBehaviour, IPoolableLifecycleListener {

    public Image background;
    public TMP_Text title;
    public TMP_Text count;
    public TMP_Text cost;

    /// <summary>
    /// Object passed on to the purchase call. The grid row sets it to the store menu's game object.
    /// </summary>
    GameObject parent;
    AppStoreProductDetails product;
    Prime31.IAPProduct listing;
    int backgroundLoadVersion;

    private BasePoolableObject _poolableComponent;
    public BasePoolableObject poolableComponent {
	    get {
		    if(_poolableComponent == null) {
			    _poolableComponent = gameObject.GetComponent<BasePoolableObject>();
		    }
		    return _poolableComponent;
	    }
    }

    /// <summary>
    /// The listing supplies the displayed price, so it must be non-null.
    /// </summary>
    public void SetupWithProduct(GameObject parent, AppStoreProductDetails product, Prime31.IAPProduct listing) {
        this.parent = parent;
        this.product = product;
        this.listing = listing;

        if(!string.IsNullOrEmpty(product.backgroundAsset)) {
            int requestVersion = backgroundLoadVersion;
            AssetStore.Instance.GetAssetAsync(
                this, 
                AssetStore.GetAssetName(AssetChannel.Store, "Tile", product.backgroundAsset),
                delegate(Sprite sprite) {
                    if(requestVersion != backgroundLoadVersion) {
                        return;
                    }
                    if(sprite != null) {
                        background.overrideSprite = sprite;
                    }
                });
        }

        title.text = product.productName;
        count.text = KrakenUtility.FormatItemCount(product.productPoints);
        cost.text = KrakenUtility.FormatCurrency(this.listing.price);

        var titleTopColor = ColorUtility.CreateFromRGBInt(product.titleTopColor);
        var titleBottomColor = ColorUtility.CreateFromRGBInt(product.titleBottomColor);
        this.title.colorGradient = new TMPro.VertexGradient(titleTopColor, titleTopColor, titleBottomColor, titleBottomColor);
    }

    /// <summary>
    /// When store purchases are turned off in config, the alert text depends on whether the server
    /// configuration enables in-app purchases, and no purchase starts.
    /// </summary>
    public void OnPurchaseClicked() {
        if(!Singleton<ConfigStore>.Instance.storeIapPurchasesEnabled) {
            if(!KrakenConfig.Instance.serverConfiguration.IAPEnabled) {
                KrakenScreenController.Instance.ShowAlertModal("Information", "Please contact us on Discord or playtest@game-studio.example.");
            } else {
                KrakenScreenController.Instance.ShowAlertModal("Try Again Later!", "This product is not available right now.  Please try again later!");
            }
            return;
        }

        Logging.Log("Launching purchase flow for product: {0}", product.productId);

        AppStoreProductDetails productDetails = product;
        SingletonBehaviour<JALMELIO.IAP.BaseIAPController>.Instance.PurchaseConsumableProduct(
            parent,
            productDetails.productId
        );
    }

    public void OnInitialized() { }

    public void OnGrantedFromPool() { }

    /// <summary>
    /// Bumping the version voids pending loads, and clearing the override sprite keeps the last
    /// product's background from showing on the next product.
    /// </summary>
    public void OnReturnToPool() {
        backgroundLoadVersion++;
        background.overrideSprite = null;
        AssetStore.Instance.ClearQueriedAssets(this);
    }

}
