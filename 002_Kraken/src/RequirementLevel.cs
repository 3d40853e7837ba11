/*
 * Holds one requirement level: prerequisites, attribute values, four resource costs, research time
 * and an optional land id.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class RequirementLevel
{
	public PrerequisiteSet prerequisites;
	public string description;

	public Dictionary<string, float> attributes;

	public int costRes1;
	public int costRes2;
	public int costRes3;
	public int costRes4;

	public int researchTime;

	public PrerequisiteDisplayOverride prereqDisplay;
	public int? requiredLandId;
}
