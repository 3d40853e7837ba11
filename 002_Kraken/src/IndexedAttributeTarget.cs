/// <summary>
/// An indexed target for an attribute query, e.g. PER_TROOP with a troop id; multiplier weights
/// cumulative values read through it (null means 1).
/// </summary>
public class IndexedAttributeTarget
{
	public AttributeTarget target;
	public int index;
	public float? multiplier;
}
