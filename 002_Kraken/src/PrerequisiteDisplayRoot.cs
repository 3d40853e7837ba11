/*
 * Builds a flat list of pooled rows under this transform that describe a prerequisite set: an
 * optional title, header lines for ANY ONE and nested sets, and one row per basic requirement.
 * Populate resets the pools, then either follows an override list or walks the prerequisite tree
 * itself two levels deep, handing deeper sets to a set display. Names come from the tech tree and
 * current values from the user's requirement levels, through delegates passed down to each row.
 */
using System;
using JALMELIO.Prerequisite;
using UnityEngine;

public class PrerequisiteDisplayRoot : MonoBehaviour
{
	public delegate void PrerequisiteHotlink();

	/// <summary>
	/// Returns the hotlink for a requirement id; a null result hides that row's hotlink button.
	/// </summary>
	public delegate PrerequisiteHotlink PrerequisiteHotlinkDelegate(int id);

	public delegate string PrerequisiteNameDelegate(int id, int level);

	/// <summary>
	/// Returns the user's current level for a requirement id, which the prerequisite compares
	/// against to decide whether it is met.
	/// </summary>
	public delegate int PrerequisiteValueDelegate(int id);

	/// <summary>
	/// {0} is the joining word and {1} an optional suffix, e.g. "Or" and " all" give "Or all of the
	/// following".
	/// </summary>
	public string headerFormat = "{0}{1} of the following";

	public void Populate(PrerequisiteSet prerequisites, PrerequisiteDisplayOverride displayOverride, PrerequisiteHotlinkDelegate GetPrerequisiteHotlink = null, bool displayPrerequisiteTextDisplay = true)
	{
		// Pools are reset before building, so a repeated call does not keep rows from the previous
		// one.
		Clean();
		if (prerequisites == null)
		{
			return;
		}
		// A non-null override takes precedence even when its requirement list is null, which
		// leaves the root empty.
		if (displayOverride != null)
		{
			if (displayOverride.requirements != null)
			{
				// AreRequirementsMet(false) is evaluated once and passed to the rows as the
				// overall met flag.
				AddPrerequisiteDisplayOverride(displayOverride.requirements, displayPrerequisiteTextDisplay ? "WHAT YOU NEED:" : null, GetRequirementPrerequisiteName, GetRequirementPrerequisiteValue, GetPrerequisiteHotlink, prerequisites.AreRequirementsMet(false));
			}
		}
		else if (prerequisites.requirements != null)
		{
			AddPrerequisiteGroup(prerequisites.requirements, displayPrerequisiteTextDisplay ? "WHAT YOU NEED:" : null, GetRequirementPrerequisiteName, GetRequirementPrerequisiteValue, GetPrerequisiteHotlink, prerequisites.AreRequirementsMet(false));
		}
	}

