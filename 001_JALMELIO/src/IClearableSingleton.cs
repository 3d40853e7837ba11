/// <summary>
/// A singleton that can drop its instance when SingletonUtility frees every registered singleton.
/// </summary>
public interface IClearableSingleton
{
	void ClearSingletonInstance();
}
