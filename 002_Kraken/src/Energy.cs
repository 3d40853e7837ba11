using System;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// A refilling energy (PvE energy, healing energy...). The server gives the amount at lastUpdated
/// (server timestamp), the cap and rate, the energy gained per second while below the cap. Items
/// may lift the amount above the cap; it then no longer refills.
/// </summary>
[Serializable]
public class Energy
{
	public int energyType;
	public float amount;
	public float cap;
	public float rate;
	public int lastUpdated;

	/// <summary>
	/// The amount now, refilled since lastUpdated up to the cap.
	/// </summary>
	[JsonIgnore]
	public float CurrentAmount
	{
		get
		{
			if (amount >= cap || rate <= 0)
			{
				return amount;
			}
			float elapsed = Mathf.Max(0f, (float)(TimeSyncStore.Instance.CurrentServerTimestamp - lastUpdated));
			return Mathf.Min(cap, amount + elapsed * rate);
		}
	}

	/// <summary>
	/// Whole points the player has now.
	/// </summary>
	[JsonIgnore]
	public int DisplayedAmount
	{
		get { return Mathf.FloorToInt(CurrentAmount); }
	}

	/// <summary>
	/// Seconds until full, 0 when full.
	/// </summary>
	[JsonIgnore]
	public float TimeToFull
	{
		get { return TimeToFullFromAmount(CurrentAmount); }
	}

	/// <summary>
	/// Seconds to go from amountFrom to the cap.
	/// </summary>
	public float TimeToFullFromAmount(float amountFrom)
	{
		if (amountFrom >= cap || rate <= 0)
		{
			return 0f;
		}
		return (cap - amountFrom) / rate;
	}

	/// <summary>
	/// Seconds until the next whole point, or -1 when full (nothing more comes).
	/// </summary>
	[JsonIgnore]
	public float TimeToRefresh
	{
		get
		{
			float current = CurrentAmount;
			if (current >= cap || rate <= 0)
			{
				return -1f;
			}
			float toNextPoint = Mathf.Floor(current) + 1f - current;
			return toNextPoint / rate;
		}
	}
}
