/*
 * Sends the Android store requests to the game server: one fetches the product list and one
 * submits a purchase's signed data and signature. Each request tags the app's bundle id as
 * package_name.
 */
using JALMELIO;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

public class AndroidStoreManager : BaseManager
{
	public static void GetProducts(RemoteSuccessCallback<GetProductsPacket> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
	{
		var parameters = new Dictionary<string, object>
		{
			{ "package_name", KrakenApplication.Instance.BundleId }
		};
		KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/android/get_products/", parameters, Wrap(success), failure, retry, false);
	}

	/// <summary>
	/// The signed data and signature are passed on unchanged, next to the package name. The reply
	/// reaches the caller through the wrapped success callback.
	/// </summary>
	public static void PurchaseProduct(string signedData, string signature, RemoteSuccessCallback<ExternalStorePurchaseResult> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
	{
		var parameters = new Dictionary<string, object>
		{
			{ "package_name", KrakenApplication.Instance.BundleId },
			{ "signed_data", signedData },
			{ "signature", signature }
		};
		KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/android/purchase_product/", parameters, Wrap(success), failure, retry, false);
	}
}
