/*
 * Moves a set of renderers through sorting order as one unit, keyed on a main renderer, so that
 * their layering relative to each other is kept.
 */
using UnityEngine;

public class LayeredRendererGroup : MonoBehaviour {

	public Renderer mainRenderer;
	public Renderer[] renderers;

	public int sortingOrder {
		get {
			return mainRenderer.sortingOrder;
		}
		set {
			// Each extra renderer is shifted by the same offset: main at 5 set to 8 gives a
			// difference of 3, so a renderer at 6 becomes 9.
			int sortOrderDiff = value - mainRenderer.sortingOrder;
			mainRenderer.sortingOrder = value;
			foreach (Renderer renderer in renderers) {
				renderer.sortingOrder += sortOrderDiff;
			}
		}
	}
}
