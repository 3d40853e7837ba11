/*
 * Models clan chests a user received: a shallow entry compared by chest id, receive date and
 * thanks name, and a full instance with expiry, collected flag and rewards. IsLaterThan picks the
 * newer of two copies of one instance, and UserClanChestComparer orders chests with unexpired ones
 * first, then by receive date, chest id and instance id.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

public class UserClanChestShallow
{
  public int clanChestId;
  public int receiveDate;
  public string thanksUsername;
  public string message;

  public override bool Equals(Object obj)
  {
    if (obj == null || GetType() != obj.GetType())
    {
      return false;
    }

    // The exact-type check above makes this cast succeed, and an object of a subclass never equals
    // one of this class.
    UserClanChestShallow result = (UserClanChestShallow) obj;

    // message is left out, so entries that differ only in message compare equal.
    return clanChestId == result.clanChestId && receiveDate == result.receiveDate && thanksUsername == result.thanksUsername;
  }

  public override int GetHashCode()
  {
    // Combines the same three fields Equals uses, so equal objects hash alike; the int arithmetic
    // wraps on overflow in the default unchecked context.
    int hash = 17;

    hash = hash * 23 + clanChestId;
    hash = hash * 23 + receiveDate;
    hash = hash * 23 + (thanksUsername != null ? thanksUsername.GetHashCode() : 0);

    return hash;
  }
}

public class UserClanChest : ICloneable
{
  public int instanceId;
  public int clanChestId;
  public int receiveDate;
  public string thanksUsername;
  public int? expiredDate;
  public bool collected;
  public List<Reward> rewards;

  [JsonIgnore]
  public bool active = true;

  public ClanChest ClanChest { get { return Store.techTreeStore.techTree.clanChests.GetValueOrDefault(clanChestId); } }

  public object Clone()
  {
    // Shallow copy, so the clone and the original share one rewards list.
    return MemberwiseClone();
  }

  // Return true if this UserClanChest is later than the supplied one in terms of receiveDate
  //  and, if the receiveDates are the same, use collected as the tiebreak
  public bool IsLaterThan(UserClanChest ucc)
  {
    if (ucc == null)
      return true;

    // Copies of different instances cannot be ordered; this logs an error and reports not later.
    if (this.instanceId != ucc.instanceId)
    {
      UnityEngine.Debug.LogError("UserClanChest.IsLaterThan: InstanceId should be the same.");
      return false;
    }

    if (this.receiveDate > ucc.receiveDate)
      return true;

    if (this.receiveDate < ucc.receiveDate)
      return false;

    // With equal dates, only collected against uncollected counts as later, so two identical
    // copies give false.
    if (this.collected && !ucc.collected)
      return true;

    return false;
  }
}

public class UserClanChestComparer : System.Collections.Generic.IComparer<UserClanChest>
{
  /// <summary>
  /// Explicit interface member, reachable only through IComparer&lt;UserClanChest&gt;, for example
  /// when passed to List.Sort; x and y must be non-null.
  /// </summary>
  int System.Collections.Generic.IComparer<UserClanChest>.Compare(UserClanChest x, UserClanChest y)
  {
    // put expired chests at the end
    bool xExpired = x.expiredDate != null ? (int) Store.timeSyncStore.TimeRemained((int)x.expiredDate).TotalSeconds < 0 : false;
    bool yExpired = y.expiredDate != null ? (int) Store.timeSyncStore.TimeRemained((int)y.expiredDate).TotalSeconds < 0 : false;
    // No expiredDate means never expired. The remaining seconds are truncated first, so a chest
    // 0.5 seconds past expiry gives 0 and is not yet expired.
    if (xExpired && !yExpired)
      return 1;
    if (!xExpired && yExpired)
      return -1;

    // sort in order of receiveDate
    if (x.receiveDate > y.receiveDate)
      return 1;
    if (x.receiveDate < y.receiveDate)
      return -1;

    // same receiveDate, sort by clanChestId
    if (x.clanChestId > y.clanChestId)
      return 1;
    if (x.clanChestId < y.clanChestId)
      return -1;

    // sort by instanceId
    if (x.instanceId > y.instanceId)
      return 1;
    if (x.instanceId < y.instanceId)
      return -1;

    // Zero only when expiry status, receive date, chest id and instance id all match.
    return 0;
  }
}
