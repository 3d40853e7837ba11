/*
 * Batches client-side metric values and sends them to the server. ClientMetric is a mutable record
 * of name, integer value and type, and CopyTo and SetValues let callers reuse instances.
 * MetricsManager turns each metric with a valid type into a JSON object with a short unit code. It
 * then sends the whole list as one JSON string.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using JALMELIO;


public class ClientMetric {
    public string name;
    public int value;
    public MetricType type;

    /// <summary>
    /// Defaults the type to INVALID, so SendClientMetrics skips a default-built metric until its
    /// type is set.
    /// </summary>
    public ClientMetric() {
        name = string.Empty;
        value = 0;
        type = MetricType.INVALID;
    }
    public ClientMetric(string name, int value, MetricType type) {
        this.name = name;
        this.value = value;
        this.type = type;
    }

    /// <summary>
    /// Overwrites the fields of an existing instance instead of creating a new one, so other must
    /// not be null.
    /// </summary>
    public void CopyTo(ClientMetric other) {
        other.name = name;
        other.value = value;
        other.type = type;
    }

    public void SetValues(string name, int value, MetricType type) {
        this.name = name;
        this.value = value;
        this.type = type;
    }

    public enum MetricType {
        INVALID,
        COUNTING,
        TIMING,
        GAUGE,
        SET
    }
}

public class MetricsManager : BaseManager {

    /// <summary>
    /// INVALID has no entry. SendClientMetrics skips INVALID before the lookup, so every type that
    /// reaches the lookup has a code.
    /// </summary>
    private static Dictionary<ClientMetric.MetricType, string> metricTypeToName = new Dictionary<ClientMetric.MetricType, string> {
        { ClientMetric.MetricType.COUNTING, "c" },
        { ClientMetric.MetricType.TIMING, "ms" },
        { ClientMetric.MetricType.GAUGE, "g" },
        { ClientMetric.MetricType.SET, "s" }
    };

    public static void SendClientMetric(ClientMetric metric, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
        // Wraps the single metric in a one-element array and reuses the batch path.
        SendClientMetrics(new ClientMetric[] { metric }, success, failure, retry);
    }

    public static void SendClientMetrics(IEnumerable<ClientMetric> clientMetrics, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true) {
        JArray metricsJson = new JArray();
        foreach (ClientMetric metric in clientMetrics) {
            // INVALID metrics are dropped without any error or callback.
            if (metric.type == ClientMetric.MetricType.INVALID) {
                continue;
            }

            var metricJson = new JObject();
            metricJson["metric_name"] = metric.name;
            metricJson["value"] = metric.value;
            metricJson["metric_type"] = metricTypeToName[metric.type];
            metricsJson.Add(metricJson);
        }

        // The array goes out as text. For example, ("load", 120, TIMING) becomes
        // [{"metric_name":"load","value":120,"metric_type":"ms"}], and an empty or all-INVALID
        // input still sends "[]".
        Dictionary<string, object> requestParams = new Dictionary<string, object>() {
            { "client_metrics_list", metricsJson.ToString() },
        };
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/metrics/send_client_metrics/", requestParams, success, failure, retry);
    }

}
