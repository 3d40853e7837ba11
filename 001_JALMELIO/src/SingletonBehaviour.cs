using UnityEngine;

/// <summary>
/// Singleton base for components. The instance is set by the subclass or, when unset, found among
/// the loaded objects on first read.
/// </summary>
public abstract class SingletonBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
	protected static T _instance;

	public static T Instance
	{
		get
		{
			// A destroyed instance compares equal to null, so it is looked up again.
			if (_instance == null)
			{
				_instance = FindObjectOfType<T>();
			}
			return _instance;
		}
		set { _instance = value; }
	}

	/// <summary>
	/// A destroyed instance stops being the singleton, so the next read looks it up again.
	/// </summary>
	protected virtual void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}
}
