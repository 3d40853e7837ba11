/// <summary>
/// Wraps the user's clan chest reward stats: group, level, experience bounds, key count and the
/// asset to display.
/// </summary>
public class ClanChestPacket {
  public ClanChestRewardStats userClanChestRewardStats;
}

public class ClanChestRewardStats {
  public int groupId;
  public int level;
  public long experience;
  public long levelExperienceStart;
  public long? levelExperienceEnd;
  public int keys;
  public string displayedAsset;
}
