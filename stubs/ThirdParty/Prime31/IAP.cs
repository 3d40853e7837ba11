// Stand-in for Prime31's in-app billing (Prime31.IAP): the store's listings are those of store_listings.json (beside
// this assembly, as the store's console lists the app's products), and every purchase is unpaid.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace Prime31
{
	public class IAPProduct
	{
		public string productId;
		public string title;
		public string price;
		public string description;
	}

	public static class IAP
	{
		private static readonly List<IAPProduct> listings = JsonConvert.DeserializeObject<List<IAPProduct>>(
			File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(IAP).Assembly.Location), "store_listings.json")));
		private static bool testPurchasesSucceed;

		public static void init(string androidPublicKey)
		{
		}

		/// <summary>Answers on the next frame with the listed products among those asked for.</summary>
		public static void requestProductData(string[] iosProductIdentifiers, string[] androidSkus, Action<List<IAPProduct>> completionHandler)
		{
			var asked = new HashSet<string>();
			if (iosProductIdentifiers != null) asked.UnionWith(iosProductIdentifiers);
			if (androidSkus != null) asked.UnionWith(androidSkus);
			List<IAPProduct> found = listings.FindAll(p => asked.Contains(p.productId));
			if (completionHandler != null) EngineLoop.Post(() => completionHandler(found));
		}

		/// <summary>Answers on the next frame: not paid (false with an error).</summary>
		public static void purchaseConsumableProduct(string productId, Action<bool, string> completionHandler)
		{
			bool listed = listings.Exists(p => p.productId == productId);
			bool paid = listed && testPurchasesSucceed;
			string error = paid ? null : "Purchase not completed: billing is not available.";
			if (completionHandler != null) EngineLoop.Post(() => completionHandler(paid, error));
		}
	}
}
