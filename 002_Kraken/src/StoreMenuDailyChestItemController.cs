/*
 * Pooled grid tile for a local store product paid with an in-game cost. It shows the product's
 * title gradient, its first cost with an icon, and a purchased overlay. Asynchronous background
 * and icon loads capture loadVersion when requested. OnReturnToPool increments loadVersion, so a
 * load that finishes after the tile has been reused for another product is ignored.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using JALMELIO;
using ColorUtility = JALMELIO.Utility.ColorUtility;

public class StoreMenuDailyChestItemController : MonoBehaviour, IPoolableLifecycleListener {

    public Image background;
    public TMP_Text title;
    public TMP_Text cost;
    public GameObject costIconContainer;
    public Image costIcon;
    public GameObject purchasedOverlay;
    public GameObject purchasedText;

    LocalStoreProductDetails product;
    /// <summary>
    /// Counts trips back to the pool. A pending load callback applies its sprite only if this value
    /// has not changed since the request.
    /// </summary>
    int loadVersion;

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
    /// Called by the grid row each time the tile is handed out for a product. Both asset loads
    /// below share the one requestVersion captured here.
    /// </summary>
    public void SetupWithProduct(LocalStoreProductDetails product) {
        this.product = product;
        int requestVersion = loadVersion;

        if(!string.IsNullOrEmpty(product.backgroundAsset)) {
            AssetStore.Instance.GetAssetAsync(
                this, 
                AssetStore.GetAssetName(AssetChannel.Store, "Tile", product.backgroundAsset),
                delegate(Sprite sprite) {
                    if(requestVersion != loadVersion) {
                        return;
                    }
                    if(sprite != null) {
                        background.overrideSprite = sprite;
                    }
                });

        }

        this.title.text = product.productName;

        // Only the first cost is shown. Its amount is cast to long before formatting, so any
        // fractional part is dropped (for example, 12.7 displays as 12).
        if(this.product.costs != null && this.product.costs.Count > 0) {
            LocalStoreProductDetails.Cost c = this.product.costs[0];
            this.cost.text = KrakenUtility.FormatDecimal((long)c.amount);
            AssetStore.Instance.GetRewardIconAssetAsync(this, c.costType, c.costId, SizeVarientSprite.Size.SMALL, delegate(Sprite sprite) {
                if(requestVersion != loadVersion) {
                    return;
                }
                this.costIcon.overrideSprite = sprite;
            });
        }

        var titleTopColor = ColorUtility.CreateFromRGBInt(product.titleTopColor);
        var titleBottomColor = ColorUtility.CreateFromRGBInt(product.titleBottomColor);
        title.colorGradient = new TMPro.VertexGradient(titleTopColor, titleTopColor, titleBottomColor, titleBottomColor);

        // A product counts as purchased once its purchase count reaches the max. With a max of 1,
        // a single purchase hides the cost and shows the overlay.
        bool isPurchased = product.promoPurchaseCount >= product.promoMaxPurchaseCount;
        if(isPurchased) {
            purchasedText.SetActive(true);
            purchasedOverlay.SetActive(true);
            this.cost.gameObject.SetActive(false);
            costIconContainer.SetActive(false);
        } else {
            purchasedText.SetActive(false);
            purchasedOverlay.SetActive(false);
            this.cost.gameObject.SetActive(true);
            costIconContainer.SetActive(true);
        }
    }

    public void OnViewDetails() {
        KrakenScreenController.Instance.ShowDialog<StoreItemContentsDialogController>(this.product);
    }

    public void OnInitialized() { }

    public void OnGrantedFromPool() { }

    /// <summary>
    /// Invalidates pending load callbacks and drops this tile's queued asset requests before the
    /// object is reused.
    /// </summary>
    public void OnReturnToPool() {
        loadVersion++;
        AssetStore.Instance.ClearQueriedAssets(this);
    }

}
