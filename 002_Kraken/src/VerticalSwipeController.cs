/*
 * Scrolls a camera vertically by drag with inertia, clamped between bounds, and drives an ambience
 * parameter from its height. Awake fixes the camera's tilt and height and measures the world
 * offsets of the bottom, centre and top of the screen. SetCameraBounds and SetCameraTarget use
 * those offsets so that bounds refer to screen edges and targets to the screen centre. Update
 * turns pointer drags into world deltas, treating frames where the pointer is over a 2D collider
 * like a release, and decays the last delta after release; MakeTranslationY clamps every move.
 * LateUpdate maps height between the moat values to a 0 to 1 parameter unless the store menu is
 * open.
 */
using UnityEngine;

public class VerticalSwipeController : MonoBehaviour 
{
    public static readonly float CAMERA_ANGLE = -35.0F;
    public static readonly float CAMERA_HEIGHT = 9.0F;

    public Camera uiCamera;

    public Vector3 minOffset;
    public Vector3 offset;
    public Vector3 maxOffset;

    public float cameraMinY;
    public float cameraMaxY;
    public float moatTopCameraY;
    public float moatBottomCameraY;
    
    private bool previousMouseButtonDown = false;
    private Vector3 previousMousePosition = Vector3.zero;

    private float minSwipeFriction;
    private Vector3 deltaPosition = new Vector3(0, 0, 0);
    private Vector2 lastCoordinate = Vector2.zero;
    private Vector3 lastPosition = Vector3.zero;

    private float lastAmbienceUpdateTime = -1;

	void Awake () 
    {
        Vector3 viewportTopRightPosition = new Vector3(Screen.width, Screen.height, 0);
        // The smallest per-frame slowdown is 0.0002 of the main camera's screen diagonal in world
        // units.
        minSwipeFriction = 0.0002f * (Camera.main.ScreenToWorldPoint(viewportTopRightPosition) - Camera.main.ScreenToWorldPoint(Vector3.zero)).magnitude;

        // Height and tilt are set before the offsets are measured, because ScreenToWorldPoint
        // depends on them.
        transform.localPosition = new Vector3(transform.localPosition.x, 0, -CAMERA_HEIGHT);
        transform.rotation = Quaternion.Euler(CAMERA_ANGLE, 0.0f, 0.0f);

        // These three offsets are the world points under the bottom, centre and top of the screen,
        // relative to the camera; bounds and targets subtract them so they refer to screen edges
        // rather than the camera position.
        minOffset = (Vector3)ScreenToWorldPoint(new Vector2(Screen.width / 2, 0));
        maxOffset = (Vector3)ScreenToWorldPoint(new Vector2(Screen.width / 2, Screen.height));
        offset = (Vector3)ScreenToWorldPoint(new Vector2(Screen.width / 2, Screen.height / 2));

        // The moat thresholds shift by the edge offsets: the top threshold by the bottom edge, the
        // bottom threshold by the top edge.
        moatTopCameraY += minOffset.y;
        moatBottomCameraY += maxOffset.y;
    }

    public void SetCameraBounds(float cameraMinY, float cameraMaxY)
    {
        // Converts edge bounds into camera bounds, so the top screen edge can reach the given max
        // and the bottom edge the given min.
        this.cameraMaxY = cameraMaxY - maxOffset.y;
        this.cameraMinY = cameraMinY - minOffset.y;
    }

    public void SetCameraTarget(float targetY)
    {
        // Puts the screen centre, not the camera, at targetY; this path skips the bounds clamp.
        float cameraY = targetY - offset.y;

        transform.position = new Vector3(transform.position.x, cameraY, transform.position.z);
    }

    public Vector2 ScreenToWorldPoint(Vector2 screenPoint)
    {
        Vector3 rayDirection = gameObject.GetComponent<Camera>().ScreenPointToRay(screenPoint).direction;
        // Scales the ray so its z component equals CAMERA_HEIGHT; only x and y are used
        // afterwards.
        Vector3 cameraYLevelScreenPoint = (rayDirection / rayDirection.z) * CAMERA_HEIGHT;

        // Uses this object's own Camera, not uiCamera, and subtracts the centre offset from the
        // result.
        return (Vector2)transform.position + (Vector2)cameraYLevelScreenPoint - (Vector2)offset;
    }

