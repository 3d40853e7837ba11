/*
 * Reports whether this device's SystemInfo.deviceModel exactly matches an entry in the inspector
 * list. The list is copied into a HashSet on first query, so changes made to problemDeviceModels
 * afterwards are not seen.
 */
using System.Collections.Generic;
using UnityEngine;

public class KrakenDeviceSettings : MonoBehaviour
{
	public List<string> problemDeviceModels;

	public bool IsProblemDevice 
	{
		get 
		{
			InitProblemDeviceModelSet();
			return problemDeviceModelSet.Contains(SystemInfo.deviceModel);
		}
	}

	void InitProblemDeviceModelSet()
	{
		if (problemDeviceModelSet == null)
		{
			problemDeviceModelSet = new HashSet<string>(problemDeviceModels);
		}
	}

	private HashSet<string> problemDeviceModelSet;
}
