using System;
using UnityEngine;

/// <summary>
/// Follows the realm camera and tells when the range of tiles it covers changes
/// (OnRealmRangeChanged, also when the camera comes to rest) and when the set of tiles actually in view changes
/// (OnRealmFrustumChanged, culled against the camera over the ground plane).
/// </summary>
public class RealmRangeController : MonoBehaviour
{
	public RealmCameraController cameraController;
	public Transform groundTransform;

	public event Action OnRealmRangeChanged;
	public event Action OnRealmFrustumChanged;

	public readonly RealmFrustumRange frustumRange = new RealmFrustumRange();

	private RealmRange lastRange = RealmRange.Invalid;
	private bool wasMoving;

	private void OnEnable()
	{
		if (cameraController != null)
		{
			cameraController.OnPositionChanged += Refresh;
			cameraController.OnFieldOfViewChanged += Refresh;
		}
		Refresh();
	}

	private void OnDisable()
	{
		if (cameraController != null)
		{
			cameraController.OnPositionChanged -= Refresh;
			cameraController.OnFieldOfViewChanged -= Refresh;
		}
	}

	/// <summary>
	/// Re-reads the camera's range and view and reports what changed.
	/// </summary>
	public void Refresh()
	{
		if (cameraController == null)
		{
			return;
		}
		RealmRange range = cameraController.currentRange;
		// A camera that comes to rest reports its range again: the views skip the changes made while it moved.
		bool stopped = wasMoving && !cameraController.IsTranslationAnimating;
		wasMoving = cameraController.IsTranslationAnimating;
		if (!range.Equals(lastRange) || stopped)
		{
			lastRange = range;
			if (OnRealmRangeChanged != null)
			{
				OnRealmRangeChanged();
			}
		}

		Camera camera = cameraController.realmCamera;
		if (camera == null || Singleton<RealmStore>.Instance.currentWorldMap == null)
		{
			return;
		}
		Transform ground = groundTransform != null ? groundTransform : transform;
		if (frustumRange.Cull(camera, range.BottomLeft, range.TopRight, ground) && OnRealmFrustumChanged != null)
		{
			OnRealmFrustumChanged();
		}
	}
}
