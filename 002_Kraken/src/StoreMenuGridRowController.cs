/*
 * Store row that lays out a category's products as a grid inside a nested collection view, which
 * acts as its own data source. The collection view is wired to the outer scroll area and reuse
 * pools only on the first Setup. Every Setup reloads its data. Items are built by reuse name:
 * daily chest tiles take local products and jewel pack tiles take store products with their native
 * listing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using JALMELIO.UI;
using JALMELIO.Utility;

public class StoreMenuGridRowController : StoreMenuRowController, ICollectionViewDataSource {

    public CollectionView collectionView;
    public GridLayoutGroup gridLayout;
    
    StoreMenuController storeMenu;
    CollectionViewReusePool[] reuseSources;
    List<AbstractPromoProductDetails> products;
    bool isCollectionViewSetup;

    /// <summary>
    /// Row count is the product count divided by columns, rounded up. For example, 5 products in 3
    /// columns with 200-high cells and 10 spacing give 2 rows and 2*200 + 10 = 410.
    /// </summary>
    public override float GetPreferredHeight(StoreSortingCategory category, List<AbstractPromoProductDetails> products) {
        float gridRowCount = Mathf.Ceil((float)products.Count / gridLayout.constraintCount);
        return (gridLayout.cellSize.y * gridRowCount) + (gridLayout.spacing.y * (gridRowCount - 1));
    }

    public override void Setup(StoreSortingCategory category, List<AbstractPromoProductDetails> products, StoreMenuController storeMenuController, ScrollRect scrollRect, CollectionViewReusePool[] reuseSources) {
        this.products = products;
        this.storeMenu = storeMenuController;
        this.reuseSources = reuseSources;

        // This wiring runs once per row object. Reuse sources without a name or pool are skipped,
        // and later Setups only swap the product list and reload.
        if(!isCollectionViewSetup) {
            this.collectionView.scrollArea = scrollRect;
            this.collectionView.SetClippingAreaTransform(scrollRect.transform as RectTransform);

            this.collectionView.gameObject.SetActive(true);

            foreach(var reuseSource in reuseSources) {
                if(!string.IsNullOrEmpty(reuseSource.reuseName) && reuseSource.objectPool != null) {
                    this.collectionView.AddReuseSource(reuseSource);
                }
            }

            this.collectionView.SetDataSource(this);

            isCollectionViewSetup = true;
        }

        this.collectionView.OnDataSetChanged();
    }

    public override void StoreForReuse() {
        collectionView.Clean();
    }

    public int GetItemCount() {
        return products.Count;
    }

    /// <summary>
    /// Every index uses the first reuse source's name, so one row shows a single kind of tile.
    /// </summary>
    public string GetReuseIdentifier(int index) {
        if(reuseSources.Length > 0) {
            return reuseSources[0].reuseName;
        } else {
            return string.Empty;
        }
    }

    /// <summary>
    /// The product at the index is cast to the type the reuse name implies, so the row's products
    /// must all match its tile kind. A jewel pack also needs a native listing under its id, or the
    /// indexer throws. Scale is reset to 1 on each reused instance.
    /// </summary>
    public BasePoolableObject GetItemAt(int index) {
        string reuseIdentifier = GetReuseIdentifier(index);
        GameObject itemInstance = collectionView.GetItemInstance(index, reuseIdentifier);
        if(itemInstance != null) {
            if(reuseIdentifier == "StoreMenuDailyChestItem") {
                StoreMenuDailyChestItemController chestItem = itemInstance.GetComponent<StoreMenuDailyChestItemController>();
                if(chestItem) {
                    LocalStoreProductDetails productDetails = (LocalStoreProductDetails)products[index];
                    chestItem.SetupWithProduct(productDetails);

                    chestItem.transform.localScale = new Vector3(1f, 1f, 1f);

                    return chestItem.poolableComponent;
                }
            } else if(reuseIdentifier == "StoreMenuJewelPackItem") {
                StoreMenuJewelPackItemController jewelPackItem = itemInstance.GetComponent<StoreMenuJewelPackItemController>();
                if(jewelPackItem) {
                    AppStoreProductDetails productDetails = (AppStoreProductDetails)products[index];
                    Prime31.IAPProduct nativeProduct = Singleton<StoreStore>.Instance.nativeProducts[productDetails.productId];
                    jewelPackItem.SetupWithProduct(this.storeMenu.gameObject, productDetails, nativeProduct);

                    jewelPackItem.transform.localScale = new Vector3(1f, 1f, 1f);

                    return jewelPackItem.poolableComponent;
                }
            }
        }

        // Reached when no instance was returned, its reuse name is unknown, or it lacks the
        // expected controller.
        Logging.LogError("{0}: grid view returned null item for reuseIdentifier {1}", Logging.GetLogPrefix(this), reuseIdentifier);
        return null;
    }

    public void OnItemSelected(int index) { }

}
