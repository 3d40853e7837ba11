using UnityEngine;

/// <summary>
/// An object a pool hands out. The pool calls Init once when it creates the object, Setup each time
/// it hands it out and ReturnToPool when it takes it back; lifecycle listeners on the object hear
/// about each step. Destroy gives the object back to its pool, or destroys it when it has none.
/// </summary>
public class BasePoolableObject : MonoBehaviour
{
	public BaseObjectPool pool { get; private set; }

	/// <summary>
	/// True while the object waits in its pool.
	/// </summary>
	public bool isInPool { get; private set; }

	/// <summary>
	/// Returns the object to its pool and answers true; an object without a pool is destroyed and
	/// false is answered.
	/// </summary>
	public virtual bool Destroy()
	{
		if (pool != null)
		{
			pool.ReturnObject(this);
			return true;
		}
		Object.Destroy(gameObject);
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
