/*
 * Once the scene starts, loads the MainPostLoadServices prefab asynchronously from Resources and
 * instantiates it as a child of this object.
 */
using System.Collections;
using UnityEngine;

public class MainPostLoadController : MonoBehaviour {
    void Start() {
        StartCoroutine(LoadExtraServices());
    }

    private IEnumerator LoadExtraServices() {
        var request = Resources.LoadAsync<GameObject>("Prefabs/Utility/MainPostLoadServices");
        yield return request;
        Instantiate(request.asset as GameObject, transform);
    }
}
