using System.Collections;
using System.Collections.Generic;
using System.Text;
using JALMELIO.Utility;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Collects client metrics and sends them to the server in batches. Counting metrics with the same
/// name are summed until the next flush; other metrics are sent as added. Once started, the flush
/// routine sends the batch every FLUSH_PERIOD seconds.
/// </summary>
public class KrakenClientMetrics
{
	public const float FLUSH_PERIOD = 10f;
	public const string METRIC_PREFIX = "kraken.client";

	readonly List<ClientMetric> pending = new List<ClientMetric>();
	readonly Dictionary<string, ClientMetric> pendingCounters = new Dictionary<string, ClientMetric>();
	CoroutineFunction flushRoutine;

	/// <summary>
	/// "kraken.client.[region.]name[.username]": the region is the app server the client talks to,
	/// left out with removeRegion; the player's name is appended with appendUsername. Lower case,
	/// with characters other than letters, digits, '-' and '_' inside a part replaced by '_'.
	/// </summary>
	public string FormatMetricName(string name, bool removeRegion, bool appendUsername)
	{
		var builder = new StringBuilder(METRIC_PREFIX);
		if (!removeRegion && KrakenConfig.Instance != null && KrakenConfig.Instance.serverConfiguration != null)
		{
			builder.Append('.').Append(Sanitize(KrakenConfig.Instance.serverConfiguration.AppServerUrl, false));
		}
		builder.Append('.').Append(Sanitize(name, true));
		if (appendUsername && UserStore.Instance != null && UserStore.Instance.gameUser != null)
		{
			builder.Append('.').Append(Sanitize(UserStore.Instance.gameUser.username, false));
		}
		return builder.ToString();
	}

	/// <summary>
	/// Dots separate the parts of a metric name, so they are kept only where the caller's name
	/// uses them.
	/// </summary>
	static string Sanitize(string part, bool keepDots)
	{
		var result = (part ?? string.Empty).ToLowerInvariant().ToCharArray();
		for (int i = 0; i < result.Length; i++)
		{
			char c = result[i];
			bool allowed = (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || (keepDots && c == '.');
			if (!allowed)
			{
				result[i] = '_';
			}
		}
		return new string(result);
	}

	/// <summary>
	/// Sends one metric at once, outside the batch (e.g. a load time measured once).
	/// </summary>
	public void SendMetric(ClientMetric metric)
	{
		if (metric == null || metric.type == ClientMetric.MetricType.INVALID || KrakenApplication.Instance == null)
		{
			return;
		}
		var copy = new ClientMetric();
		metric.CopyTo(copy);
		MetricsManager.SendClientMetric(copy, null, delegate (JObject data, string message)
		{
			Logging.LogWarning("{0}: could not send metric {1}: {2}", Logging.GetLogPrefix(this), copy.name, message);
		}, false);
	}

	/// <summary>
	/// Takes a copy of the metric, so the caller may reuse its object.
	/// </summary>
	public void AddMetric(ClientMetric metric)
	{
		if (metric == null || metric.type == ClientMetric.MetricType.INVALID)
		{
			return;
		}
		if (metric.type == ClientMetric.MetricType.COUNTING)
		{
			ClientMetric counter;
			if (pendingCounters.TryGetValue(metric.name, out counter))
			{
				counter.value += metric.value;
				return;
			}
			counter = new ClientMetric();
			metric.CopyTo(counter);
			pendingCounters[metric.name] = counter;
			pending.Add(counter);
			return;
		}
		var copy = new ClientMetric();
		metric.CopyTo(copy);
		pending.Add(copy);
	}

	/// <summary>
	/// Sends the pending metrics; nothing is sent when there are none. A failed send is
	/// logged and its metrics dropped.
	/// </summary>
	void Flush()
	{
		if (pending.Count == 0 || KrakenApplication.Instance == null || KrakenApplication.Instance.remoteClient == null)
		{
			return;
		}
		var batch = pending.ToArray();
		pending.Clear();
		pendingCounters.Clear();
		MetricsManager.SendClientMetrics(batch, null, delegate (JObject data, string message)
		{
			Logging.LogWarning("{0}: could not send {1} metrics: {2}", Logging.GetLogPrefix(this), batch.Length, message);
		}, false);
	}

	/// <summary>
	/// Starts the periodic flush; a second call does nothing.
	/// </summary>
	public void StartFlushRoutine()
	{
		if (flushRoutine != null || CoroutineRunner.Instance == null)
		{
			return;
		}
		flushRoutine = FlushRoutine;
		CoroutineRunner.Instance.StartCoroutine(flushRoutine, null);
	}

	IEnumerator FlushRoutine()
	{
		while (true)
		{
			yield return new WaitForSeconds(FLUSH_PERIOD);
			Flush();
		}
	}
}
