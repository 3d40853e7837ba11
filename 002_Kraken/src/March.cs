/*
 * Models one march across the realm grid from a source tile to a destination tile, timed by server
 * timestamps, and derives from it where the march is, how far along it is and which label the UI
 * shows. Each coordinate and time field sits behind a setter that drops the cached direction, tile
 * positions or DateTime values when the raw value changes, so the lazy getters further down
 * recompute on their next read. GetCoordinate and GetPosition clamp to the source before the start
 * time and to the destination after the end time, and in between they step backwards from the
 * destination. The Current... properties pass the server time from TimeSyncStore, while the Get...
 * methods take an explicit time.
 */
using UnityEngine;
using System;

[System.Serializable]
public class March : RealmObject
{
	public static readonly float DEFAULT_MARCH_SPEED = 0.2f;

	private int _sourceX;
	public int sourceX
	{
		get
		{
			return _sourceX;
		}
		set
		{
			// Only a real change clears the caches: the direction and this endpoint's tile
			// position. Assigning the same value keeps them.
			if (value != _sourceX)
			{
				_sourceX = value;
				_direction = null;
				_sourcePosition = null;
			}
		}
	}

	private int _sourceY;
	public int sourceY
	{
		get
		{
			return _sourceY;
		}
		set
		{
			if (value != _sourceY)
			{
				_sourceY = value;
				_direction = null;
				_sourcePosition = null;
			}
		}
	}

	private int _destinationX;
	public int destinationX
	{
		get
		{
			return _destinationX;
		}
		set
		{
			if (value != _destinationX)
			{
				_destinationX = value;
				_direction = null;
				_destinationPosition = null;
			}
		}
	}

	private int _destinationY;
	public int destinationY
	{
		get
		{
			return _destinationY;
		}
		set
		{
			if (value != _destinationY)
			{
				_destinationY = value;
				_direction = null;
				_destinationPosition = null;
			}
		}
	}

	private int _sourceTime;
	public int sourceTime
	{
		get
		{
			return _sourceTime;
		}
		set
		{
			if (value != _sourceTime)
			{
				// The time setters clear only their own cached DateTime, because direction and
				// tile positions don't depend on times.
				_sourceTime = value;
				_sourceDateTime = null;
			}
		}
	}

	private int _destinationTime;
	public int destinationTime
	{
		get
		{
			return _destinationTime;
		}
		set
		{
			if (value != _destinationTime)
			{
				_destinationTime = value;
				_destinationDateTime = null;
			}
		}
	}

	private int _departureTime;
	public int departureTime
	{
		get
		{
			return _departureTime;
		}
		set
		{
			if (value != _departureTime)
			{
				_departureTime = value;
				_departureDateTime = null;
			}
		}
	}

	private int _arrivalTime;
	public int arrivalTime
	{
		get
		{
			return _arrivalTime;
		}
		set
		{
			if (value != _arrivalTime)
			{
				_arrivalTime = value;
				_arrivalDateTime = null;
			}
		}
	}

	/// <summary>
	/// Grid units per second. GetCoordinate multiplies it by seconds directly, and GetPosition also
	/// multiplies by TILE_SIZE to get world units.
	/// </summary>
	public float speed;

	public int? sourceSiteObjectType;
	public int? sourceSiteObjectId;

	public int? destinationSiteObjectType;
	public int? destinationSiteObjectId;

	public WorldModelType? stationingModelType;
	public int? stationingObjectType;
	public int? stationingObjectId;

	/// <summary>
	/// Unit vector from the source to the destination grid coordinates, filled lazily by direction.
	/// It is zero when both endpoints are the same tile.
	/// </summary>
	private Vector2? _direction;

	/// <summary>
	/// Comma-split description, filled on first read by the target properties. Field 0 is the name,
	/// 1 the group id, 2 the group tag, 3 the activity id and 4 the activity initiator id.
	/// </summary>
	private string[] descriptives;

	private DateTime? _departureDateTime;
	private DateTime? _arrivalDateTime;
	private DateTime? _sourceDateTime;
	private DateTime? _destinationDateTime;
	private Vector2? _sourcePosition;
	private Vector2? _destinationPosition;

	public RealmKey SourceSiteKey
	{
		get
		{
			return GetObjectKeyOrNull(sourceSiteObjectType, sourceSiteObjectId);
		}
	}

	public RealmKey DestinationSiteKey
	{
		get
		{
			return GetObjectKeyOrNull(destinationSiteObjectType, destinationSiteObjectId);
		}
	}

