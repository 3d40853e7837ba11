using System;
using UnityEngine;

/// <summary>
/// The realm map camera. It looks straight down on the map (map units; the map's origin sits at
/// offset in the scene) and knows which tile is at the centre of the screen, which tiles it
/// covers, and where a screen point lies on the map. It moves to a place (animated or not), can
/// follow a march, zooms by the player's saved zoom level, and tells its listeners when its
/// position, its tile, its field of view or a zoom changed.
/// </summary>
public class RealmCameraController : MonoBehaviour
{
	public const float CAMERA_ZOOM_DEFAULT = 1f;
	public const float CAMERA_ZOOM_MIN = 0.5f;
	public const float CAMERA_ZOOM_MAX = 2f;

	public Camera realmCamera;
	/// <summary>
	/// Where the map's origin is placed in the scene; the map's containers are put there.
	/// </summary>
	public Vector3 offset;
	public float cameraDistance = 20f;
	/// <summary>
	/// Half the view's height in map units at the default zoom.
	/// </summary>
	public float baseOrthographicSize = 10f;
	public float translationDuration = 0.5f;
	public int bufferTiles = 2;

	public event Action OnPositionChanged;
	public event Action OnCoordinateChanged;
	public event Action OnFieldOfViewChanged;
	public event Action OnZoomCompleted;

	private Vector2 centerPosition;
	private bool positioned;
	private float zoomLevel = CAMERA_ZOOM_DEFAULT;
	private RealmCoordinate lastCoordinate = RealmCoordinate.Empty;

	private bool animating;
	private Vector2 animationStart;
	private Vector2 animationTarget;
	private float animationStartTime;
	private Action animationComplete;

	private March followedMarch;
	private Vector2 followScreenOffset;

	// ------------ State ------------

	/// <summary>
	/// The tile at the centre of the screen.
	/// </summary>
	public RealmCoordinate currentCenter
	{
		get { return PositionToCoordinate(centerPosition); }
	}

	/// <summary>
	/// The tile where the UI shows its focus: a little below the screen centre.
	/// </summary>
	public RealmCoordinate currentUiCenter
	{
		get { return PositionToCoordinate(ScreenToRealmPosition(ScreenCenter + RealmHelper.OBJECT_ONSCREEN_OFFSET)); }
	}

	/// <summary>
	/// The tiles the view covers.
	/// </summary>
	public RealmRange currentRange
	{
		get
		{
			float halfHeight = OrthographicSize / RealmLayoutTileController.TILE_SIZE;
			float halfWidth = halfHeight * Aspect;
			RealmCoordinate center = currentCenter;
			int dx = Mathf.CeilToInt(halfWidth);
			int dy = Mathf.CeilToInt(halfHeight);
			return new RealmRange() { Left = center.x - dx, Right = center.x + dx, Bottom = center.y - dy, Top = center.y + dy };
		}
	}

	/// <summary>
	/// The covered tiles and a margin around them, for polling ahead of the view.
	/// </summary>
	public RealmRange bufferRange
	{
		get { return RealmRange.Extend(currentRange, bufferTiles, bufferTiles, bufferTiles, bufferTiles); }
	}

	public bool IsFollowing
	{
		get { return followedMarch != null; }
	}

	public bool IsTranslationAnimating
	{
		get { return animating; }
	}

	/// <summary>
	/// True when the camera stands still, or its move ends within distance map units of where it is.
	/// </summary>
	public bool IsStoppingWithin(float distance)
	{
		if (!animating)
		{
			return true;
		}
		return (animationTarget - centerPosition).magnitude <= distance;
	}

	/// <summary>
	/// The tile the camera is moving to (its own tile when it stands still).
	/// </summary>
	public RealmCoordinate StoppingCoordinate
	{
		get { return animating ? PositionToCoordinate(animationTarget) : currentCenter; }
	}

	// ------------ Moves ------------

	public void CenterAt(int x, int y, bool animated = true)
	{
		CenterAt(x, y, Vector2.zero, animated, null, null);
	}

	/// <summary>
	/// Brings tile (x, y) to the screen centre moved by screenOffset pixels. onStart runs as the
	/// move begins, onComplete when the camera is there.
	/// </summary>
	public void CenterAt(int x, int y, Vector2 screenOffset, bool animated = true, Action onStart = null, Action onComplete = null)
	{
		MoveTo(RealmLayoutTileController.GetTilePosition(x, y), screenOffset, animated, onStart, onComplete);
	}

	public void CenterAt(Site site, Vector2 screenOffset, bool animated = true, Action onStart = null, Action onComplete = null)
	{
		if (site == null)
		{
			return;
		}
		MoveTo(site.Position, screenOffset, animated, onStart, onComplete);
	}

	public void CenterAt(March march, Vector2 screenOffset, bool animated = true, Action onStart = null, Action onComplete = null)
	{
		if (march == null)
		{
			return;
		}
		MoveTo(march.CurrentPosition, screenOffset, animated, onStart, onComplete);
	}

	/// <summary>
	/// Keeps the march at the screen centre moved by screenOffset pixels, until another move.
	/// </summary>
	public void FollowMarch(March march, Vector2 screenOffset)
	{
		animating = false;
		animationComplete = null;
		followedMarch = march;
		followScreenOffset = screenOffset;
		if (march != null)
		{
			SetCenter(march.CurrentPosition - ScreenOffsetToMap(screenOffset));
		}
	}

