using System;
using Newtonsoft.Json;

/// <summary>
/// An item that gives value of one resource (resourceId, numbered like ResourceType).
/// </summary>
[Serializable]
public class ResourceTokenCounterUnit : InventoryCounterUnit
{
	public int resourceId;

	[JsonIgnore]
	public ResourceType ResourceType
	{
		get { return (ResourceType)resourceId; }
	}
}
