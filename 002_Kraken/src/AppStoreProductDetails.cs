/*
 * Describes a purchasable app-store product and flattens its contents into rewards in a fixed
 * order: jewels from productPoints, then the item list, then app items, then the inherited
 * rewardDescriptions. AsRewardList and AsRewardDescriptionList walk the same sources in the same
 * order and add one entry per source element, so their entries correspond by position.
 */
using System;
using System.Collections.Generic;

public class AppStoreProductDetails : AbstractPromoProductDetails
{
    public class Item
    {
        public int itemId;
        public long itemCount;
    }

    public class AppItem
    {
        public Reward itemData;
    }

    public int productBalance;
    public int productPoints;
    public List<Item> productItemList;
    public List<AppItem> productAppItemList;

    public override List<Reward> AsRewardList()
    {
        List<Reward> rewards = new List<Reward>();
        // Zero or negative points add no jewel entry; the jewel entry always uses id 0.
        if (this.productPoints > 0)
        {
            rewards.Add(new Reward(Reward.Type.JEWEL, 0, this.productPoints));
        }
        if (this.productItemList != null)
        {
            for (int i = 0; i < this.productItemList.Count; i++)
            {
                Item item = this.productItemList[i];
                // itemCount is a long narrowed to int here, while the description list below keeps
                // the full long value.
                rewards.Add(new Reward(Reward.Type.ITEM, item.itemId, (int)item.itemCount));
            }
        }
        if (this.productAppItemList != null)
        {
            for (int i = 0; i < this.productAppItemList.Count; i++)
            {
                AppItem appItem = this.productAppItemList[i];
                rewards.Add(appItem.itemData);
            }
        }
        // Unlike the two product lists, this one has no null check, so rewardDescriptions must be
        // non-null.
        foreach (RewardDescription rewardDescription in this.rewardDescriptions)
        {
            rewards.Add(rewardDescription.AsReward());
        }
        return rewards;
    }

    public override List<RewardDescription> AsRewardDescriptionList()
    {
        List<RewardDescription> rewardDescriptions = new List<RewardDescription>();
        if (this.productPoints > 0)
        {
            rewardDescriptions.Add(new RewardDescription(Reward.Type.JEWEL, 0, null, null, this.productPoints, this.productPoints));
        }
        if (this.productItemList != null)
        {
            for (int i = 0; i < this.productItemList.Count; i++)
            {
                Item item = this.productItemList[i];
                rewardDescriptions.Add(new RewardDescription(Reward.Type.ITEM, item.itemId, null, null, item.itemCount, item.itemCount));
            }
        }
        if (this.productAppItemList != null)
        {
            for (int i = 0; i < this.productAppItemList.Count; i++)
            {
                AppItem appItem = this.productAppItemList[i];
                rewardDescriptions.Add(appItem.itemData.AsRewardDescription());
            }
        }
        // Inherited descriptions are appended unchanged after the product's own entries.
        rewardDescriptions.AddRange(this.rewardDescriptions);
        return rewardDescriptions;
    }
}