	public RealmKey ActivityObjectKey
	{
		get
		{
			return GetObjectKeyOrNull(stationingObjectType, stationingObjectId);
		}
	}

	public MarchType marchType
	{
		get
		{
			return (MarchType)objectType;
		}
	}

	public bool atDestination
	{
		get
		{
			// Turns true at destinationTime, the same point at which GetCoordinate and GetPosition
			// snap to the destination.
			var destinationDateTime = KrakenUtility.TimestampToDateTime(destinationTime);
			var currentServerTime = Singleton<TimeSyncStore>.Instance.CurrentServerTime;

			return currentServerTime >= destinationDateTime;
		}
	}

	public bool startedMarching
	{
		get
		{
			var currentServerTime = Singleton<TimeSyncStore>.Instance.CurrentServerTime;
			return currentServerTime >= SourceDateTime;
		}

	}

	public RealmCoordinate CurrentCoordinate
	{
		get
		{
			return GetCoordinate(Singleton<TimeSyncStore>.Instance.CurrentServerTime);
		}
	}

	public RealmCoordinate GetCoordinate(DateTime dateTime)
	{
		RealmCoordinate coordinate = new RealmCoordinate();

		// The destination is tested first, so if the source and destination times are equal, that
		// instant maps to the destination.
		if (dateTime >= DestinationDateTime)
		{
			coordinate.x = destinationX;
			coordinate.y = destinationY;
		}
		else if (dateTime <= SourceDateTime)
		{
			coordinate.x = sourceX;
			coordinate.y = sourceY;
		}
		else
		{       
			Vector2 dd = new Vector2(destinationX - sourceX, destinationY - sourceY).normalized;
			float nrSeconds = (float)(DestinationDateTime-dateTime).TotalSeconds;

			// Steps back from the destination by speed times remaining seconds, so the result
			// lands on the destination exactly at destinationTime. Example: source (0,0),
			// destination (30,40), speed 0.2 and 50 s left give direction (0.6,0.8) and offsets 6
			// and 8, so the coordinate is (24,32).
			coordinate.x = destinationX - Mathf.RoundToInt(dd.x * speed * nrSeconds);
			coordinate.y = destinationY - Mathf.RoundToInt(dd.y * speed * nrSeconds);
		}

		return coordinate;
	}

	public double CurrentProgress
	{
		get
		{
			return GetProgress(Singleton<TimeSyncStore>.Instance.CurrentServerTime);
		}
	}

	public double GetProgress(DateTime dateTime)
	{
		if (dateTime <= SourceDateTime)
		{
			return 0;
		}

		if (dateTime >= DestinationDateTime)
		{
			return 1;
		}

		// Reached only strictly between the two times, so the divisor is positive. Example: source
		// at t=100, destination at t=200, queried at t=150 gives 0.5.
		return (dateTime - SourceDateTime).TotalSeconds / (DestinationDateTime - SourceDateTime).TotalSeconds;
	}

	public Vector2 CurrentPosition
	{
		get
		{
			return GetPosition(Singleton<TimeSyncStore>.Instance.CurrentServerTime);
		}
	}

	public Vector2 GetPosition(DateTime dateTime)
	{
		if (dateTime <= SourceDateTime)
		{
			return SourcePosition;
		}

		if (dateTime >= DestinationDateTime)
		{
			return DestinationPosition;
		}

		// Same backward step as GetCoordinate, but in world units and unrounded, subtracted from
		// the destination tile's position.
		return DestinationPosition - direction * speed * (float)(DestinationDateTime - dateTime).TotalSeconds * RealmLayoutTileController.TILE_SIZE;
	}

	public Vector2 GetSmoothPosition(DateTime dateTime, Vector2 position)
	{
		if (dateTime <= SourceDateTime)
		{
			return SourcePosition;
		}
		if (dateTime >= DestinationDateTime)
		{
			return DestinationPosition;
		}

		// Moves the given display position a fraction deltaTime / remaining seconds toward the
		// destination, so it converges as arrival nears. Example: 2 s left and a 0.02 s frame move
		// it 1% of the way.
		return Vector2.Lerp(position, DestinationPosition, Time.deltaTime / (float)(DestinationDateTime - dateTime).TotalSeconds);
	}

