using System.Collections.Generic;
using JALMELIO.Observation;

/// <summary>
/// Badge counts of StoreStore: per product kind, the promotions running now that began after the
/// player last looked at that kind (PreferenceStore's last seen date).
/// </summary>
public partial class StoreStore
{
    private void UpdateIAPBadges()
    {
        UpdateBadges(false, iapProductBadges, new List<AbstractProductDetails>(iapProductDetails.Values));
    }

    private void UpdateLocalStoreBadges()
    {
        UpdateBadges(true, localStoreProductBadges, new List<AbstractProductDetails>(localStoreProductDetails.Values));
    }

    /// <summary>
    /// Recounts the kinds the badge table holds; a kind with no table entry gets no badge.
    /// </summary>
    private void UpdateBadges(bool isLocal, ObservableDictionary<StoreProductType, int> badges, List<AbstractProductDetails> products)
    {
        double currentTime = Singleton<TimeSyncStore>.Instance.CurrentServerTimestamp;
        bool beganTransaction = badges.BeginTransaction();

        foreach (StoreProductType type in new List<StoreProductType>(badges.Keys))
        {
            double lastSeenStartDate = PreferenceStore.Instance.GetLastSeenStorePromoStartDate(isLocal, type);
            int count = 0;
            foreach (AbstractProductDetails product in products)
            {
                if (product != null && product.productType == type && IsBadgeableProduct(product, currentTime, lastSeenStartDate))
                {
                    count++;
                }
            }
            if (badges[type] != count)
            {
                badges[type] = count;
            }
        }

        if (beganTransaction)
        {
            badges.CommitTransaction();
        }
    }
}
