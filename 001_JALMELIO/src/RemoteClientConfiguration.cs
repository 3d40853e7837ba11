using System;
using System.Collections.Generic;
using JALMELIO.Utility;

/// <summary>
/// Where and how the client reaches its servers, kept in the game's config asset. Each server may
/// list fallback hosts: a connection error on the host in use moves on to the next one, wrapping
/// around.
/// </summary>
[Serializable]
public class RemoteClientConfiguration
{
	public string appServerUrl;
	public List<string> appServerFallbackUrls = new List<string>();
	public int appServerSecurePort = 443;
	public int appServerInsecurePort = 80;
	/// <summary>
	/// Host header sent to the app server; empty sends the host in use.
	/// </summary>
	public string appServerHost;

	public string subscriptionServerUrl;
	public List<string> subscriptionServerFallbackUrls = new List<string>();
	public int subscriptionServerPort = 80;
	public string subscriptionServerHost;

	public string assetServerUrl;
	/// <summary>
	/// Format of the asset bundle location: {0} is the asset server, {1} the bundle version.
	/// </summary>
	public string assetServerFormat = "{0}/{1}";
	public string techTreeCache = "/tech_tree.bin";

	public bool iapEnabled = true;
	public bool helpfishEnabled = false;
	public string helpfishEndpoint;
	public string helpfishProductToken;

	public bool enableDebugButtons = false;
	public bool enableDebugLogging = false;

	[NonSerialized]
	int appServerIndex = 0;
	[NonSerialized]
	int subscriptionServerIndex = 0;

	List<string> AppServerUrls
	{
		get { return HostList(appServerUrl, appServerFallbackUrls); }
	}

	List<string> SubscriptionServerUrls
	{
		get { return HostList(subscriptionServerUrl, subscriptionServerFallbackUrls); }
	}

	static List<string> HostList(string main, List<string> fallbacks)
	{
		var hosts = new List<string>();
		if (!string.IsNullOrEmpty(main))
		{
			hosts.Add(main);
		}
		if (fallbacks != null)
		{
			foreach (var host in fallbacks)
			{
				if (!string.IsNullOrEmpty(host) && !hosts.Contains(host))
				{
					hosts.Add(host);
				}
			}
		}
		return hosts;
	}

	public string AppServerUrl
	{
		get
		{
			var hosts = AppServerUrls;
			return hosts.Count == 0 ? string.Empty : hosts[appServerIndex % hosts.Count];
		}
	}

	/// <summary>
	/// The subscription server falls back to the app server's host when it has none of its own.
	/// </summary>
	public string SubscriptionServerUrl
	{
		get
		{
			var hosts = SubscriptionServerUrls;
			return hosts.Count == 0 ? AppServerUrl : hosts[subscriptionServerIndex % hosts.Count];
		}
	}

	public string AssetServerUrl
	{
		get { return assetServerUrl; }
	}

	public string appServerHostHeader
	{
		get { return string.IsNullOrEmpty(appServerHost) ? AppServerUrl : appServerHost; }
	}

	public string subscriptionServerHostHeader
	{
		get { return string.IsNullOrEmpty(subscriptionServerHost) ? SubscriptionServerUrl : subscriptionServerHost; }
	}

	public string TechTreeCache
	{
		get { return techTreeCache; }
	}

	public bool IAPEnabled
	{
		get { return iapEnabled; }
	}

	public bool HelpfishEnabled
	{
		get { return helpfishEnabled; }
	}

	/// <summary>
	/// Moves to the next app server host when the failing host is the one in use; a failure
	/// reported for a host already left behind changes nothing.
	/// </summary>
	public void OnAppServerConnectionError(string host)
	{
		var hosts = AppServerUrls;
		if (hosts.Count > 1 && string.Equals(host, AppServerUrl, StringComparison.OrdinalIgnoreCase))
		{
			appServerIndex = (appServerIndex + 1) % hosts.Count;
			Logging.LogWarning("RemoteClientConfiguration: app server {0} unreachable, switching to {1}", host, AppServerUrl);
		}
	}

	/// <summary>
	/// Moves to the next subscription host when the failing host is the one in use. A failure on
	/// an open socket (connected) also moves on, since that host dropped an established link.
	/// </summary>
	public void OnSubscriptionServerConnectionError(string host, bool connected = false)
	{
		var hosts = SubscriptionServerUrls;
		if (hosts.Count > 1 && (connected || string.Equals(host, SubscriptionServerUrl, StringComparison.OrdinalIgnoreCase)))
		{
			subscriptionServerIndex = (subscriptionServerIndex + 1) % hosts.Count;
			Logging.LogWarning("RemoteClientConfiguration: subscription server {0} unreachable, switching to {1}", host, SubscriptionServerUrl);
		}
	}
}
