/// <summary>
/// Plain (non-Unity) singleton base. The instance is whatever object set it last; subclasses such as
/// the stores set _instance in their constructors and register themselves with SingletonUtility.
/// </summary>
public abstract class Singleton<T> : IClearableSingleton where T : class
{
	protected static T _instance;

	public static T Instance
	{
		get { return _instance; }
		set { _instance = value; }
	}

	/// <summary>
	/// Only the current instance clears the static reference, so an older object being cleared
	/// does not drop its replacement.
	/// </summary>
	public virtual void ClearSingletonInstance()
	{
		if (ReferenceEquals(_instance, this))
		{
			_instance = null;
		}
	}
}
