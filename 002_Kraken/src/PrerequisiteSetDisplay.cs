/*
 * Builds the on-screen layout for a set prerequisite by pulling header and row views from the
 * shared UI pool and parenting them under this object in list order. A header names the set ("All"
 * or "Any ONE"). Each child then becomes a basic row or, if it is itself a set, an inline
 * sub-header followed by its own children. Sets nested one level below those are handed to another
 * pooled PrerequisiteSetDisplay, so the structure recurses. The met flag passed in is forwarded
 * unchanged to every basic row.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using JALMELIO;
using JALMELIO.Prerequisite;

public class PrerequisiteSetDisplay : MonoBehaviour
{
	private string headerFormat = "{0}{1} of the following";
	/// <summary>
	/// Properly setup the children prerequisites.
	/// </summary>
	public void Setup(SetPrerequisite prereq, PrerequisiteDisplayRoot.PrerequisiteNameDelegate nameDelegate, PrerequisiteDisplayRoot.PrerequisiteValueDelegate valueDelegate, PrerequisiteDisplayRoot.PrerequisiteHotlinkDelegate hotlinkDelegate, string baseOperand, bool overallMet = false)
	{
		// A null set adds nothing; this also covers a failed cast when a nested entry is passed in
		// from the recursion below.
		if (prereq == null) { return; }
		
		PrerequisiteTextDisplay baseHeader = SingletonBehaviour<SharedUIPoolSingleton>.Instance.prerequisiteTextDisplayPool.GetObject<PrerequisiteTextDisplay>();
		baseHeader.Setup(string.Format(headerFormat, baseOperand, prereq.type == PrerequisiteType.SET_ALL ? "All" : "Any ONE"));
		baseHeader.transform.SetParent(transform, false);

		// Sorts the caller's list in place, so the passed-in set's order changes too, and the
		// child views are parented in this sorted order.
		prereq.prerequisites.Sort();
		foreach (var innerPrereq in prereq.prerequisites)
		{
			// Types not listed in either switch produce no view at all.
			switch (innerPrereq.type)
			{
				case PrerequisiteType.SET_ALL:
				case PrerequisiteType.SET_ANY_ONE:
					PrerequisiteTextDisplay setHeader = SingletonBehaviour<SharedUIPoolSingleton>.Instance.prerequisiteTextDisplayPool.GetObject<PrerequisiteTextDisplay>();
					// The operand comes from the outer set and the quantifier from the inner one,
					// so an All set holding an Any-one set reads "And any ONE of the following".
					setHeader.Setup(string.Format(headerFormat, prereq.type == PrerequisiteType.SET_ALL ? "And" : "Or", innerPrereq.type == PrerequisiteType.SET_ALL ? " all" : " any ONE"));
					setHeader.transform.SetParent(transform, false);
					SetPrerequisite set = innerPrereq as SetPrerequisite;
					set.prerequisites.Sort();
					// Children of the inner set are flattened into this same container rather than
					// getting a display of their own.
					foreach (var subInnerPrereq in set.prerequisites)
					{
						switch(subInnerPrereq.type)
						{
							case PrerequisiteType.SET_ALL:
							case PrerequisiteType.SET_ANY_ONE:
								// Only sets nested this deep get a separate display, and its
								// header operand again comes from the enclosing set's type.
								PrerequisiteSetDisplay setPrereq = SingletonBehaviour<SharedUIPoolSingleton>.Instance.prerequisiteSetDisplayPool.GetObject<PrerequisiteSetDisplay>();
								setPrereq.Setup(subInnerPrereq as SetPrerequisite, nameDelegate, valueDelegate, hotlinkDelegate, set.type == PrerequisiteType.SET_ALL ? "And" : "Or", overallMet);
								setPrereq.transform.SetParent(transform, false);
								break;
							case PrerequisiteType.ACHIEVEMENT:
							case PrerequisiteType.ITEM:
							case PrerequisiteType.LEVEL:
							case PrerequisiteType.SKILL:
							case PrerequisiteType.STAT:
							case PrerequisiteType.UPGRADE:
								PrerequisiteBasicDisplay subBasicPrereq = SingletonBehaviour<SharedUIPoolSingleton>.Instance.prerequisiteBasicDisplayPool.GetObject<PrerequisiteBasicDisplay>();
								subBasicPrereq.Setup(subInnerPrereq as BasicPrerequisite, nameDelegate, valueDelegate, hotlinkDelegate, overallMet);
								subBasicPrereq.transform.SetParent(transform, false);
								break;
						}
					}
					break;
				case PrerequisiteType.ACHIEVEMENT:
				case PrerequisiteType.ITEM:
				case PrerequisiteType.LEVEL:
				case PrerequisiteType.SKILL:
				case PrerequisiteType.STAT:
				case PrerequisiteType.UPGRADE:
					PrerequisiteBasicDisplay basicPrereq = SingletonBehaviour<SharedUIPoolSingleton>.Instance.prerequisiteBasicDisplayPool.GetObject<PrerequisiteBasicDisplay>();
					basicPrereq.Setup(innerPrereq as BasicPrerequisite, nameDelegate, valueDelegate, hotlinkDelegate, overallMet);
					basicPrereq.transform.SetParent(transform, false);
					break;
			}
		}
	}
}
