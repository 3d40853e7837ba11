/*
 * Purchase result that extends RewardCollectingPacket with the list of purchased product ids.
 */
using System.Collections.Generic;

public class ExternalStorePurchaseResult : RewardCollectingPacket
{
    public List<string> productIds;
}
