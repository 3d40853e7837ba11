/*
 * Keeps the client's estimate of server time. A "server_time" response records the offset between
 * the client's UTC clock and the server's clock, and server time is derived as current UTC minus
 * that offset. Before any sync the offset is zero, so server time equals client UTC.
 */
using UnityEngine;
using System;

public class TimeSyncStore : KrakenBaseStore<TimeSyncStore> {
	private DateTime lastSyncServerTime;

	private DateTime lastSyncClientTime;

	private TimeSpan clientServerTimeDifference;

	/// <summary>
	/// Starts at Int32.MinValue so the first CurrentServerTime read never matches a real frame
	/// count and always computes.
	/// </summary>
	private int currentFrameCount = Int32.MinValue;

	private DateTime cachedCurrentServerTime;

	public TimeSyncStore() {
		KrakenApplication.Instance.remoteClient.AddResponseHook<int>("server_time", this, this.OnTimeUpdate, null, null);
	}


	public void OnTimeUpdate(int serverTime) {
		this.lastSyncClientTime = DateTime.UtcNow;
		this.lastSyncServerTime = KrakenUtility.TimestampToDateTime(serverTime);
		// Positive when the client clock runs ahead; for example, a client 10 seconds fast gives
		// +10s, and server time becomes UtcNow minus 10s.
		this.clientServerTimeDifference = this.lastSyncClientTime - this.lastSyncServerTime;

	}

	public TimeSpan ClientServerTimeDifference {
		get {
			return this.clientServerTimeDifference;
		}
	}

	public DateTime CurrentClientTime {
		get {
			return DateTime.UtcNow;
		}
	}

	public double CurrentClientTimestamp {
		get {
			return KrakenUtility.DatetimeToTimestamp(this.CurrentClientTime);
		}
	}

	/// <summary>
	/// Computed at most once per Unity frame, so every read within a frame returns the same
	/// instant.
	/// </summary>
	public DateTime CurrentServerTime {
		get {
			int currentFrameCount = Time.frameCount;
			if(this.currentFrameCount != currentFrameCount) {
				this.cachedCurrentServerTime = DateTime.UtcNow - this.ClientServerTimeDifference;
				this.currentFrameCount = currentFrameCount;
			}
			return this.cachedCurrentServerTime;
		}
	}

	/// <summary>
	/// Skips Time.frameCount, which Unity allows only on the main thread, and computes the value
	/// fresh on each call.
	/// </summary>
	public DateTime CurrentServerTimeThreadSafe {
		get {
			return DateTime.UtcNow - this.ClientServerTimeDifference;
		}
	}

	public double CurrentServerTimestamp {
		get {
			return KrakenUtility.DatetimeToTimestamp(this.CurrentServerTime);
		}
	}

	public TimeSpan TimeRemained(int serverTimeStamp) {
		return TimeRemained(KrakenUtility.TimestampToDateTime(serverTimeStamp));
	}

	/// <summary>
	/// Negative once the given server time has passed.
	/// </summary>
	public TimeSpan TimeRemained(DateTime serverTime) {
		return serverTime - this.CurrentServerTime;
	}
}
