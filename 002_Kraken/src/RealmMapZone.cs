using System;

/// <summary>
/// A named zone of the realm map; tile types refer to their zone by id.
/// </summary>
[Serializable]
public class RealmMapZone
{
	public string id;
	public string name;
}
