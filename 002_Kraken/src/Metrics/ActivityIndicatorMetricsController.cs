/*
 * Measures what percentage of unscaled frame time the activity indicator is running, in windows of
 * 30 seconds. Each finished window goes to clientMetrics.AddMetric as a timing metric. Update
 * feeds each frame's delta and the indicator state into one ActiveTimeAccumulator, which is
 * cleared after every upload. Pause and resume events, subscribed in Start, keep paused time out
 * of the windows.
 */
using UnityEngine;
using System;

namespace Metrics {
  public class ActivityIndicatorMetricsController : MonoBehaviour {
    private TimeSpan requiredSampleLength = TimeSpan.FromSeconds(30);
    private ActiveTimeAccumulator accumulator = new ActiveTimeAccumulator();

    private bool ignoreAllFrames = false;
    /// <summary>
    /// Set on resume so that the first frame afterwards, whose delta spans the pause, is dropped.
    /// </summary>
    private bool ignoreLastFrame = false;

    private ClientMetric metricToUpload;

    private void Start() {
      KrakenApplication.Instance.OnApplicationPaused += ApplicationWasPaused;
      KrakenApplication.Instance.OnApplicationResumed += ApplicationWasResumed;

      bool removeRegion = true;
      bool appendUsername = true;
      var metricName = KrakenApplication.Instance.clientMetrics.FormatMetricName("activity_indicator_rate", removeRegion, appendUsername);
      // The metric object is built once, and its value is overwritten for each window.
      metricToUpload = new ClientMetric(metricName, 0, ClientMetric.MetricType.TIMING);
    }

    private void ApplicationWasPaused() {
      ignoreAllFrames = true;
    }

    private void ApplicationWasResumed() {
      ignoreAllFrames = false;
      ignoreLastFrame = true;
    }

    private void Update() {
      if (ignoreAllFrames) {
        return;
      }

      if (ignoreLastFrame) {
        ignoreLastFrame = false;
        return;
      }

      var deltaTime = TimeSpan.FromSeconds(Time.unscaledDeltaTime);
      bool active = ActivityIndicatorController.IsRunning;

      TimeSpan totalTime = accumulator.TotalTime + deltaTime;

      if (totalTime > requiredSampleLength) {
        // Check if we're over the required sample time
        TimeSpan overflow = totalTime - requiredSampleLength;
        deltaTime -= overflow;

        accumulator.AddSample(overflow, active);

        double percentage = accumulator.GetPercentage();
        // The value is truncated, so 12.9 percent active uploads as 12.
        metricToUpload.value = (int) percentage;
        KrakenApplication.Instance.clientMetrics.AddMetric(metricToUpload);

        accumulator.Clear();
      }

      accumulator.AddSample(deltaTime, active);   
    }
  }
}
