/// <summary>
/// Kind of a tech tree requirement: a building's count or level, or a research.
/// </summary>
public enum RequirementType
{
	BUILDING = 1,
	RESEARCH = 2,
}
