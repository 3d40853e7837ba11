/*
 * Tracks average unscaled milliseconds per frame under seven contexts, split by city or realm
 * view, by UI stack presence and by realm camera movement. Each context's average goes to
 * AddMetric as a timing metric once it has gathered 30 seconds of frame time. The camera, UI stack
 * and realm camera position callbacks only mark the context set dirty; LateUpdate rebuilds
 * activeContexts through CalculateContext before sampling. Pause and resume events stop sampling
 * while paused and drop the first frame after resume.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using JALMELIO.Utility;

namespace Metrics {
  public class FPSMetricsController : MonoBehaviour {
    /// <summary>
    /// Pairs a reusable ClientMetric with a running average of frame milliseconds and the frame
    /// time summed toward the 30-second window.
    /// </summary>
    public class FPSMetricContext {
      private TimeSpan totalTime;

      private ClientMetric metric;
      private AverageAccumulator accumulator;

      public FPSMetricContext(string name) {
        metric = new ClientMetric(name, 0, ClientMetric.MetricType.TIMING);
        accumulator = new AverageAccumulator();
        totalTime = TimeSpan.Zero;
      }

      public TimeSpan TotalTime {
        get { return totalTime; }
      }

      public string Name {
        get { return metric.name; }
      }

      /// <summary>
      /// Both arguments describe the same frame: span adds to the window total and milliseconds to
      /// the average.
      /// </summary>
      public void AddSample(TimeSpan span, float milliseconds) {
        totalTime += span;
        accumulator.AddSample(milliseconds);
      }

      /// <summary>
      /// Returns the context's own ClientMetric instance with its value set to the truncated
      /// average, after resetting the average and the window total.
      /// </summary>
      public ClientMetric Flush() {
        metric.value = (int) accumulator.Average;
        accumulator.Clear();
        totalTime = TimeSpan.Zero;

        return metric;
      }
    }

    /**
     * Contexts
     */

    // Total context on city view
    private FPSMetricContext cityOverallContext;

    // Context when you're on the city view and have no UI components on top
    private FPSMetricContext cityWithNoUIStackContext;

    // Context when you're on the city view and have UI components on top
    private FPSMetricContext cityWithUIStackContext;

    // Total context on realm view
    private FPSMetricContext realmOverallContext;

    // Context when you're on the realm view, have no UI components on top and no input is happening
    private FPSMetricContext realmIdleWithNoUIStackContext;

    // Context when you're on the realm view, have no UI components on top and any input is happening
    private FPSMetricContext realmPanningWithNoUIStackContext;

    // Context when you're on the realm view and have UI components on top
    private FPSMetricContext realmWithUIStackContext;

    /**
     * Cache variables
     */
    private HashSet<FPSMetricContext> activeContexts = new HashSet<FPSMetricContext>();

    /// <summary>
    /// Set while the application is paused, so LateUpdate skips sampling.
    /// </summary>
    private bool ignoreAllFrames = false;
    /// <summary>
    /// Drops the first frame after resume, whose delta would include the paused time.
    /// </summary>
    private bool ignoreLastFrame = false;

    private TimeSpan requiredSampleLength = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Starts false, so activeContexts stays empty and no frame is recorded until a camera or UI
    /// stack callback first fires.
    /// </summary>
    private bool contextNeedsCalculation = false;
    /// <summary>
    /// While set, keeps OnRealmCameraPositionChanged from being added to the realm camera again.
    /// </summary>
    private bool isCameraPositionSubscribed = false;
    /// <summary>
    /// Set by a realm camera move and cleared at the end of the next LateUpdate, so the panning
    /// context covers only frames that follow a move.
    /// </summary>
    private bool realmCameraPositionChanged = false;

    private void Start() {
      KrakenApplication.Instance.OnApplicationPaused += ApplicationWasPaused;
      KrakenApplication.Instance.OnApplicationResumed += ApplicationWasResumed;

      // Initialize all contexts
      KrakenClientMetrics clientMetrics = KrakenApplication.Instance.clientMetrics;
      bool removeRegion = true;
      bool appendUsername = true;
      string cityOverheadMetric = clientMetrics.FormatMetricName("ms_per_frame.city_overall", removeRegion, appendUsername);
      string cityWithNoUIStackMetric = clientMetrics.FormatMetricName("ms_per_frame.city_with_no_ui_stack", removeRegion, appendUsername);
      string cityWithUIStackMetric = clientMetrics.FormatMetricName("ms_per_frame.city_with_ui_stack", removeRegion, appendUsername);
      string realmOverheadMetric = clientMetrics.FormatMetricName("ms_per_frame.realm_overall", removeRegion, appendUsername);
      string realmIdleWithNoUIStackMetric = clientMetrics.FormatMetricName("ms_per_frame.realm_idle_with_no_ui_stack", removeRegion, appendUsername);
      string realmPanningWithNoUIStackMetric = clientMetrics.FormatMetricName("ms_per_frame.realm_panning_with_no_ui_stack", removeRegion, appendUsername);
      string realmWithUIStackMetric = clientMetrics.FormatMetricName("ms_per_frame.realm_with_ui_stack", removeRegion, appendUsername);

      cityOverallContext = new FPSMetricContext(cityOverheadMetric);
      cityWithNoUIStackContext = new FPSMetricContext(cityWithNoUIStackMetric);
      cityWithUIStackContext = new FPSMetricContext(cityWithUIStackMetric);
      realmOverallContext = new FPSMetricContext(realmOverheadMetric);
      realmIdleWithNoUIStackContext = new FPSMetricContext(realmIdleWithNoUIStackMetric);
      realmPanningWithNoUIStackContext = new FPSMetricContext(realmPanningWithNoUIStackMetric);
      realmWithUIStackContext = new FPSMetricContext(realmWithUIStackMetric);
    }

    private void OnEnable() {
      // Both observations are removed again in OnDisable, so enable and disable pair up.
      SingletonBehaviour<NavigationController>.Instance.ObserveCamera(OnCameraUpdate);
      KrakenScreenController.Instance.ObserveUIStack(OnUIStackUpdate);
    }

    private void OnDisable() {
      if (isCameraPositionSubscribed) {
        // Unsubscribes only if the navigation controller still exists and is in realm view, and
        // only then clears the flag.
        if (SingletonBehaviour<NavigationController>.Instance != null &&
            SingletonBehaviour<NavigationController>.Instance.inRealmView) {

          RealmCameraController cameraController = SingletonBehaviour<NavigationController>.Instance.realmCameraController;
          if (cameraController != null) {
            cameraController.OnPositionChanged -= OnRealmCameraPositionChanged;
          }

          isCameraPositionSubscribed = false;
        }
      }

      // Each singleton is null-checked before its observation is removed.
      if (KrakenScreenController.Instance != null) {
        KrakenScreenController.Instance.RemoveUIStackObservation(OnUIStackUpdate);
      }

      if (SingletonBehaviour<NavigationController>.Instance != null) {
        SingletonBehaviour<NavigationController>.Instance.RemoveCameraObservation(OnCameraUpdate);
      }
    }

    /// <summary>
    /// Returns early unless a callback or the panning reset marked the set dirty. Otherwise it
    /// rebuilds activeContexts: nothing while the activity indicator runs, and otherwise the
    /// overall context plus one sub-context in city or realm view, and nothing in any other view.
    /// Example: realm view with an empty UI stack after a camera move gives realm_overall and
    /// realm_panning.
    /// </summary>
    private void CalculateContext() {
      if (!contextNeedsCalculation) {
        return;
      }

      activeContexts.Clear();

      bool isLoading = ActivityIndicatorController.IsRunning;
      // This is the same IsRunning flag that ActivityIndicatorMetricsController samples.
      if (!isLoading) { // No need to record FPS when game is loading 
        NavigationController navigationController = SingletonBehaviour<NavigationController>.Instance;
        int uiStackCount = KrakenScreenController.Instance.GetUIStackCount();
        if (navigationController.inCityView) {
          activeContexts.Add(cityOverallContext);
          // A count of zero or below counts as no UI on top.
          if (uiStackCount <= 0) {
            activeContexts.Add(cityWithNoUIStackContext);
          } else {
            activeContexts.Add(cityWithUIStackContext);
          }
        } else if (navigationController.inRealmView) {
          activeContexts.Add(realmOverallContext);
          if (uiStackCount <= 0) {
            if (realmCameraPositionChanged) {
              activeContexts.Add(realmPanningWithNoUIStackContext);
            } else {
              activeContexts.Add(realmIdleWithNoUIStackContext);
            }
          } else {
            activeContexts.Add(realmWithUIStackContext);
          }
        }
      }

      // Cleared even while loading, so the loading state is not checked again until a callback or
      // the panning reset marks the set dirty.
      contextNeedsCalculation = false;
    }

    /// <summary>
    /// Any camera update, in either view, marks contexts for recalculation; the first update in
    /// realm view also subscribes to realm camera position changes.
    /// </summary>
    private void OnCameraUpdate() {
      if (SingletonBehaviour<NavigationController>.Instance.inRealmView) {
        if (!isCameraPositionSubscribed) {
          RealmCameraController controller = SingletonBehaviour<NavigationController>.Instance.realmCameraController;
          controller.OnPositionChanged += OnRealmCameraPositionChanged;
        }

        isCameraPositionSubscribed = true;
      } else {
        // Leaving realm view clears the flag, so the next realm entry subscribes again.
        isCameraPositionSubscribed = false;
      }

      contextNeedsCalculation = true;
    }

    private void OnUIStackUpdate() {
      contextNeedsCalculation = true;
    }

    /// <summary>
    /// Fires on realm camera movement; the flag drives the panning-versus-idle choice in
    /// CalculateContext.
    /// </summary>
    private void OnRealmCameraPositionChanged() {
      realmCameraPositionChanged = true;
      contextNeedsCalculation = true;
    }

    private void ApplicationWasPaused() {
      ignoreAllFrames = true;
    }

    private void ApplicationWasResumed() {
      ignoreAllFrames = false;
      ignoreLastFrame = true;
    }

    /// <summary>
    /// Runs each frame after Update: it recalculates contexts if they are dirty, then adds the
    /// frame's time to every active context.
    /// </summary>
    private void LateUpdate() {
      if (ignoreAllFrames) {
        return;
      }

      if (ignoreLastFrame) {
        ignoreLastFrame = false;
        return;
      }

      CalculateContext();

      // At 60 frames per second this is about 16.7 ms, so a 30-second window holds about 1800
      // samples and uploads 16.
      float milliseconds = Time.unscaledDeltaTime * 1000f;
      TimeSpan deltaTime = TimeSpan.FromMilliseconds(milliseconds);

      // Inactive contexts keep their partial totals, so a context's 30 seconds may be gathered
      // across separate active periods.
      foreach (FPSMetricContext context in activeContexts) {
        try {
          context.AddSample(deltaTime, milliseconds);

          // The comparison is >=, so a context flushes as soon as its window total reaches 30
          // seconds.
          if (context.TotalTime >= requiredSampleLength) {
            ClientMetric fpsMetric = context.Flush();
            KrakenApplication.Instance.clientMetrics.AddMetric(fpsMetric);
          }
        } catch (OverflowException) {
          Logging.LogError(string.Format("{0} metric accumulator overflowed trying to add sample {1}, clearing...", context.Name, milliseconds));
          context.Flush();
        }
      }

      // Always reset this value once we're done looking at it
      if (realmCameraPositionChanged) {
        // The forced recalculation on the next frame falls back to the idle context unless the
        // camera moved again.
        realmCameraPositionChanged = false;
        contextNeedsCalculation = true; // Always need to recalculate here
      }
    }
  }
}
