using System;

[Serializable]
public class CaptureDurations
{
  /// <summary> The time that this capture had been active when it was detected </summary>
  public long timeSinceActivation;

  /// <summary> Duration for which the wonder has been owned by the respective clan/player </summary>
  public long captureDuration;

	public CaptureDurations(long timeSinceActivation, long captureDuration)
	{
    this.timeSinceActivation = timeSinceActivation;
    this.captureDuration     = captureDuration;
  }
}

/// <summary>
/// A wonder currently being held. endTime is a server timestamp in seconds.
/// </summary>
public class WonderCapturing : ActivityModel
{
  /// <summary> Database instance Id </summary>
  public int instanceId;
  /// <summary> Tech tree wonder Id </summary>
  public int wonderId;

  public string ownerName;
  public int? ownerGroupId;
  public string ownerGroupName;
  public int endTime;
  public int? lastCombatInstanceId;

  /// <summary> Current position of the capturing wonder walk origin point </summary>
  /// <remarks> Current position = last update position + duration * route velocity  </remarks>
  public int x;
  /// <summary> Current position of the capturing wonder walk origin point </summary>
  /// <remarks> Current position = last update position + duration * route velocity  </remarks>
  public int y;

  public bool viewed;

  public bool completed;

  // Wrapper that caches results of DateTime parsing
  private DateTime? _endDateTime;
  /// <summary>
  /// The value is converted once and never recomputed, so changing endTime afterwards does not
  /// update it.
  /// </summary>
  public DateTime? EndDateTime
  {
    get
    {
      if (!_endDateTime.HasValue)
        _endDateTime = KrakenUtility.TimestampToDateTime(endTime);
      return _endDateTime;
    }
  }

  public bool IsEnded
  {
    get
    {
      // completed ends the capture immediately, whatever endTime says.
      return completed || (EndDateTime.HasValue && EndDateTime.Value <= Store.timeSyncStore.CurrentServerTime);
    }
  }
}
