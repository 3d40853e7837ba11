using UnityEngine;

// Added to deserialize a resource object that has the resource type as the key
// ex.
// resources: {
//      "1": 123123,
//      "2": 987890 
// }
// instead of its usual:
// resources: [
//      {
//          resourceType: 1,
//          amount: 123123
//      },
//      {
//          resourceType: 2,
//          amount: 987890
//      }
// ]
public class ResourceRowItem
{
    /// <summary>
    /// Filled from the object key when deserializing the keyed form shown above.
    /// </summary>
    public ResourceType resourceType;
    public ulong amount;

    public ResourceRowItem(ResourceType resourceType, ulong amount)
    {
        this.resourceType = resourceType;
        this.amount = amount;
    }
}
