using System;
using System.Collections.Generic;

/// <summary>
/// One entry of the news feed as the server sends it: id, type, timestamp and a data map whose
/// keys depend on the type. The typed properties read the data map; a number that is absent reads
/// as NULL.
/// </summary>
public class Notice
{
	/// <summary>
	/// Stands for "no value" in the numeric properties read from data.
	/// </summary>
	public const int NULL = -1;

	public int id;
	public NoticeType type;
	public int timestamp;
	public Dictionary<string, object> data = new Dictionary<string, object>();

	public string message
	{
		get { return GetString("message"); }
	}

	public string fromUsername
	{
		get { return GetString("from_username"); }
	}

	public int combatInstanceId
	{
		get { return GetInt("combat_instance_id"); }
	}

	public int scoutInstanceId
	{
		get { return GetInt("scout_instance_id"); }
	}

	public int gatheringInstanceId
	{
		get { return GetInt("gathering_instance_id"); }
	}

	public long deletionHandle
	{
		get { return GetLong("deletion_handle"); }
	}

	/*
	 * Ally notices: the owner is the player who hired or dropped the ally, the ally is the player
	 * who was hired.
	 */

	public bool isAllyNotice
	{
		get
		{
			return type == NoticeType.ALLY_HIRE ||
				   type == NoticeType.ALLY_DROP ||
				   type == NoticeType.ALLY_REFUND ||
				   type == NoticeType.ALLY_SOLD;
		}
	}

	public int? ownerUserId
	{
		get { return GetNullableInt("owner_user_id"); }
	}

	public string ownerUsername
	{
		get { return GetString("owner_username"); }
	}

	public int ownerAvatarType
	{
		get { return GetInt("owner_avatar_type"); }
	}

	public int ownerAvatarId
	{
		get { return GetInt("owner_avatar_id"); }
	}

	public int? allyUserId
	{
		get { return GetNullableInt("ally_user_id"); }
	}

	public string allyUsername
	{
		get { return GetString("ally_username"); }
	}

	public int allyAvatarType
	{
		get { return GetInt("ally_avatar_type"); }
	}

	public int allyAvatarId
	{
		get { return GetInt("ally_avatar_id"); }
	}

	public long cost
	{
		get { return GetLong("cost", 0); }
	}

	public long previousCost
	{
		get { return GetLong("previous_cost", 0); }
	}

	public long profit
	{
		get { return GetLong("profit", 0); }
	}

	public long refund
	{
		get { return GetLong("refund", 0); }
	}

	/*
	 * Data helpers
	 */

	private object GetValue(string key)
	{
		object value;
		if (data == null || !data.TryGetValue(key, out value))
		{
			return null;
		}
		return value;
	}

	public string GetString(string key)
	{
		object value = GetValue(key);
		return value == null ? null : value.ToString();
	}

	public int GetInt(string key, int defaultValue = NULL)
	{
		object value = GetValue(key);
		return value == null ? defaultValue : Convert.ToInt32(value);
	}

	public int? GetNullableInt(string key)
	{
		object value = GetValue(key);
		return value == null ? (int?)null : Convert.ToInt32(value);
	}

	public long GetLong(string key, long defaultValue = NULL)
	{
		object value = GetValue(key);
		return value == null ? defaultValue : Convert.ToInt64(value);
	}
}
