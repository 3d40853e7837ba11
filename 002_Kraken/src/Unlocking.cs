/*
 * Times the unlock of a reward container and looks up its chest among the store's locked chests on
 * each read.
 */
using System.Collections.Generic;
using JALMELIO.Extension;

public class Unlocking
{
    public int rewardContainerInstanceId;
    public int startDate;
    public int completionDate;

    public UserRewardContainer Chest { get { return Singleton<ChestStore>.Instance.lockedChests.GetValueOrDefault(rewardContainerInstanceId); } }
}
