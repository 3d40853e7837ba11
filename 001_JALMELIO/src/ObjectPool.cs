/// <summary>
/// A pool whose prefab is set in the scene.
/// </summary>
public class ObjectPool : BaseObjectPool
{
}
