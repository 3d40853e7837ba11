/*
 * Links a string key and level to a requirement id and level. On the first read it builds and
 * caches a prerequisite set holding one requirement prerequisite made from those two fields, so
 * later changes to the fields are not seen.
 */
using System;

[Serializable]
public class Unfolding
{ 
	public string key;
	public int level;
	public int requirementId;
	public int requirementLevel;

	private PrerequisiteSet _prerequisites;
	public PrerequisiteSet Prerequisites
	{
		get
		{
			if (_prerequisites == null)
			{
				var req = new JALMELIO.Prerequisite.BasicPrerequisite
				{
					type = JALMELIO.Prerequisite.PrerequisiteType.REQUIREMENT,
					prerequisiteId = requirementId,
					operand = requirementLevel
				};

				_prerequisites = new PrerequisiteSet();
				_prerequisites.requirements = req;
			}

			return _prerequisites;
		}
	}
}
