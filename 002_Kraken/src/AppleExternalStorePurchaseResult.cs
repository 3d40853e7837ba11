/*
 * Apple store purchase result that adds transaction ids to the inherited product ids.
 */
using System.Collections.Generic;

public class AppleExternalStorePurchaseResult : ExternalStorePurchaseResult
{
    public List<string> transactionIds;
}
