/*
 * Shows one wall object for the town hall level: levels are sorted once in Awake, and on enable
 * and on every land update the highest entry not above townHallLevel is activated and all others
 * deactivated. A click invokes the onSelected event.
 */
using System.Collections.Generic;
using JALMELIO;
using UnityEngine;

public class CityLayoutWallController : MonoBehaviour, IClickListener
{
	[System.Serializable] public class CityLayoutWallLevel
	{
		public int level;
		public GameObject cityWall;
	}

	public CityLayoutWallLevel[] cityWallLevels;
	private List<CityLayoutWallLevel> sortedLevelList;

	public void Awake()
	{
		sortedLevelList = new List<CityLayoutWallLevel>(cityWallLevels);
		sortedLevelList.Sort((CityLayoutWallLevel wl1, CityLayoutWallLevel wl2) =>
			{
				return wl1.level.CompareTo(wl2.level);
			});
	}

	public void OnEnable()
	{
		Singleton<LandStore>.Instance.lands.Observe(OnLandUpdate);
		OnLandUpdate();
	}
	public void OnDisable()
	{
		Singleton<LandStore>.Instance.lands.RemoveObservation(OnLandUpdate);
	}

	public void OnLandUpdate()
	{
		GameObject lastSelected = null;
		foreach (var cityWallLevel in sortedLevelList)
		{
			// The lowest level is always taken first, so one wall stays visible even below every
			// level; e.g. levels 1, 5 and 10 with town hall 7 leave only the level-5 wall active.
			if (lastSelected == null || cityWallLevel.level <= Singleton<LandStore>.Instance.townHallLevel)
			{
				if (lastSelected != null) lastSelected.SetActive(false);
				cityWallLevel.cityWall.SetActive(true);

				lastSelected = cityWallLevel.cityWall;
			}
			else
			{
				cityWallLevel.cityWall.SetActive(false);
			}
		}
	}

	[System.Serializable] public class OnSelected : UnityEngine.Events.UnityEvent { }; public OnSelected onSelected;
	public bool OnClick()
	{
		if (onSelected != null)
		{
			onSelected.Invoke();
		}

		// Reports the click as handled whether or not a listener is set.
		return true;
	}
}
