/*
 * Deactivates the GameObject it is attached to as soon as its Awake runs.
 */
using UnityEngine;

public class DebugGameObjectDisabler : MonoBehaviour {

	void Awake() {
		gameObject.SetActive(false);
	}

}
