/*
 * Describes a requirement category; two categories are equal when both the category number and the
 * type match, and name, rank and prerequisites play no part.
 */
using System;
using UnityEngine;

[Serializable]
public class RequirementCategory
{
	public RequirementType type;
	public int category;
	public int sortRank;
	public string name;
	public string description;
	public bool active;
	public PrerequisiteSet prerequisites;
	public string asset_name;

	public override bool Equals(object obj)
	{
		if (obj == null)
		{
			return false;
		}
		var cat = obj as RequirementCategory;
		if (cat == null)
		{
			return false;
		}
		return (category == cat.category) && (type == cat.type);
	}

	/// <summary>
	/// Typed overload with the same rule, picked when the argument's static type is
	/// RequirementCategory.
	/// </summary>
	public bool Equals(RequirementCategory other)
	{
		if (other == null)
		{
			return false;
		}
		return (category == other.category) && (type == other.type);
	}
}