	protected void AddPrerequisiteGroup(BasePrerequisite basePrereq, string title, PrerequisiteNameDelegate nameDelegate, PrerequisiteValueDelegate valueDelegate, PrerequisiteHotlinkDelegate hotlinkDelegate, bool overallMet = false)
	{
		if (title != null)
		{
			PrerequisiteTextDisplay object2 = SingletonBehaviour<SharedUIPoolSingleton>.Instance.prerequisiteTextDisplayPool.GetObject<PrerequisiteTextDisplay>();
			object2.Setup(title, overallMet);
			object2.transform.SetParent(base.transform, worldPositionStays: false);
		}
		switch (basePrereq.type)
		{
		case PrerequisiteType.ALL_OF:
		case PrerequisiteType.ANY_ONE_OF:
		{
			SetPrerequisite setPrerequisite = basePrereq as SetPrerequisite;
			// Only an ANY_ONE_OF top level gets a header, so the format here always yields "Any
			// ONE of the following".
			if (setPrerequisite.type == PrerequisiteType.ANY_ONE_OF)
			{
				PrerequisiteTextDisplay object3 = SingletonBehaviour<SharedUIPoolSingleton>.Instance.prerequisiteTextDisplayPool.GetObject<PrerequisiteTextDisplay>();
				object3.Setup(string.Format(headerFormat, (setPrerequisite.type == PrerequisiteType.ALL_OF) ? "All" : "Any ONE", string.Empty));
				object3.transform.SetParent(base.transform, worldPositionStays: false);
			}
			// Sorts the set's own list by its elements' comparison before rows are added in that
			// order.
			setPrerequisite.prerequisites.Sort();
			foreach (BasePrerequisite prerequisite in setPrerequisite.prerequisites)
			{
				switch (prerequisite.type)
				{
				case PrerequisiteType.ALL_OF:
				case PrerequisiteType.ANY_ONE_OF:
				{
					PrerequisiteTextDisplay object9 = SingletonBehaviour<SharedUIPoolSingleton>.Instance.prerequisiteTextDisplayPool.GetObject<PrerequisiteTextDisplay>();
					// A nested set gets a header joining it to its parent, e.g. a parent ALL_OF
					// with a nested ANY_ONE_OF gives "And any ONE of the following".
					object9.Setup(string.Format(headerFormat, (setPrerequisite.type == PrerequisiteType.ALL_OF) ? "And" : "Or", (prerequisite.type == PrerequisiteType.ALL_OF) ? " all" : " any ONE"));
					object9.transform.SetParent(base.transform, worldPositionStays: false);
					SetPrerequisite setPrerequisite2 = prerequisite as SetPrerequisite;
					setPrerequisite2.prerequisites.Sort();
					foreach (BasePrerequisite prerequisite2 in setPrerequisite2.prerequisites)
					{
						switch (prerequisite2.type)
						{
						case PrerequisiteType.ALL_OF:
						case PrerequisiteType.ANY_ONE_OF:
						{
							// Sets at the third level go to a set display, labelled with the
							// joining word of their parent set.
							PrerequisiteSetDisplay @object = SingletonBehaviour<SharedUIPoolSingleton>.Instance.prerequisiteSetDisplayPool.GetObject<PrerequisiteSetDisplay>();
							@object.Setup(prerequisite2 as SetPrerequisite, nameDelegate, valueDelegate, hotlinkDelegate, (setPrerequisite2.type == PrerequisiteType.ALL_OF) ? "And" : "Or", overallMet);
							@object.transform.SetParent(base.transform, worldPositionStays: false);
							break;
						}
						// Prerequisite types not listed in these cases match no case and get no
						// row.
						case PrerequisiteType.BUILDING:
						case PrerequisiteType.RESEARCH:
						case PrerequisiteType.QUEST:
						case PrerequisiteType.HERO_RANK:
						case PrerequisiteType.ACHIEVEMENT:
						case PrerequisiteType.CLAN_LEVEL:
						{
							PrerequisiteBasicDisplay object8 = SingletonBehaviour<SharedUIPoolSingleton>.Instance.prerequisiteBasicDisplayPool.GetObject<PrerequisiteBasicDisplay>();
							object8.Setup(prerequisite2 as BasicPrerequisite, nameDelegate, valueDelegate, hotlinkDelegate, overallMet);
							((BasePoolableObject)object8).transform.SetParent(base.transform, worldPositionStays: false);
							break;
						}
						}
					}
					break;
				}
				case PrerequisiteType.BUILDING:
				case PrerequisiteType.RESEARCH:
				case PrerequisiteType.QUEST:
				case PrerequisiteType.HERO_RANK:
				case PrerequisiteType.ACHIEVEMENT:
				case PrerequisiteType.CLAN_LEVEL:
				{
					PrerequisiteBasicDisplay object2 = SingletonBehaviour<SharedUIPoolSingleton>.Instance.prerequisiteBasicDisplayPool.GetObject<PrerequisiteBasicDisplay>();
					object2.Setup(prerequisite as BasicPrerequisite, nameDelegate, valueDelegate, hotlinkDelegate, overallMet);
					((BasePoolableObject)object2).transform.SetParent(base.transform, worldPositionStays: false);
					break;
				}
				}
			}
			break;
		}
		case PrerequisiteType.BUILDING:
		case PrerequisiteType.RESEARCH:
		case PrerequisiteType.QUEST:
		case PrerequisiteType.HERO_RANK:
		case PrerequisiteType.ACHIEVEMENT:
		case PrerequisiteType.CLAN_LEVEL:
		{
			PrerequisiteBasicDisplay basicDisplay = SingletonBehaviour<SharedUIPoolSingleton>.Instance.prerequisiteBasicDisplayPool.GetObject<PrerequisiteBasicDisplay>();
			// A lone basic prerequisite is set up without the overall flag, so it uses the default
			// of false.
			basicDisplay.Setup(basePrereq as BasicPrerequisite, nameDelegate, valueDelegate, hotlinkDelegate);
			((BasePoolableObject)basicDisplay).transform.SetParent(base.transform, worldPositionStays: false);
			break;
		}
		}
	}

