using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The promotion poll: store data is reloaded when the next promotion starts or ends, so that
/// promotions appear and disappear on time while the game stays open.
/// </summary>
public partial class StoreDataPreloadController {

    private const string POLL_METHOD = "PollPromotions";

    /// <summary>
    /// Plans one reload at the soonest future promotion start or end among the known products,
    /// replacing any poll planned before. Nothing is planned when no promotion changes later.
    /// </summary>
    void ScheduleNextPromotionPoll() {
        CancelInvoke(POLL_METHOD);

        StoreStore storeStore = Singleton<StoreStore>.Instance;
        TimeSyncStore timeSyncStore = Singleton<TimeSyncStore>.Instance;
        if (storeStore == null || timeSyncStore == null) {
            return;
        }

        double now = timeSyncStore.CurrentServerTimestamp;
        double? next = null;
        foreach (AbstractPromoProductDetails product in AllProducts(storeStore)) {
            next = Soonest(next, product.promoStartDate, now);
            next = Soonest(next, product.promoEndDate, now);
        }

        if (next.HasValue) {
            Invoke(POLL_METHOD, (float)(next.Value - now));
        }
    }

    private static IEnumerable<AbstractPromoProductDetails> AllProducts(StoreStore storeStore) {
        foreach (AppStoreProductDetails product in storeStore.iapProductDetails.Values) {
            if (product != null) {
                yield return product;
            }
        }
        foreach (LocalStoreProductDetails product in storeStore.localStoreProductDetails.Values) {
            if (product != null) {
                yield return product;
            }
        }
    }

    private static double? Soonest(double? current, int? timestamp, double now) {
        if (!timestamp.HasValue || timestamp.Value <= now) {
            return current;
        }
        if (!current.HasValue || timestamp.Value < current.Value) {
            return timestamp.Value;
        }
        return current;
    }

    void PollPromotions() {
        Refresh();
    }
}
