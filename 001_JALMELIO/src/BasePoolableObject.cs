using UnityEngine;

/// <summary>
/// An object a pool hands out. The pool calls Init once when it creates the object, Setup each time
/// it hands it out and ReturnToPool when it takes it back; lifecycle listeners on the object hear
/// about each step. Destroy gives the object back to its pool; an object that no pool made is a
/// part of what holds it (a cell's icon), which releases it with Destroy and shows it again later,
/// so it stays.
/// </summary>
public class BasePoolableObject : MonoBehaviour
{
	public BaseObjectPool pool { get; private set; }

	/// <summary>
	/// True while the object waits in its pool.
	/// </summary>
	public bool isInPool { get; private set; }

	/// <summary>
	/// Returns the object to its pool (the pool of the object's own poolable part that a pool made)
	/// and answers true; an object without a pool stays and false is answered.
	/// </summary>
	public virtual bool Destroy()
	{
		foreach (BasePoolableObject part in GetComponents<BasePoolableObject>())
		{
			if (part.pool != null)
			{
				part.pool.ReturnObject(part);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Called once by the pool that created the object.
	/// </summary>
	protected virtual void Init(BaseObjectPool parent)
	{
		pool = parent;
		isInPool = true;
		foreach (var listener in GetComponents<IPoolableLifecycleListener>())
		{
			listener.OnInitialized();
		}
	}

	/// <summary>
	/// Called each time the object is handed out.
	/// </summary>
	public virtual void Setup()
	{
		isInPool = false;
		foreach (var listener in GetComponents<IPoolableLifecycleListener>())
		{
			listener.OnGrantedFromPool();
		}
	}

	/// <summary>
	/// Called when the object goes back into its pool; false keeps it out of the pool.
	/// </summary>
	protected virtual bool ReturnToPool()
	{
		isInPool = true;
		foreach (var listener in GetComponents<IPoolableLifecycleListener>())
		{
			listener.OnReturnToPool();
		}
		return true;
	}

	/// <summary>
	/// Entry points for BaseObjectPool, which cannot call the protected steps itself.
	/// </summary>
	internal void PoolInit(BaseObjectPool parent)
	{
		Init(parent);
	}

	internal bool PoolReturn()
	{
		return ReturnToPool();
	}
}
