/// <summary>
/// The poolable object that game components derive from; it behaves as BasePoolableObject.
/// </summary>
public class PoolableObject : BasePoolableObject
{
}
