/*
 * Times a named operation in wall-clock milliseconds. StartContext stamps the current UTC time
 * into a TimingMetricContext held by the caller. EndContext measures the time since that stamp and
 * passes it straight to SendMetric as a timing metric. The context is a struct passed by ref, so
 * the stamp lands in the caller's variable; StartContext must run first, or StartTime stays at its
 * default.
 */
using System;

using JALMELIO.Utility;

namespace Metrics {
  public struct TimingMetricContext {
    public string name;

    private DateTime startTime;
    public DateTime StartTime {
      get { return startTime; }
    }

    public void Start(DateTime startTime) {
      this.startTime = startTime;
    }
  }

	public class ClientLoadTimeMetricsController {
    private ClientMetric metricToSubmit;

    public ClientLoadTimeMetricsController() {
      metricToSubmit = new ClientMetric();
    }

    public void StartContext(ref TimingMetricContext context) {
      DateTime now = DateTime.UtcNow;
      context.Start(now);
    }

    public void EndContext(ref TimingMetricContext context) {
      // Without a name, nothing is sent and the start stamp is left untouched.
      if (context.name == null) {
        Logging.LogError("timing metric context has no name set, cancelling upload");
        return;
      }

      DateTime now = DateTime.UtcNow;
      Double elapsedRealtimeMs = (now - context.StartTime).TotalMilliseconds;

      bool removeRegion = true;
      bool appendUsername = true;
      var metricName = KrakenApplication.Instance.clientMetrics.FormatMetricName(context.name, removeRegion, appendUsername);
      metricToSubmit.SetValues(metricName, (int)elapsedRealtimeMs, ClientMetric.MetricType.TIMING);
      KrakenApplication.Instance.clientMetrics.SendMetric(metricToSubmit);
    }
   }
}
