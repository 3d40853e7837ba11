/*
 * Tracks a resource's amount, rate and optional caps, and picks the dominant resource type of a
 * four-part cost.
 */
using UnityEngine;

public class Resource
{
    public float amount;
    public float rate;
    public float? cap;
    public float? productionCap;

    public static Resource DeepCopy(Resource other)
    {
        return new Resource
        {
            amount = other.amount,
            rate = other.rate,
            cap = other.cap,
            productionCap = other.productionCap,
        };
    }

    public static ResourceType GetResourceTypeFromCost(int res1 = 0, int res2 = 0, int res3 = 0, int res4 = 0)
    {
        int max = Mathf.Max(res1, res2, res3, res4);
        // Ties go to the earlier argument: (5, 5, 2, 0) gives GOLD, and all zeros also give GOLD.
        if (max == res1)
            return ResourceType.GOLD;
        else if (max == res2)
            return ResourceType.FOOD;
        else if (max == res3)
            return ResourceType.STONE;
        else
            return ResourceType.VILLAGER;
    }
}
