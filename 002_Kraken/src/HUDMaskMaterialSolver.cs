/*
 * Registers every MaskableGraphic under this object, inactive ones included, with the HUD material
 * controller so their highlight color is driven centrally. The scan waits until the end of the
 * first frame rather than running in Start.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class HudMaskMaterialSolver : MonoBehaviour
{
	private void Start()
	{
		StartCoroutine(AddMaterialsCoroutine());
	}

	private IEnumerator AddMaterialsCoroutine()
	{
		yield return new WaitForEndOfFrame();
		MaskableGraphic[] componentsInChildren = gameObject.GetComponentsInChildren<MaskableGraphic>(includeInactive: true);
		MaskableGraphic[] array = componentsInChildren;
		foreach (MaskableGraphic renderer in array)
		{
			KrakenScreenController.Instance.hudMaterialController.AddHudGraphic(renderer);
		}
	}
}
