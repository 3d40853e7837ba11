/*
 * Response carrying the app-store and local-store product lists.
 */
using System.Collections.Generic;
using System.Timers;
using Newtonsoft.Json;

public class GetProductsPacket
{
    public List<AppStoreProductDetails> iapProducts;
    public List<LocalStoreProductDetails> localProducts;
}
