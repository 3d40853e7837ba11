/*
 * Holds one requirement's data and per-level entries, looks up its category through the tech tree
 * store on first read, and picks a name format that shows the level only when there are several
 * levels.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class Requirement
{
	public int id;
	public RequirementType type;
	public int maxLevel;
	public bool active;
	public int category;
	public int sortRank;
	public string name;
	public string description;
	public int row;
	public int column;
	public string assetName;
	public bool lowHorizontal;

	public Dictionary<int, RequirementLevel> levels;

	private RequirementCategory _category;

	public RequirementCategory Category
	{
		get
		{
			if (_category == null)
			{
				// If the store returns null, the lookup runs again on the next read.
				_category = Singleton<TechTreeStore>.Instance.GetRequirementCategory(type, category);
			}
			return _category;
		}
		private set { }
	}

	public string NameFormat
	{
		// Example: with 3 levels the format yields "Name Lv. 2", with 1 level just "Name"; a null
		// levels map throws here.
		get { return levels.Count > 1 ? "{0} Lv. {1}" : "{0}"; }
		private set { }
	}
}