	void Update()
    {
        bool isPointingOnLand = false;
        // A pointer over a 2D collider, hit through uiCamera, counts as pointing on land and stops
        // the drag for that frame.
        if (Input.GetMouseButton(0))
        {
            Ray cameraRay = uiCamera.ScreenPointToRay(Input.mousePosition);
            var hitInfo = Physics2D.Raycast(cameraRay.origin, cameraRay.direction);
            isPointingOnLand = (hitInfo.collider != null);
        }

        float translateY = 0;

        if (Input.GetMouseButton(0) && !isPointingOnLand)
        {
            if (previousMouseButtonDown)
            {
                // Previous minus current, so the camera moves opposite to the finger and the
                // content follows it.
                deltaPosition = ScreenToWorldPoint(previousMousePosition) - ScreenToWorldPoint(Input.mousePosition);
                translateY = deltaPosition.y;
            }

            // The first pressed frame only records the position; movement starts on the next
            // frame.
            previousMouseButtonDown = true;
            previousMousePosition = Input.mousePosition;
        }

        else
        {
            previousMouseButtonDown = false;

            if (deltaPosition.y != 0)
            {
                // Inertia keeps 90% of the last delta but removes at least minSwipeFriction and
                // never flips sign; for example, with friction 0.002, 0.1 becomes 0.09 while 0.01
                // becomes 0.008.
                translateY = deltaPosition.y * 0.9f;

                if (deltaPosition.y > 0)
                {
                    translateY = Mathf.Min(translateY, deltaPosition.y - minSwipeFriction);
                    if (translateY < 0)
                    {
                        translateY = 0;
                    }
                }

                else
                {
                    translateY = Mathf.Max(translateY, deltaPosition.y + minSwipeFriction);
                    if (translateY > 0)
                    {
                        translateY = 0;
                    }
                }

                // Stored so the decay continues from the reduced value next frame.
                deltaPosition = new Vector3(0, translateY, 0);
            }
        }

        // Called every frame; a zero translation does nothing.
        MakeTranslationY(translateY);
    }

    public void MakeTranslationY(float translateY)
    {
        if (translateY != 0)
        {
            // Clamps the move so the camera ends exactly on a bound, which can also pull it back
            // when it is already past one.
            if (transform.position.y + translateY > cameraMaxY)
            {
                translateY = cameraMaxY - transform.position.y;
            }
            else if (transform.position.y + translateY < cameraMinY)
            {
                translateY = cameraMinY - transform.position.y;
            }

            transform.Translate(0, translateY, 0, Space.World);
        }
    }

    public void MakeTranslationY(Vector3 from, Vector3 to)
    {
        // from minus to, matching the drag direction used in Update.
        float translationY = (from - to).y;
        MakeTranslationY(translationY);
    }

    void LateUpdate()
    {
        // Ambience updates pause while the store menu is open.
        if (KrakenScreenController.Instance.IsMenuActive<StoreMenuController>())
        {
            return;
        }

        // Throttled to at most one update per PARAMETER_UPDATE_INTERVAL seconds.
        if (Time.time - lastAmbienceUpdateTime >= BackgroundAudioSequenceController.PARAMETER_UPDATE_INTERVAL)
        {
            lastAmbienceUpdateTime = Time.time;

            if (transform.position.y >= moatTopCameraY)
            {
                SingletonBehaviour<BackgroundAudioStateController>.Instance.SetAmbienceCityParams(0);
            }
            else if (transform.position.y <= moatBottomCameraY)
            {
                SingletonBehaviour<BackgroundAudioStateController>.Instance.SetAmbienceCityParams(1);
            }
            else
            {
                // Linear from 0 at moatTopCameraY to 1 at moatBottomCameraY; for example, with top
                // 10 and bottom 0, a camera at 7.5 gives 0.25.
                float onWallParam = (moatTopCameraY - transform.position.y) / (moatTopCameraY - moatBottomCameraY);
                SingletonBehaviour<BackgroundAudioStateController>.Instance.SetAmbienceCityParams(onWallParam);
            }
        }
    }
}
