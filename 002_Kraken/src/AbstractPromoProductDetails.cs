using System;
using System.Collections.Generic;

/// <summary>
/// A product listed in a store section (sortingCategory, then sortOrder), possibly as a promotion
/// that runs from promoStartDate to promoEndDate (server timestamps) and may be bought
/// promoMaxPurchaseCount times. rewardDescriptions is what it gives.
/// </summary>
public abstract class AbstractPromoProductDetails : AbstractProductDetails, IComparable<AbstractPromoProductDetails>, IComparable
{
	public int sortingCategory;
	public int sortOrder;
	public string backgroundAsset;
	public string productTagline;

	public int? promoStartDate;
	public int? promoEndDate;
	public int? promoPurchaseCount;
	public int? promoMaxPurchaseCount;

	public List<RewardDescription> rewardDescriptions = new List<RewardDescription>();

	public bool IsPromo
	{
		get { return productType == StoreProductType.PROMO || productType == StoreProductType.PROMO_GIFT; }
	}

	/// <summary>
	/// The end of the promotion as a date, or null when it has none.
	/// </summary>
	public DateTime? promoEndDateTime
	{
		get { return promoEndDate.HasValue ? KrakenUtility.TimestampToDateTime(promoEndDate.Value) : (DateTime?)null; }
	}

	public override List<Reward> AsRewardList()
	{
		List<Reward> rewards = new List<Reward>();
		if (rewardDescriptions != null)
		{
			foreach (RewardDescription rewardDescription in rewardDescriptions)
			{
				rewards.Add(rewardDescription.AsReward());
			}
		}
		return rewards;
	}

	public override List<RewardDescription> AsRewardDescriptionList()
	{
		return rewardDescriptions != null ? new List<RewardDescription>(rewardDescriptions) : new List<RewardDescription>();
	}

	public int CompareTo(AbstractPromoProductDetails other)
	{
		if (other == null)
			return -1;
		int order = sortingCategory.CompareTo(other.sortingCategory);
		if (order == 0)
			order = sortOrder.CompareTo(other.sortOrder);
		if (order == 0)
			order = string.CompareOrdinal(productId, other.productId);
		return order;
	}

	public int CompareTo(object obj)
	{
		return CompareTo(obj as AbstractPromoProductDetails);
	}
}