	public float distanceToDestination
	{
		get
		{
			RealmCoordinate currentCoordinate = CurrentCoordinate;
			int dx = currentCoordinate.x - destinationX;
			int dy = currentCoordinate.y - destinationY;
			// Euclidean distance in grid units, measured from the rounded current coordinate.
			return Mathf.Sqrt(dx * dx + dy * dy);
		}
	}

	public bool isSpeededUp
	{
		get
		{
			// ActiveState turns null once the state's expiry passes, so a speedup counts only
			// while it is unexpired.
			return ActiveState.HasValue && ActiveState.Value == (int)MarchState.IS_SPEEDED_UP;
		}
	}

	public bool returning
	{
		get
		{
			// A march is treated as returning when its destination is a player site whose id
			// equals the march owner's user id.
			return (destinationSiteObjectType == (int)SiteObjectType.PLAYER &&
					destinationSiteObjectId.HasValue &&
					destinationSiteObjectId == ownerUserId);
		}
	}

	public bool isArriving
	{
		get
		{
			return !stationingModelType.HasValue && !returning;
		}
	}

	public Vector2 direction
	{
		get
		{
			if (!_direction.HasValue)
			{
				_direction = new Vector2(destinationX - sourceX, destinationY - sourceY).normalized;
			}

			return _direction.Value;
		}
	}

	public string action
	{
		get
		{
			return getAction(false);
		}
	}

	public string shortAction
	{
		get
		{
			return getAction(true);
		}
	}

	private string getAction(bool isShort)
	{
		// Labels are layered: first the base wording, then the resource-march override, then the
		// delayed-start override, and finally the stationing switch below, whose cases win over
		// all earlier steps.
		string action = (returning ? (isShort ? "Returning" : "Returning from") : (isShort ? "Marching" : "Marching to"));

		if (marchType == MarchType.USER_RESOURCE)
		{
			action = returning ? (isShort ? "Returning" : "Returning from") : (isShort ? "Sending resources" : "Sending resources to");
		}

		// A march that is delayed and hasn't reached its start time is still assembling. Rally
		// initiators show "Rallying", all others "Preparing".
		if (!returning && !startedMarching && delayed)
		{
			action = isRallyInitiator ? "Rallying" : "Preparing";
		}

		bool? hasNewGatherings = null;

		// Scans ongoing combat activities at the destination. An activity by this owner starting
		// exactly at arrivalTime sets true and stops the scan. One by another owner starting at or
		// after arrival sets false. An exact match found later still overrides an earlier false.
		if (marchType == MarchType.USER_GATHERING)
		{
			// Check if we have a gathering starting before me, or after
			foreach (var activity in Singleton<RealmStore>.Instance.GetOngoingCombatActivities(false, DestinationSiteKey))
			{
				// Found exact pair
				if (activity.startTime.HasValue &&
					activity.startTime.Value == arrivalTime &&
					activity.ownerUserId.HasValue &&
					activity.ownerUserId == ownerUserId)
				{
					hasNewGatherings = true;
					break;
				}
				// Or last one started to complete before arriving
				else if (activity.startTime.HasValue &&
						 activity.startTime.Value >= arrivalTime)
				{
					if (activity.ownerUserId.HasValue && activity.ownerUserId == ownerUserId)
					{
						continue;
					}

					hasNewGatherings = false;
				}
			}
		}

		// Only stationed marches reach this switch, and hasNewGatherings matters only in its
		// gathering case.
		if (isStationing)
		{
			switch (marchType)
			{
				case MarchType.USER_OFFENSIVE_STATIC:
				{
					action = "Attacking";
				}
				break;
				case MarchType.USER_SCOUTING:
				{
					action = "Scouting";
				}
				break;
				case MarchType.USER_CASTING:
				{
					action = "Casting";
				}
				break;
				case MarchType.USER_DEFENSIVE:
				{
					action = "Defending";
				}
				break;
				// Site collection keeps whatever label the earlier steps chose.
				case MarchType.USER_SITE_COLLECTION:
				break;
				case MarchType.USER_DEPOSIT:
				{
					action = isShort ? "Depositing" : "Gifting Resources";
				}
				break;
				case MarchType.USER_GATHERING:
				{
					if (hasNewGatherings != null && hasNewGatherings == true)
					{
						action = "Attacking";
					}
					else if (hasNewGatherings != null && hasNewGatherings == false)
					{
						action = "Defending";
					}
					else
					{
						// With no decisive combat activity, the label depends on the stationed
						// activity. It shows "Loading..." when that activity is missing, ended or
						// past its end by client time.
						var gathering = (Activity)null;
						Singleton<RealmStore>.Instance.activities.TryGetValue(ActivityObjectKey, out gathering);

						if (gathering == null || gathering.IsEnded || (gathering.EndDateTime.HasValue && gathering.EndDateTime.Value <= Singleton<TimeSyncStore>.Instance.CurrentClientTime))
						{
							action = "Loading...";
						}
						else
						{
							action = isShort ? "Gathering" : "Gathering Resources";
						}
					}
				}
				break;
				case MarchType.USER_RALLY_JOIN:
				{
					action = "Rallying";
				}
				break;
			}
		}

		return action;
	}

