/*
 * Sends the Apple store requests to the game server: one fetches products for this app's bundle id
 * and one submits a transaction receipt, either as a normal purchase or as a restore.
 */
using JALMELIO;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

public class AppleAppStoreManager : BaseManager
{
	public static void GetProducts(RemoteSuccessCallback<GetProductsPacket> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
	{
		var parameters = new Dictionary<string, object>
		{
			{ "bundle_id", KrakenApplication.Instance.BundleId }
		};
		KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/apple/get_products/", parameters, Wrap(success), failure, retry, false);
	}

	/// <summary>
	/// Shorthand for a normal purchase that delegates to the overload below with restore set to
	/// false.
	/// </summary>
	public static void PurchaseProducts(string transactionReceipt, RemoteSuccessCallback<AppleExternalStorePurchaseResult> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
	{
		PurchaseProducts(transactionReceipt, false, success, failure, retry);
	}

	/// <summary>
	/// Both overloads end here, so the restore flag is always sent, as false for plain purchases.
	/// </summary>
	public static void PurchaseProducts(string transactionReceipt, bool restore, RemoteSuccessCallback<AppleExternalStorePurchaseResult> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
	{
		var parameters = new Dictionary<string, object>
		{
			{ "bundle_id", KrakenApplication.Instance.BundleId },
			{ "transaction_receipt", transactionReceipt },
			{ "restore", restore }
		};
		KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/apple/purchase_products/", parameters, Wrap(success), failure, retry, false);
	}
}
