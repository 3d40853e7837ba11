/*
 * Asks SingletonUtility to clear its registered singleton instances during Awake.
 */
using UnityEngine;

public class ClearSingletons : MonoBehaviour 
{
	void Awake()
	{
		SingletonUtility.ClearSingletonInstances();
	}
}