	public int actionX
	{
		get
		{
			// Returning marches report their source tile as the action location.
			return returning ? sourceX : destinationX;
		}
	}

	public int actionY
	{
		get
		{
			return returning ? sourceY : destinationY;
		}
	}

	public string targetName
	{
		get
		{
			if (descriptives == null) descriptives = description.Split(',');
			return descriptives[0];
		}
	}

	public int? targetGroupId
	{
		get
		{
			if (descriptives == null) descriptives = description.Split(',');
			// An empty second field means the target has no group. targetGroupTag then returns
			// null and displayTargetName shows only the name. Example: "Keep,7,ABC,," gives group
			// id 7 and the display name "[ABC]Keep".
			return descriptives[1].Equals(string.Empty) ? null : (int?)int.Parse(descriptives[1]);
		}
	}

	public string targetGroupTag
	{
		get
		{
			if (descriptives == null) descriptives = description.Split(',');
			return descriptives[1].Equals(string.Empty) ? null : descriptives[2];
		}
	}

	public string displayTargetName
	{
		get
		{
			if (descriptives == null) descriptives = description.Split(',');
			return descriptives[1].Equals(string.Empty) ? descriptives[0] : string.Format("[{0}]{1}", descriptives[2], descriptives[0]);
		}
	}

	public int? targetActivityId
	{
		get
		{
			if (descriptives == null) descriptives = description.Split(',');
			// Empty fourth and fifth fields yield null activity and initiator ids.
			return descriptives[3].Equals(string.Empty) ? null : (int?)int.Parse(descriptives[3]);
		}
	}

	public int? targetActivityInitiatorId
	{
		get
		{
			if (descriptives == null) descriptives = description.Split(',');
			return descriptives[4].Equals(string.Empty) ? null : (int?)int.Parse(descriptives[4]);
		}
	}

	public bool isInitiator
	{
		get
		{
			// Without a target activity the march counts as initiator. Otherwise the owner must
			// equal the activity's initiator id, and a null owner gives false.
			return targetActivityId.HasValue ? (ownerUserId.HasValue && ownerUserId == targetActivityInitiatorId) : true;
		}
	}

	public bool recallable
	{
		get
		{
			// Only the owner can recall, and only outgoing marches that are not rally joins.
			return OwnedByMe &&
				   !returning &&
				   marchType != MarchType.USER_RALLY_JOIN;
		}
	}

	public bool speedable
	{
		get
		{
			// A speedup is offered while no unexpired speedup state is active and the march hasn't
			// reached destinationTime.
			return OwnedByMe && !isSpeededUp && !atDestination;
		}
	}

	public bool sendbackable
	{
		get
		{
			// Defensive marches headed to the current user's own player site can be sent back by
			// that user, who need not be the owner.
			return marchType == MarchType.USER_DEFENSIVE &&
				   destinationSiteObjectType == (int)SiteObjectType.PLAYER &&
				   destinationSiteObjectId == UserStore.Instance.gameUser.userId &&
				   !returning;
		}
	}

	public bool isStationing
	{
		get
		{
			return stationingModelType != null;
		}
	}

	public bool inActivity
	{
		get
		{
			return stationingModelType != null && stationingModelType == WorldModelType.ACTIVITY;
		}
	}

	public bool inSite
	{
		get
		{
			return stationingModelType != null && stationingModelType == WorldModelType.SITE;
		}
	}

	public bool delayed
	{
		get
		{
			// Any difference between the two timestamps counts as delayed. DepartureDelay gives
			// the signed difference.
			return sourceTime != departureTime;
		}
	}

	public bool isRallyInitiator
	{
		get
		{
			// This flag switches both the "Rallying" label and which config price speedupCost
			// returns.
			return  marchType == MarchType.USER_OFFENSIVE_STATIC &&
					level.HasValue &&
					level.Value == 2;
		}
	}

