/*
 * Sets up game analytics by installing a delegate that tags every logged error with version data
 * and by registering four named analytics services.
 */
using System.Collections.Generic;
using UnityEngine;
using JALMELIO;

public class AnalyticsManager : SharedAnalyticsManager {
	public class AnalyticsDelegate: BaseAnalyticsDelegate {
		/// <summary>
		/// Each tag is added only when its source exists, so an error logged before the
		/// application, tech tree or asset store is ready still goes through with fewer keys.
		/// </summary>
		public override void LogError(string errorKey, Dictionary<string, object> additionalParameters = null) {
			// A null argument is replaced by a fresh dictionary, while a dictionary passed in by
			// the caller is changed in place and keeps the added keys.
			additionalParameters = additionalParameters ?? new Dictionary<string, object>();
			if (KrakenApplication.Instance != null) {
				additionalParameters["cl_ver"] = KrakenApplication.Instance.ClientVersion;	
			}
			if (Singleton<TechTreeStore>.Instance != null && Singleton<TechTreeStore>.Instance.techTree != null) {
				additionalParameters["tt_ver"] = Singleton<TechTreeStore>.Instance.techTree.version;
			}
			if (AssetStore.Instance != null) {
				additionalParameters["ab_ver"] = AssetStore.Instance.GetMetaBundleVersion();
			}
			base.LogError(errorKey, additionalParameters);
		}
	}

	/// <summary>
	/// Replaces the shared delegate first, so errors logged after this call use the version-tagging
	/// delegate above.
	/// </summary>
	public static void Initialize() {
		del = new AnalyticsDelegate();
		RegisterService("ApekitTutorialAnalytics", new ApekitTutorialAnalyticsService());
		RegisterService("FacebookAnalytics", new FacebookAnalyticsService());
		RegisterService("KrakenMetrics", new KrakenMetricsService());
		RegisterService("AppsFlyerAnalytics", new AppsFlyerAnalyticsService());
	}
}
