using System;
using System.Collections.Generic;

[Serializable]
public class ClanChest
{
  // Only has the basic information relevant to the user when they aren't currently associated to a clan
  public int id;
  public string name;
  public string displayedAsset;
  public List<RewardDescription> rewardDescriptions;

  /// <summary>
  /// True only when the tech tree lists at least one world PvE drop for this chest.
  /// </summary>
  public bool DropsFromWorldPve {
    get {
      var dropsForClanChest = Store.techTreeStore.WorldPveDropsForClanChest(id);
      return dropsForClanChest != null && dropsForClanChest.Count > 0;
    }
  }
}

[Serializable]
public class ClanChestWorldPveDrop {
  public int clanChestId;
  public int worldPveId;

  public ClanChest ClanChest { get { return Store.techTreeStore.techTree.clanChests.GetValueOrDefault(clanChestId); } }
}
