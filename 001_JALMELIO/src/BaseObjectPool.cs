using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps copies of one poolable prefab for reuse. Awake creates initialSize inactive copies under
/// the pool; GetObject activates a free copy (making a new one when the pool may grow), and a
/// returned copy goes back inactive under the pool.
/// </summary>
public class BaseObjectPool : MonoBehaviour
{
	/// <summary>
	/// The prefab the pool copies.
	/// </summary>
	public BasePoolableObject poolableObject;
	public int initialSize = 0;
	public bool grows = true;
	/// <summary>
	/// Where handed-out copies are parented; null leaves them under the pool.
	/// </summary>
	public Transform container;

	protected readonly List<BasePoolableObject> available = new List<BasePoolableObject>();
	protected readonly List<BasePoolableObject> granted = new List<BasePoolableObject>();

	void Awake()
	{
		OnAwake();
	}

	/// <summary>
	/// Fills the pool with initialSize copies.
	/// </summary>
	protected virtual void OnAwake()
	{
		if (poolableObject == null)
		{
			return;
		}
		for (int i = available.Count + granted.Count; i < initialSize; i++)
		{
			available.Add(CreateObject());
		}
	}

	protected virtual void OnDestroy()
	{
		available.Clear();
		granted.Clear();
	}

	public GameObject pooledObject
	{
		get { return poolableObject == null ? null : poolableObject.gameObject; }
	}

	protected virtual BasePoolableObject CreateObject()
	{
		var copy = Instantiate(poolableObject, transform, false);
		copy.gameObject.SetActive(false);
		copy.PoolInit(this);
		return copy;
	}

	/// <summary>
	/// A free copy, activated; null when the pool is empty and may not grow.
	/// </summary>
	public GameObject GetObject()
	{
		var poolable = GetPoolableObject();
		return poolable == null ? null : poolable.gameObject;
	}

	public T GetObject<T>() where T : Component
	{
		var poolable = GetPoolableObject();
		if (poolable == null)
		{
			return null;
		}
		var typed = poolable as T;
		return typed != null ? typed : poolable.GetComponent<T>();
	}

	protected virtual BasePoolableObject GetPoolableObject()
	{
		BasePoolableObject poolable = null;
		// Copies destroyed from outside are dropped on the way.
		while (available.Count > 0 && poolable == null)
		{
			poolable = available[available.Count - 1];
			available.RemoveAt(available.Count - 1);
		}
		if (poolable == null)
		{
			if (!grows || poolableObject == null)
			{
				Debug.LogWarning(string.Format("{0}: pool is empty and may not grow", name));
				return null;
			}
			poolable = CreateObject();
		}

		granted.Add(poolable);
		if (container != null)
		{
			poolable.transform.SetParent(container, false);
		}
		poolable.transform.SetAsLastSibling();
		poolable.gameObject.SetActive(true);
		poolable.Setup();
		return poolable;
	}

	/// <summary>
	/// Takes a copy back: it is deactivated and parented under the pool. Objects of another pool
	/// are passed to that pool; objects of no pool are destroyed.
	/// </summary>
	public void ReturnObject(BasePoolableObject poolable)
	{
		if (poolable == null)
		{
			return;
		}
		if (poolable.pool != this)
		{
			if (poolable.pool != null)
			{
				poolable.pool.ReturnObject(poolable);
			}
			else
			{
				Destroy(poolable.gameObject);
			}
			return;
		}
		if (!granted.Contains(poolable) || !poolable.PoolReturn())
		{
			return;
		}
		granted.Remove(poolable);
		poolable.gameObject.SetActive(false);
		poolable.transform.SetParent(transform, false);
		available.Add(poolable);
	}

	public void ReturnObject(Component component)
	{
		if (component != null)
		{
			ReturnObject(component.GetComponent<BasePoolableObject>());
		}
	}

	public void ReturnObject(GameObject pooled)
	{
		if (pooled != null)
		{
			ReturnObject(pooled.GetComponent<BasePoolableObject>());
		}
	}

	/// <summary>
	/// Returns every handed-out copy.
	/// </summary>
	public void Reset()
	{
		foreach (var poolable in granted.ToArray())
		{
			if (poolable != null)
			{
				ReturnObject(poolable);
			}
		}
		granted.Clear();
	}
}
