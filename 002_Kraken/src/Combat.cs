using System;
using System.Collections.Generic;

/// <summary>
/// A combat result as the server sends it under "combats": who attacked whom, where, when, how it
/// ended, every participant and the loot per user id. processedData is the report for the signed-in
/// user, built on first read.
/// </summary>
public class Combat
{
	public int combatInstanceId;

	public SiteType attackerType;
	public int attackerId;
	public string attackerName;
	public int? attackerGroupId;
	public string attackerGroupName;

	public SiteType defenderType;
	public int defenderId;
	public string defenderName;
	public int? defenderGroupId;
	public string defenderGroupName;

	/// <summary>
	/// The realm site the fight took place at and its tile; a land PvE fight in the city has a
	/// landId instead.
	/// </summary>
	public SiteType siteType;
	public int siteId;
	public int x;
	public int y;
	public int? landId;

	public int startTime;
	public int endTime;

	public bool rally;
	public bool completed;
	public bool attackerSuccess;
	public CombatResult result;
	/// <summary>
	/// Whether the defending site is still there after the fight (a beaten PvE may vanish).
	/// </summary>
	public bool targetSurvival;
	public long defenderReinforceSize;

	/// <summary>
	/// The follow-up combat that settled this one, if any.
	/// </summary>
	public int? resultCombatInstanceId;

	public bool viewed;

	public List<CombatParticipant> participants = new List<CombatParticipant>();
	public Dictionary<int, List<CombatLoot>> loots;

	[NonSerialized]
	private ProcessedCombatData _processedData;

	public ProcessedCombatData processedData
	{
		get
		{
			if (_processedData == null)
			{
				_processedData = ProcessDataAsUser(UserStore.Instance.gameUser.userId);
			}
			return _processedData;
		}
	}

	/// <summary>
	/// The report as another participant sees it (a shared battle report).
	/// </summary>
	public ProcessedCombatData ProcessDataAsUser(int userId)
	{
		return new ProcessedCombatData(this, userId);
	}

	public RealmKey SiteKey
	{
		get
		{
			return RealmObject.GetObjectKey((int)siteType, siteId);
		}
	}

	public DateTime StartDateTime
	{
		get
		{
			return KrakenUtility.TimestampToDateTime(startTime);
		}
	}

	/// <summary>
	/// Settled the moment it started, without a fight shown over time.
	/// </summary>
	public bool IsInstant
	{
		get
		{
			return endTime <= startTime;
		}
	}

	public bool IsRallyCombat
	{
		get
		{
			return rally;
		}
	}

	public bool IsLandPve
	{
		get
		{
			return landId.HasValue;
		}
	}

	public bool IsWorldPve
	{
		get
		{
			return !IsLandPve && defenderType == SiteType.WORLD_PVE;
		}
	}

	public bool IsPvp
	{
		get
		{
			return attackerType == SiteType.USER_CITY && defenderType == SiteType.USER_CITY;
		}
	}

	public bool IsPlayerAttacker
	{
		get
		{
			return attackerType == SiteType.USER_CITY && attackerId == UserStore.Instance.gameUser.userId;
		}
	}
}
