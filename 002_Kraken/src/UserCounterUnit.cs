/// <summary>
/// A count of a tech-tree item; Unit reads null when the id is absent.
/// </summary>
public class UserCounterUnit
{
    public int count;
    public int counterUnitId;
    public int lastModified;

    public CounterUnit Unit { get { CounterUnit u = null; Singleton<TechTreeStore>.Instance.techTree.items.TryGetValue(counterUnitId, out u); return u; } private set { } }
}