	private void MoveTo(Vector2 position, Vector2 screenOffset, bool animated, Action onStart, Action onComplete)
	{
		followedMarch = null;
		Vector2 target = position - ScreenOffsetToMap(screenOffset);
		if (onStart != null)
		{
			onStart();
		}
		if (animated && positioned && isActiveAndEnabled && (target - centerPosition).sqrMagnitude > 0.0001f)
		{
			animating = true;
			animationStart = centerPosition;
			animationTarget = target;
			animationStartTime = Time.time;
			animationComplete = onComplete;
			return;
		}
		animating = false;
		animationComplete = null;
		SetCenter(target);
		if (onComplete != null)
		{
			onComplete();
		}
	}

	private void Update()
	{
		if (animating)
		{
			float t = translationDuration > 0f ? Mathf.Clamp01((Time.time - animationStartTime) / translationDuration) : 1f;
			float eased = t * t * (3f - 2f * t);
			Vector2 next = Vector2.Lerp(animationStart, animationTarget, eased);
			if (t >= 1f)
			{
				animating = false;
			}
			// The last step reports the camera at rest even where it moves no further.
			SetCenter(next, !animating);
			if (!animating)
			{
				var complete = animationComplete;
				animationComplete = null;
				if (complete != null)
				{
					complete();
				}
			}
		}
		else if (followedMarch != null)
		{
			SetCenter(followedMarch.CurrentPosition - ScreenOffsetToMap(followScreenOffset));
		}
	}

	// ------------ Zoom ------------

	private void Start()
	{
		if (PreferenceStore.Instance != null)
		{
			SetZoom(PreferenceStore.Instance.realmCameraZoomLevel);
		}
	}

	/// <summary>
	/// Zooms to the level (1 is the default view; larger shows less of the map).
	/// </summary>
	public void SetZoom(float level)
	{
		zoomLevel = Mathf.Clamp(level, CAMERA_ZOOM_MIN, CAMERA_ZOOM_MAX);
		if (realmCamera != null)
		{
			realmCamera.orthographicSize = baseOrthographicSize / zoomLevel;
		}
		if (OnFieldOfViewChanged != null)
		{
			OnFieldOfViewChanged();
		}
		if (OnZoomCompleted != null)
		{
			OnZoomCompleted();
		}
	}

	// ------------ Placement ------------

	private void OnEnable()
	{
		SingletonBehaviour<NavigationController>.Instance.realmCameraController = this;
		if (positioned)
		{
			return;
		}
		// First time in the realm: start over the player's city, else the middle of the map.
		Site city = Singleton<RealmStore>.Instance != null ? Singleton<RealmStore>.Instance.UserCitySite : null;
		if (city != null)
		{
			SetCenter(city.Position);
			return;
		}
		RealmMap map = Singleton<RealmStore>.Instance != null ? Singleton<RealmStore>.Instance.currentWorldMap : null;
		if (map != null)
		{
			SetCenter(RealmLayoutTileController.GetTilePosition(map.width / 2, map.height / 2));
		}
	}

	private void SetCenter(Vector2 position, bool stopped = false)
	{
		bool moved = stopped || !positioned || (position - centerPosition).sqrMagnitude > 0f;
		centerPosition = position;
		positioned = true;

		Vector3 cameraPosition = offset + new Vector3(position.x, position.y, -cameraDistance);
		if (realmCamera != null)
		{
			realmCamera.transform.position = cameraPosition;
		}
		else
		{
			transform.position = cameraPosition;
		}

		if (moved && OnPositionChanged != null)
		{
			OnPositionChanged();
		}
		// The coordinate told is the tile of the UI's focus, which the pin bar shows.
		RealmCoordinate coordinate = currentUiCenter;
		if (coordinate != lastCoordinate)
		{
			lastCoordinate = coordinate;
			if (OnCoordinateChanged != null)
			{
				OnCoordinateChanged();
			}
		}
	}

	/// <summary>
	/// The map point under a screen point (pixels).
	/// </summary>
	public Vector2 ScreenToRealmPosition(Vector2 screenPoint)
	{
		return centerPosition + ScreenOffsetToMap(screenPoint - ScreenCenter);
	}

	private Vector2 ScreenOffsetToMap(Vector2 screenOffset)
	{
		float height = Mathf.Max(1, Screen.height);
		return screenOffset * (2f * OrthographicSize / height);
	}

	private static Vector2 ScreenCenter
	{
		get { return new Vector2(Screen.width / 2f, Screen.height / 2f); }
	}

	private float OrthographicSize
	{
		get { return realmCamera != null ? realmCamera.orthographicSize : baseOrthographicSize / zoomLevel; }
	}

	private float Aspect
	{
		get
		{
			if (realmCamera != null && realmCamera.aspect > 0f)
			{
				return realmCamera.aspect;
			}
			return Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;
		}
	}

	public static RealmCoordinate PositionToCoordinate(Vector2 position)
	{
		return new RealmCoordinate(Mathf.FloorToInt(position.x / RealmLayoutTileController.TILE_SIZE),
			Mathf.FloorToInt(position.y / RealmLayoutTileController.TILE_SIZE));
	}
}
