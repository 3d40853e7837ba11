/*
 * Base for objects placed in a realm world, carrying type and id, ownership, a state with optional
 * expiry, and attached components. The key is built lazily as a RealmKey and dropped whenever
 * objectType or objectId changes. Static helpers build keys from values, from nullable pairs, or
 * from text such as RealmKey.ToString writes. Ownership checks compare against the current user
 * and group stores.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class RealmObject
{
	public int worldId;

	private int _objectType;
	public int objectType
	{
		get
		{
			return _objectType;
		}
		set
		{
			if (value != _objectType)
			{
				_objectType = value;
				_key = null;
			}
		}
	}

	private int _objectId;
	public int objectId
	{
		get
		{
			return _objectId;
		}
		set
		{
			if (value != _objectId)
			{
				_objectId = value;
				_key = null;
			}
		}
	}

	public int? ownerUserId;
	public string ownerUsername;

	public int? ownerGroupId;
	public string ownerGroupName;

	public string name;
	public string description;
	public int? level;
	public ulong? size;
	public int? state;
	public int? stateExpiryTime;

	public List<RealmComponent> components;

	public int timestamp;

	private RealmKey _key;
	public RealmKey key
	{
		get
		{
			if (_key == null)
			{
				_key = GetObjectKey(objectType, objectId);
			}

			return _key;
		}
	}

	public static RealmKey GetObjectKey(int objectType, int objectId)
	{
		return new RealmKey(objectType, objectId);
	}

	public static RealmKey GetObjectKey(string serializedKey)
	{
		// Takes the first two signed integers in the text. "(3, -42)" yields type 3 and id -42,
		// and text with fewer than two numbers returns null.
		MatchCollection matches = Regex.Matches(serializedKey, @"-?\d+");
		if (matches.Count > 1)
		{
			int objectType = int.Parse(matches[0].Value);
			int objectId = int.Parse(matches[1].Value);
			return RealmObject.GetObjectKey(objectType, objectId);
		}
		return null;
	}

	public static RealmKey GetObjectKeyOrNull(int? objectType, int? objectId)
	{
		// Both parts must be present; a lone type or id gives null.
		if (objectType.HasValue && objectId.HasValue)
		{
			return GetObjectKey(objectType.Value, objectId.Value);
		}
		return null;
	}

	public string displayName
	{
		get
		{
			// Unowned objects show their own name. Owned objects show the owner, prefixed
			// "[group]" when the owner has a group.
			if (!ownerUserId.HasValue)
			{
				return name;
			}

			if (ownerGroupId.HasValue)
			{
				return string.Format("[{0}]{1}", ownerGroupName, ownerUsername);
			}

			return ownerUsername;
		}
	}

	public int? ActiveState
	{
		get
		{
			// Without an expiry the state holds indefinitely. With one, it counts only while the
			// expiry is later than the current server time.
			if (state == null || stateExpiryTime == null)
			{
				return state;
			}

			var expiryTime = KrakenUtility.TimestampToDateTime(stateExpiryTime.Value);

			return expiryTime > Singleton<TimeSyncStore>.Instance.CurrentServerTime ? state : null;
		}
	}

	public bool OwnedByMe
	{
		get
		{
			return ownerUserId.HasValue && ownerUserId.Value == UserStore.Instance.gameUser.userId;
		}
	}

	public bool OwnedByMyClan
	{
		get
		{
			return ownerGroupId.HasValue && ownerGroupId == Singleton<GroupStore>.Instance.groupId;
		}
	}

	public bool OwnedByMeOrMyClan
	{
		get
		{
			return OwnedByMyClan || OwnedByMe;
		}
	}

	public ulong GetAccumulatedComponentSize(RealmComponentType componentType)
	{
		// Sums the sizes of all components of the given type. A null list or no match gives 0.
		ulong accumulatedComponentSize = 0;

		if (components != null)
		{
			foreach (var component in components)
			{
				if (component.componentType == componentType)
				{
					accumulatedComponentSize += component.size;
				}
			}
		}

		return accumulatedComponentSize;
	}

	public string GetComponentsString()
	{
		string componentsString = string.Empty;

		if (components == null)
		{
			componentsString += "components is null";
		}
		else
		{
			// Debug text with one line per component: type, id, level and size.
			componentsString += "components has " + this.components.Count + " components" + "\n";
			foreach (var component in components)
			{
				componentsString += component.componentType.ToString() + " " + component.componentId + " " + component.level + " " + component.size + "\n";
			}
		}
		return componentsString;
	}
}
