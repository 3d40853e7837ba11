/*
 * In-game store product priced by a list of costs, each a reward type, id and amount; valueBadge
 * may be null.
 */
using System;
using System.Collections.Generic;

public class LocalStoreProductDetails : AbstractPromoProductDetails
{
    public class Cost
    {
        public Reward.Type costType;
        public int costId;
        public int amount;
    }

    public float? valueBadge;
    public List<Cost> costs;
}