	public int speedupCost
	{
		get
		{
			return isRallyInitiator ? Singleton<ConfigStore>.Instance.GameConfig.pricing.rallyMarchSpeedupPointCost : Singleton<ConfigStore>.Instance.GameConfig.pricing.marchSpeedupPointCost;
		}
	}

	public bool isTeleportingMarch
	{
		get
		{
			// True only for casting marches that carry a spell component with this exact id.
			if (marchType != MarchType.USER_CASTING)
			{
				return false;
			}

			if (components == null || components.Count <= 0)
			{
				return false;
			}

			foreach (var component in components)
			{
				if (component.componentType == RealmComponentType.SPELL &&
					component.componentId == 1901000001)
				{
					return true;
				}
			}

			return false;
		}
	}

	/*
	 * Position Helpers
	 */

	public bool IsInRange(RealmRange range)
	{
		RealmCoordinate currentCoordinate = CurrentCoordinate;
		return range.Contains(currentCoordinate.x, currentCoordinate.y);
	}

	public bool WillPassRange(RealmRange range)
	{
		// Tests only the remaining leg, from the current coordinate to the destination.
		// PathInRange tests the whole source-to-destination segment.
		RealmCoordinate currentCoordinate = CurrentCoordinate;
		RealmCoordinate destinationCoordinate = new RealmCoordinate()
		{
			x = destinationX,
			y = destinationY
		};

		return RealmMath.Intersect(currentCoordinate, destinationCoordinate, range);
	}

	public bool PathInRange(RealmRange range)
	{
		RealmCoordinate sourceCoordinate = new RealmCoordinate()
		{
			x = sourceX,
			y = sourceY
		};

		RealmCoordinate destinationCoordinate = new RealmCoordinate()
		{
			x = destinationX,
			y = destinationY
		};

		return RealmMath.Intersect(sourceCoordinate, destinationCoordinate, range);
	}

	public int DepartureDelay
	{
		get
		{
			// Example: sourceTime 1060 and departureTime 1000 give a delay of 60.
			return sourceTime - departureTime;
		}
	}

	public int ArrivalDelay
	{
		get
		{
			// Example: arrivalTime 2030 and destinationTime 2000 give a delay of 30.
			return arrivalTime - destinationTime;
		}
	}

	public DateTime DepartureDateTime
	{
		get
		{
			// The four DateTime caches are refilled only after their time setter clears them.
			if (!_departureDateTime.HasValue)
			{
				_departureDateTime = KrakenUtility.TimestampToDateTime(departureTime);
			}

			return _departureDateTime.Value;
		}
	}

	public DateTime ArrivalDateTime
	{
		get
		{
			if (!_arrivalDateTime.HasValue)
			{
				_arrivalDateTime = KrakenUtility.TimestampToDateTime(arrivalTime);
			}

			return _arrivalDateTime.Value;
		}
	}

	public DateTime SourceDateTime
	{
		get
		{
			if (!_sourceDateTime.HasValue)
			{
				_sourceDateTime = KrakenUtility.TimestampToDateTime(sourceTime);
			}

			return _sourceDateTime.Value;
		}
	}

	public DateTime DestinationDateTime
	{
		get
		{
			if (!_destinationDateTime.HasValue)
			{
				_destinationDateTime = KrakenUtility.TimestampToDateTime(destinationTime);
			}

			return _destinationDateTime.Value;
		}
	}

	public Vector2 SourcePosition
	{
		get
		{
			if (!_sourcePosition.HasValue)
			{
				// Tile positions are cached until sourceX/sourceY or destinationX/destinationY
				// change through their setters.
				_sourcePosition = RealmLayoutTileController.GetTilePosition(sourceX, sourceY);
			}

			return _sourcePosition.Value;
		}
	}

	public Vector2 DestinationPosition
	{
		get
		{
			if (!_destinationPosition.HasValue)
			{
				_destinationPosition = RealmLayoutTileController.GetTilePosition(destinationX, destinationY);
			}

			return _destinationPosition.Value;
		}
	}

	/*
	 * Misc
	 */

	public string ToDebugString()
	{
		// Reads action, so building the debug text can query RealmStore for gathering marches.
		return key + " - " + "owner: " + ownerUsername + " action: " + action + " departureTime: " + DepartureDateTime + " arrivalTime: " + ArrivalDateTime + " serverTime: " + Singleton<TimeSyncStore>.Instance.CurrentServerTime;
	}
}
