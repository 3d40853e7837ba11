using UnityEngine;
using UnityEngine.UI;



/** Create on the fly to render render the Render Camera
 */
public class RenderedBackgroundController : MonoBehaviour {
	void Start() {
		gameObject.AddComponent<CanvasRenderer>();
		RawImage rawImage = gameObject.AddComponent<RawImage>();
		rawImage.texture = RenderCameraController.Instance.texture;
    }

    private void OnEnable() {
        // Each time it is shown again, the render camera redraws so the backdrop is current.
        RenderCameraController.Instance.RefreshRender();
    }
}
