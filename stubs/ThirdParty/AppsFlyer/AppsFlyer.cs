// Stand-in for the AppsFlyer SDK: attribution tracking with nowhere to report to, so setup calls do nothing.
public static class AppsFlyer
{
	public static void setAppsFlyerKey(string key) { }
	public static void setAppID(string appleAppId) { }
	public static void init(string devKey) { }
}
