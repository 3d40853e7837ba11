/*
 * Running totals for the metrics controllers: ActiveTimeAccumulator sums total and active time to
 * report a percentage, and AverageAccumulator keeps a running mean with its sample count.
 */
using System;

namespace Metrics {
  public class ActiveTimeAccumulator {
    private TimeSpan activeTime = TimeSpan.Zero;

    private TimeSpan totalTime = TimeSpan.Zero;
    public TimeSpan TotalTime {
      get { return totalTime; }
    }

    public ActiveTimeAccumulator() {
      Clear();
    }

    public void Clear() {
      activeTime = TimeSpan.Zero;
      totalTime = TimeSpan.Zero;
    }

    public void AddSample(TimeSpan span, bool active) {
      if (active) {
        activeTime += span;
      }
      totalTime += span;
    }

    public double GetPercentage() {
      // With no samples both totals are zero and the division yields NaN;
      // ActivityIndicatorMetricsController only asks after a full window.
      return (activeTime.TotalMilliseconds / totalTime.TotalMilliseconds) * 100;
    }
  }

  public class AverageAccumulator {
    private float average;
    public float Average {
      get { return average; }
    }

    private int samples;
    public int Samples {
      get { return samples; }
    }

    public AverageAccumulator() {
      Clear();
    }

    public void Clear() {
      average = 0f;
      samples = 0;
    }

    public void AddSample(float value) {
        float startingSamples = samples;
        float specialFraction = 1f / (startingSamples + 1f);
        // Incremental mean: with 3 samples averaging 16 and a new value of 20, the fraction is
        // 0.25, so the result is 0.75*16 + 0.25*20 = 17.
        average = (specialFraction * startingSamples) * average + (specialFraction * value);
        // checked throws OverflowException at int.MaxValue, and FPSMetricsController catches it.
        samples = checked(samples + 1);
    }
  }
}
