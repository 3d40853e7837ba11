using UnityEngine;

/// <summary>
/// Projection helpers for HUD elements that follow objects in the world.
/// </summary>
public static class KrakenTransformExtensions
{
	/// <summary>
	/// Projects the target into the camera's screen: screenSpace is its screen point (z is the
	/// distance from the camera, also given as depth) and sizedBounds the screen-pixel size of the
	/// renderers under it (zero when it has none). The canvas is the one the HUD is drawn on; its
	/// pixel rect bounds the result.
	/// </summary>
	public static void CalculateScreenSpaceCameraCanvasValues(Transform target, Camera camera, Canvas canvas, out Vector3 screenSpace, out Vector2 sizedBounds, out float depth)
	{
		screenSpace = camera.WorldToScreenPoint(target.position);
		depth = screenSpace.z;
		sizedBounds = Vector2.zero;

		var renderers = target.GetComponentsInChildren<Renderer>();
		if (renderers.Length == 0)
		{
			return;
		}

		Bounds bounds = renderers[0].bounds;
		for (int i = 1; i < renderers.Length; i++)
		{
			bounds.Encapsulate(renderers[i].bounds);
		}

		Vector3 min = bounds.min;
		Vector3 max = bounds.max;
		float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
		for (int corner = 0; corner < 8; corner++)
		{
			var point = new Vector3((corner & 1) == 0 ? min.x : max.x, (corner & 2) == 0 ? min.y : max.y, (corner & 4) == 0 ? min.z : max.z);
			Vector3 projected = camera.WorldToScreenPoint(point);
			minX = Mathf.Min(minX, projected.x);
			minY = Mathf.Min(minY, projected.y);
			maxX = Mathf.Max(maxX, projected.x);
			maxY = Mathf.Max(maxY, projected.y);
		}

		Rect pixelRect = canvas.pixelRect;
		float width = Mathf.Min(maxX - minX, pixelRect.width > 0 ? pixelRect.width : float.MaxValue);
		float height = Mathf.Min(maxY - minY, pixelRect.height > 0 ? pixelRect.height : float.MaxValue);
		sizedBounds = new Vector2(width, height);
	}
}