	protected void AddPrerequisiteDisplayOverride(System.Collections.Generic.List<PrerequisiteDisplayOverrideItem> displayList, string title, PrerequisiteNameDelegate nameDelegate, PrerequisiteValueDelegate valueDelegate, PrerequisiteHotlinkDelegate hotlinkDelegate, bool overallMet = false)
	{
		if (title != null)
		{
			PrerequisiteTextDisplay object2 = SingletonBehaviour<SharedUIPoolSingleton>.Instance.prerequisiteTextDisplayPool.GetObject<PrerequisiteTextDisplay>();
			object2.Setup(title, overallMet);
			object2.transform.SetParent(base.transform, worldPositionStays: false);
		}
		// Override items with a title become plain text rows; every other item is converted to a
		// basic prerequisite and gets a row, also without the overall flag.
		foreach (PrerequisiteDisplayOverrideItem displayItem in displayList)
		{
			if (displayItem.title != null)
			{
				PrerequisiteTextDisplay object3 = SingletonBehaviour<SharedUIPoolSingleton>.Instance.prerequisiteTextDisplayPool.GetObject<PrerequisiteTextDisplay>();
				object3.Setup(displayItem.title);
				object3.transform.SetParent(base.transform, worldPositionStays: false);
				continue;
			}
			PrerequisiteBasicDisplay object4 = SingletonBehaviour<SharedUIPoolSingleton>.Instance.prerequisiteBasicDisplayPool.GetObject<PrerequisiteBasicDisplay>();
			object4.Setup(displayItem.asBasic(), nameDelegate, valueDelegate, hotlinkDelegate);
			((BasePoolableObject)object4).transform.SetParent(base.transform, worldPositionStays: false);
		}
	}

	public void Clean()
	{
		SingletonBehaviour<SharedUIPoolSingleton>.Instance.prerequisiteTextDisplayPool.Reset();
		SingletonBehaviour<SharedUIPoolSingleton>.Instance.prerequisiteBasicDisplayPool.Reset();
		SingletonBehaviour<SharedUIPoolSingleton>.Instance.prerequisiteSetDisplayPool.Reset();
	}

	/// <summary>
	/// For level 3 this yields "Lv 3" followed by the requirement name; ids missing from the tech
	/// tree get a fixed fallback label.
	/// </summary>
	public string GetRequirementPrerequisiteName(int id, int level)
	{
		if (Singleton<TechTreeStore>.Instance.techTree.requirements.TryGetValue(id, out var value))
		{
			return $"Lv {level} {value.name}";
		}
		return "Unknown Requirement";
	}

	/// <summary>
	/// Requirements the user has no record of count as level 0.
	/// </summary>
	public int GetRequirementPrerequisiteValue(int id)
	{
		if (Singleton<RequirementStore>.Instance.userRequirements.TryGetValue(id, out var value))
		{
			return value.level;
		}
		return 0;
	}
}
