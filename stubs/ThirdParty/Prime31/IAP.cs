// Stand-in for Prime31's in-app billing (Prime31.IAP): no store products and every purchase unpaid, unless a test sets its own answers.
using System;
using System.Collections.Generic;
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
		private static List<IAPProduct> testProducts = new List<IAPProduct>();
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
			List<IAPProduct> found = testProducts.FindAll(p => asked.Contains(p.productId));
			if (completionHandler != null) EngineLoop.Post(() => completionHandler(found));
		}

		/// <summary>Answers on the next frame: not paid (false with an error) unless a test said otherwise.</summary>
		public static void purchaseConsumableProduct(string productId, Action<bool, string> completionHandler)
		{
			bool listed = testProducts.Exists(p => p.productId == productId);
			bool paid = listed && testPurchasesSucceed;
			string error = paid ? null : "Purchase not completed: billing is not available.";
			if (completionHandler != null) EngineLoop.Post(() => completionHandler(paid, error));
		}
	}
}
