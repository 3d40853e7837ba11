/*
 * Tracks a city's shield expiry timestamp and derives two earlier alert points from it. Each state
 * check converts a timestamp to a DateTime and compares it with either the current server time or
 * lastUpdateTime, which the constructor sets from the server clock. A now check and a last-update
 * check for the same threshold differ only when the threshold falls between those two times.
 */
using System;

public class UserCity
{
  public int siteObjectId;
  public int shieldExpiryTime;

  public int lastCastingTime;

  public DateTime lastUpdateTime;

    public UserCity()
    {
        // Stamps creation with the server clock through its thread-safe accessor, so the was...
        // properties compare against construction time until this field is reassigned.
        lastUpdateTime = Store.timeSyncStore.CurrentServerTimeThreadSafe;
    }

  public int shieldExpiringSoonTime
  {
    get
    {
      // Sits 600 before expiry; an expiry of 10000 gives 9400.
      return shieldExpiryTime - 600;
    }
  }

  public int shieldExpiryWarningTime
  {
    get
    {
      // An expiry of 10000 gives 6400, so the warning point comes before the expiring-soon point.
      return shieldExpiryTime - 3600;
    }
  }

  public TimeSpan timeToShieldExpiry() {
    return Store.timeSyncStore.TimeRemained(shieldExpiryTime);
  }

  public TimeSpan timeToShieldExpiringSoon() {
    return Store.timeSyncStore.TimeRemained(shieldExpiringSoonTime);
  }

  public TimeSpan timeToShieldExpiryWarning() {
    return Store.timeSyncStore.TimeRemained(shieldExpiryWarningTime);
  }

  public bool shieldExpired
  {
    get
    {
      var now    = Store.timeSyncStore.CurrentServerTime;
      var expiry = KrakenUtility.TimestampToDateTime(shieldExpiryTime);

      return shieldExpiryTimeComparison(now, expiry);
    }
  }

  public bool shieldExpiringSoon
	{
    get
    {
      var now    = Store.timeSyncStore.CurrentServerTime;
      var expiry = KrakenUtility.TimestampToDateTime(shieldExpiringSoonTime);

      return shieldExpiryTimeComparison(now, expiry);
    }

  }

  public bool shieldExpiryWarning
  {
    get
    {
      var now    = Store.timeSyncStore.CurrentServerTime;
      var expiry = KrakenUtility.TimestampToDateTime(shieldExpiryWarningTime);

      return shieldExpiryTimeComparison(now, expiry);
    }
  }

  /// <summary>
  /// Same test as shieldExpired, but against lastUpdateTime instead of the current time.
  /// </summary>
  public bool wasShieldExpiredOnLastUpdate
  {
    get
    {
      var expiry = KrakenUtility.TimestampToDateTime(shieldExpiryTime);

      return shieldExpiryTimeComparison(lastUpdateTime, expiry);
    }
  }

  public bool wasShieldExpiringSoonOnLastUpdate
  {
    get
    {
      var expiry = KrakenUtility.TimestampToDateTime(shieldExpiringSoonTime);

      return shieldExpiryTimeComparison(lastUpdateTime, expiry);
    }
  }

  public bool wasShieldExpiryWarningOnLastUpdate
  {
    get
    {
      var expiry = KrakenUtility.TimestampToDateTime(shieldExpiryWarningTime);

      return shieldExpiryTimeComparison(lastUpdateTime, expiry);
    }
  }

  private bool shieldExpiryTimeComparison(DateTime time, DateTime shieldExpiryTime)
  {
    // True from two seconds before the given time onward; with an expiry at 12:00:00 it already
    // holds at 11:59:58. The parameter hides the field of the same name.
    return time.Add(new TimeSpan(0, 0, 2)) >= shieldExpiryTime;
  }
}
