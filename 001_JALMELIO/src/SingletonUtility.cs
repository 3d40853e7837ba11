using System.Collections.Generic;
using JALMELIO.Utility;

public class SingletonUtility
{
	/// <summary>
	/// A collection of all singletons in the game.  Used when we need to free a bunch of memory ASAP
	/// </summary>
	static HashSet<IClearableSingleton> singletons = new HashSet<IClearableSingleton>();

	static public void RegisterSingleton<T>(T obj) where T : IClearableSingleton
	{

		singletons.Add(obj);
	}

	static public void UnregisterSingleton<T>(T obj) where T : IClearableSingleton
	{
		singletons.Remove(obj);
	}

	static public void ClearSingletonInstances()
	{
		// Each singleton is notified and then the whole set is emptied, so every singleton must
		// register again afterwards.
		foreach (var s in singletons)
		{
			Logging.Log("SingletonUtility: Clearing singleton: {0}", s.GetType().Name);
			s.ClearSingletonInstance();
		}
		singletons.Clear();
	}
}
