/// <summary>
/// A reward that also records how much of it was left uncollected; a chest with any uncollected
/// amount counts as lost.
/// </summary>
public class CombatLoot : Reward
{
    public int amountNotCollected;

    public CombatLoot()
    {
        amountNotCollected = 0;
    }

    public CombatLoot(Reward.Type rewardType, int rewardId, int amount, int amountNotCollected = 0)
        : base(rewardType, rewardId, amount)
    {
        this.amountNotCollected = amountNotCollected;
    }

    /// <summary>
    /// Returns a new CombatLoot carrying the same type, id, amount and uncollected amount.
    /// </summary>
    public object Clone()
    {
        return new CombatLoot()
        {
            rewardType = rewardType,
            rewardId = rewardId,
            amount = amount,
            amountNotCollected = amountNotCollected
        };
    }

    /// <summary>
    /// A CHEST with amountNotCollected 2 gives true, and a CHEST with 0 gives false; any other
    /// reward type gives false.
    /// </summary>
    public bool IsLostChest()
    {
        if (rewardType == Reward.Type.CHEST)
        {
            return amountNotCollected != 0;
        }
        return false;
    }
}
