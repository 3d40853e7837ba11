using System;
using Newtonsoft.Json;

/// <summary>
/// Resources the player may claim back after being attacked (res1..res4 as ResourceType 1..4).
/// </summary>
[Serializable]
public class RecoveryResources
{
	public float res1;
	public float res2;
	public float res3;
	public float res4;

	/// <summary>
	/// The four amounts in resource order, slot i for ResourceType i + 1.
	/// </summary>
	[JsonIgnore]
	public float[] resources
	{
		get { return new float[] { res1, res2, res3, res4 }; }
	}
}
