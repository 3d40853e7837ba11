using System;
using Newtonsoft.Json;

/// <summary>
/// A building job on a land: building levelRegenUnitId up to level, or knocking it down when
/// level is 0. Dates are server timestamps in seconds.
/// </summary>
[Serializable]
public class Construction : IEquatable<Construction>
{
	public int levelRegenUnitId;
	public int level;
	public int startDate;
	public int completionDate;

	/// <summary>
	/// The building worked on, from the tech tree; null if the tree doesn't know it.
	/// </summary>
	[JsonIgnore]
	public Building Building
	{
		get
		{
			Building building;
			Singleton<TechTreeStore>.Instance.techTree.buildings.TryGetValue(levelRegenUnitId, out building);
			return building;
		}
	}

	public override bool Equals(object obj)
	{
		return Equals(obj as Construction);
	}

	public bool Equals(Construction other)
	{
		if (other == null)
			return false;
		return levelRegenUnitId == other.levelRegenUnitId && level == other.level
			&& startDate == other.startDate && completionDate == other.completionDate;
	}

	public override int GetHashCode()
	{
		return levelRegenUnitId ^ (level << 16) ^ completionDate;
	}
}
