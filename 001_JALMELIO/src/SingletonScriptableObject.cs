using UnityEngine;

/// <summary>
/// Singleton base for settings assets. The asset is looked up among loaded objects, then loaded
/// from Resources by its type name; a blank asset is created when neither exists.
/// </summary>
public abstract class SingletonScriptableObject<T> : ScriptableObject where T : ScriptableObject
{
	static T _instance;

	public static T Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<T>();
			}
			if (_instance == null)
			{
				_instance = Resources.Load<T>(typeof(T).Name);
			}
			if (_instance == null)
			{
				_instance = ScriptableObject.CreateInstance<T>();
			}
			return _instance;
		}
	}
}
