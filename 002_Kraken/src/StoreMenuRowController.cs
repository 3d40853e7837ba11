/*
 * Base class for store list rows with no-op defaults. Grid rows override the overloads that take a
 * product list, and single-item rows override those that take one product. Each height defaults to
 * 0.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using JALMELIO.UI;

public class StoreMenuRowController : StoreMenuCellController {

    public virtual float GetPreferredHeight(StoreSortingCategory category, List<AbstractPromoProductDetails> products) { return 0; }

    public virtual float GetPreferredHeight(StoreSortingCategory category, AbstractPromoProductDetails product) { return 0; }

    public virtual void Setup(StoreSortingCategory category, List<AbstractPromoProductDetails> products, StoreMenuController storeMenuController, ScrollRect scrollRect, CollectionViewReusePool[] reuseSources) { }

    public virtual void Setup(StoreSortingCategory category, AbstractPromoProductDetails product, StoreMenuController storeMenuController) { }

}
