using System;

/// <summary>
/// Something happening at a realm site over time: a combat (a rally while it is scheduled), a
/// resource gathering or a reinforcement. objectType holds the ActivityType. Times are integer
/// server timestamps; a scheduled activity waits for scheduledTime, a started one runs from
/// startTime to endTime.
/// </summary>
[Serializable]
public class Activity : RealmObject
{
	/// <summary>
	/// Tile of the site the activity happens at.
	/// </summary>
	public int x;
	public int y;

	public int siteObjectType;
	public int siteObjectId;

	/// <summary>
	/// The march that started the activity (a rally's initiator, a gathering's march).
	/// </summary>
	public int initiatorMarchObjectType;
	public int initiatorMarchObjectId;

	/// <summary>
	/// For a rally: the site id and the clan of the player it is aimed at.
	/// </summary>
	public int? targetId;
	public int? targetGroupId;

	public int? scheduledTime;
	public int? startTime;
	public int? endTime;

	/// <summary>
	/// Troop capacity of a rally; size holds the troops already in it.
	/// </summary>
	public ulong? capacity;

	/// <summary>
	/// Server-side progress counter; a change means the server has moved the activity on.
	/// </summary>
	public int? activityProgress;

	public ActivityType activityType
	{
		get
		{
			return (ActivityType)objectType;
		}
	}

	public RealmKey siteKey
	{
		get
		{
			return GetObjectKey(siteObjectType, siteObjectId);
		}
	}

	public SiteType siteSiteType
	{
		get
		{
			return (SiteType)siteObjectType;
		}
	}

	public RealmKey initiatorMarchKey
	{
		get
		{
			return GetObjectKey(initiatorMarchObjectType, initiatorMarchObjectId);
		}
	}

	public RealmCoordinate Coordinate
	{
		get
		{
			return new RealmCoordinate
			{
				x = x,
				y = y
			};
		}
	}

	public bool IsInRange(RealmRange range)
	{
		return range.Contains(x, y);
	}

	public bool IsInFrustumRange(RealmFrustumRange frustumRange)
	{
		return frustumRange.Contains(Coordinate);
	}

	/*
	 * Times
	 */

	public DateTime? ScheduledDateTime
	{
		get
		{
			return ToDateTime(scheduledTime);
		}
	}

	public DateTime? StartDateTime
	{
		get
		{
			return ToDateTime(startTime);
		}
	}

	public DateTime? EndDateTime
	{
		get
		{
			return ToDateTime(endTime);
		}
	}

	/// <summary>
	/// The scheduled time if there is one, else the start time.
	/// </summary>
	public DateTime? ScheduledOrStartDateTime
	{
		get
		{
			return scheduledTime.HasValue ? ScheduledDateTime : StartDateTime;
		}
	}

	/// <summary>
	/// Started once server time reaches startTime.
	/// </summary>
	public bool IsStarted
	{
		get
		{
			return startTime.HasValue && Singleton<TimeSyncStore>.Instance.CurrentServerTime >= StartDateTime.Value;
		}
	}

	/// <summary>
	/// Waiting for its scheduled time and not started yet (a rally gathering troops).
	/// </summary>
	public bool IsScheduled
	{
		get
		{
			return scheduledTime.HasValue && !IsStarted;
		}
	}

	public bool IsEnded
	{
		get
		{
			return endTime.HasValue && Singleton<TimeSyncStore>.Instance.CurrentServerTime >= EndDateTime.Value;
		}
	}

	public bool IsOngoing
	{
		get
		{
			return IsStarted && !IsEnded;
		}
	}

	/// <summary>
	/// Resolved the moment it started: the server gave it no running time.
	/// </summary>
	public bool IsInstant
	{
		get
		{
			return startTime.HasValue && endTime.HasValue && endTime.Value <= startTime.Value;
		}
	}

	/*
	 * Rally
	 */

	/// <summary>
	/// Troops that still fit into the activity; 0 without a capacity.
	/// </summary>
	public ulong AvailableSize
	{
		get
		{
			ulong total = capacity ?? 0;
			ulong taken = size ?? 0;
			return total > taken ? total - taken : 0;
		}
	}

	/// <summary>
	/// Other marches may join a rally (its combat, or the rally its members gather in) while it
	/// waits for its start and still has room.
	/// </summary>
	public bool AllowJoin
	{
		get
		{
			return (activityType == ActivityType.COMBAT || activityType == ActivityType.OFFENSIVE_REINFORCE) && capacity.HasValue && IsScheduled && AvailableSize > 0;
		}
	}

	public bool TargetingMe
	{
		get
		{
			return targetId.HasValue && targetId.Value == UserStore.Instance.gameUser.userId;
		}
	}

	public bool TargetingMyClan
	{
		get
		{
			return targetGroupId.HasValue && targetGroupId == Singleton<GroupStore>.Instance.groupId;
		}
	}

	public string ToDebugString()
	{
		return key + " - type: " + activityType + " owner: " + ownerUsername + " site: " + siteKey +
			   " scheduled: " + scheduledTime + " start: " + startTime + " end: " + endTime +
			   " size: " + size + "/" + capacity + " serverTime: " + Singleton<TimeSyncStore>.Instance.CurrentServerTime;
	}

	private static DateTime? ToDateTime(int? timestamp)
	{
		return timestamp.HasValue ? KrakenUtility.TimestampToDateTime(timestamp.Value) : (DateTime?)null;
	}
}
