/*
 * Supplies the map camera angle to the base popup behaviour as its CameraAngle.
 */
using UnityEngine;

public class MapPopupBookController : BasePopupBookController
{
	protected override float CameraAngle
	{
		get
		{
			return VerticalSwipeController.CAMERA_ANGLE;
		}
	}
}
