/*
 * Loads the city layout prefab in the background for a scene loader, instantiates it under this
 * object when it arrives, and toggles the city camera and layout on enable and disable. Unloading
 * destroys the instance and releases the assets queried by this controller.
 */
using System.Collections.Generic;
using UnityEngine;

public class CityLoadingController : MonoBehaviour, ISceneLoadingController
{
	[Header("Scene References")]
	public Camera cityCamera;
	public GameObject cityLayout;

	private GameObject cityRoot;

	// PrefabNames
	[Header("Post Scene Loading")]
	private string cityPrefabName = "CityLayout"; 

	/// <summary>
	/// Operations accumulate across calls to StartInternalSceneLoad until StartInternalSceneUnload
	/// clears the list.
	/// </summary>
	private List<LoadingStatus> loadingOps = new List<LoadingStatus>();
	
	public List<LoadingStatus> StartInternalSceneLoad()
	{
		LoadingStatus cityPrefabLoad = AssetStore.Instance.GetAssetInBackgroundWithProgress<GameObject> (this, AssetChannel.City, cityPrefabName, OnCityLoaded);
		if (cityPrefabLoad != null) {
			loadingOps.Add (cityPrefabLoad);
		}
		return loadingOps;
	}

	public void EnableScene()
	{
		cityCamera.gameObject.SetActive (true);
		cityLayout.gameObject.SetActive (true);
	}

	public void DisableScene()
	{
		cityCamera.gameObject.SetActive (false);
		cityLayout.gameObject.SetActive (false);
	}


	public void StartInternalSceneUnload()
	{
		if (cityRoot != null) {
			Destroy (cityRoot);
		}
		loadingOps.Clear ();
		AssetStore.Instance.ClearQueriedAssets (this);
	}
	
	private void OnCityLoaded(GameObject cityLayoutPrefab)
	{
		// Stored so that unloading can destroy this instance.
		cityRoot = Instantiate (cityLayoutPrefab, transform, false) as GameObject;
	}
}
