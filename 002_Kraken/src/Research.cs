using System;
using Newtonsoft.Json;

/// <summary>
/// The research running: requirement researchId going to level. Dates are server timestamps in
/// seconds.
/// </summary>
[Serializable]
public class Research : IEquatable<Research>
{
	public int researchId;
	public int level;
	public int startDate;
	public int completionDate;

	/// <summary>
	/// The researched requirement from the tech tree, or null.
	/// </summary>
	[JsonIgnore]
	public Requirement Requirement
	{
		get
		{
			Requirement requirement;
			Singleton<TechTreeStore>.Instance.techTree.requirements.TryGetValue(researchId, out requirement);
			return requirement;
		}
	}

	/// <summary>
	/// The player's present level of the researched requirement, or null before the first level.
	/// </summary>
	[JsonIgnore]
	public UserRequirement UserRequirement
	{
		get
		{
			UserRequirement userRequirement;
			Singleton<RequirementStore>.Instance.userRequirements.TryGetValue(researchId, out userRequirement);
			return userRequirement;
		}
	}

	public override bool Equals(object obj)
	{
		return Equals(obj as Research);
	}

	public bool Equals(Research other)
	{
		if (other == null)
			return false;
		return researchId == other.researchId && level == other.level
			&& startDate == other.startDate && completionDate == other.completionDate;
	}

	public override int GetHashCode()
	{
		return researchId ^ (level << 20) ^ completionDate;
	}
}
