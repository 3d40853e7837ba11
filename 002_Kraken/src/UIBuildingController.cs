using UnityEngine;

/// <summary>
/// Shows, in a dialog, the building of a construction timer: its prefab is placed under the
/// container and set up for the UI camera; Clean removes it.
/// </summary>
public class UIBuildingController : MonoBehaviour
{
	public Transform buildingContainer;
	public Color ambience = Color.white;

	private AbstractTimerTracker tracker;
	private GameObject buildingInstance;

	public void Setup(AbstractTimerTracker timerTracker)
	{
		Clean();
		tracker = timerTracker;
		if (tracker == null)
		{
			return;
		}
		tracker.GetSpeedupPrefab(this, OnBuildingPrefabLoaded);
	}

	private void OnBuildingPrefabLoaded(GameObject prefab)
	{
		if (this == null || prefab == null)
		{
			return;
		}
		if (buildingInstance != null)
		{
			Destroy(buildingInstance);
		}
		Transform parent = buildingContainer != null ? buildingContainer : transform;
		buildingInstance = Instantiate(prefab, parent, false) as GameObject;
		buildingInstance.transform.localPosition = Vector3.zero;

		var building = buildingInstance.GetComponent<BuildingController>();
		if (building != null)
		{
			building.Setup();
			building.SetupForUI(parent.position, ambience);
		}
	}

	public void Clean()
	{
		if (tracker != null)
		{
			tracker.CancelIconLoading(this);
			tracker = null;
		}
		if (buildingInstance != null)
		{
			Destroy(buildingInstance);
			buildingInstance = null;
		}
	}

	private void OnDisable()
	{
		Clean();
	}
}
