/*
 * Keeps a screen marker pointing at a realm tile, whether the target is on screen or off it.
 * OnCameraViewUpdate projects the tile centre, scales it into the parent rect, and clamps it to
 * the padded edges along the line from the rect centre. Whether clamping happened drives the enter
 * and exit animations, and the arrow and travel-time label follow. Camera handlers are attached
 * only while the realm view is active, and this is re-checked whenever the navigation camera
 * reports a change. A click centres the camera on the tile before a menu is opened.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using JALMELIO;
using TMPro;

using Random = UnityEngine.Random;
using JALMELIO.UI;

public class RealmDiscoveryIndicatorController : MonoBehaviour
{
    /// <summary>
    /// Stays false until the first Setup, so OnEnable does not position a marker that has no
    /// target.
    /// </summary>
    private bool setup = false;
    public Image icon;
    public Image arrow;
    public RectTransform arrowTransform;
    public GameObject distanceContainer;
    public TMP_Text distanceLabel;

    [HideInInspector]
    public RealmDiscoveryController parent;

    /// <summary>
    /// The target's tile coordinates; they are floats so a target can sit between tiles, and
    /// OnClick truncates them to ints.
    /// </summary>
    float coordX, coordY;
    RealmObject realmObject;
    /// <summary>
    /// Used up by the first SetTriggerEnter, so only the first entry after Setup skips the enter
    /// delay.
    /// </summary>
    public bool ImmediateEnter { get; protected set; }

    public Animator animator;
    /// <summary>
    /// The result of the last clamp test; only a change in it starts an animation, and OnClick
    /// opens a menu only while it is true.
    /// </summary>
    protected bool isOnScreen = false;

    public UICollider uiCollider;
    private Transform _transformCache;

    public Transform CachedTransform
    {
        get
        {
            if (_transformCache == null)
            {
                _transformCache = transform;
            }
            return _transformCache;
        }
    }

    // Delay to avoid enter animation exiting if already on screen, ignored
    // if the indicator is overlapping the screen border
    static readonly float ENTER_ANIM_DELAY = 2;
    /// <summary>
    /// Added to y after clamping, so the marker sits 120 units above its clamped point.
    /// </summary>
    static readonly float OFFSET_Y = 120;

    /// <summary>
    /// True exactly while this instance's handlers are attached to the realm camera events, which
    /// keeps them from being added twice.
    /// </summary>
    private bool cameraSubscribed = false;

    public virtual void Setup(int x, int y, Sprite sprite, RealmObject obj, bool displayDistance = false, bool immediateEnterIfOnScreen = false)
    {
        Setup((float)x, (float)y, sprite, obj, displayDistance, immediateEnterIfOnScreen);
    }

    public virtual void Setup(float x, float y, Sprite sprite, RealmObject obj, bool displayDistance = false, bool immediateEnterIfOnScreen = false)
    {
        coordX = x;
        coordY = y;        
        icon.sprite = sprite;
        realmObject = obj;
        distanceContainer.SetActive(displayDistance);
        ImmediateEnter = immediateEnterIfOnScreen;
        setup = true;
        OnCameraViewUpdate();
    }

    /// <summary>
    /// Clears the target for reuse but leaves setup true, so a later OnEnable without a new Setup
    /// positions the marker at tile (0, 0).
    /// </summary>
    public void Reset()
    {
        ResetAnimation();
        icon.sprite = null;
        coordX = coordY = 0f;
        realmObject = null;
        ImmediateEnter = false;
    }

    public void ResetAnimation()
    {
        // Cancels any delayed enter or exit by name, so a timer left from the previous target
        // cannot fire after reuse. With isOnScreen false, the next on-screen result counts as a
        // change and plays Enter.
        CancelInvoke("AnimatorEnter");
        CancelInvoke("AnimatorExit");

        isOnScreen = false;
        animator.ResetTrigger("Enter");
        animator.ResetTrigger("Exit");
        uiCollider.gameObject.SetActive(true);
        uiCollider.Interactable = true;
    }

    private void OnEnable()
    {
        // Registers for camera changes and runs once now, so the realm subscription matches the
        // current view at once.
        NavigationController.Instance.ObserveCamera(CameraUpdate);
        CameraUpdate();

        if (setup)
        {
            ResetAnimation();

            OnCameraViewUpdate();
        }
    }
 
	private void OnDisable()
	{
		if (NavigationController.Instance != null)
		{
			// Unhooks the camera handlers whenever they are still attached.
			if (cameraSubscribed)
			{
				RealmCameraController r = NavigationController.Instance.realmCameraController;

				if (r != null)
				{
					r.OnPositionChanged -= OnCameraViewUpdate;
					r.OnFieldOfViewChanged -= OnCameraViewUpdate;
				}

				cameraSubscribed = false;
			}

			NavigationController.Instance.RemoveCameraObservation(CameraUpdate);
		}
	}

    void CameraUpdate()
    {
        if (NavigationController.Instance.inRealmView)
        {
            if (!cameraSubscribed)
            {
                RealmCameraController r = NavigationController.Instance.realmCameraController;
                r.OnPositionChanged += OnCameraViewUpdate;
                r.OnFieldOfViewChanged += OnCameraViewUpdate;
            }

            cameraSubscribed = true;
        }
        else
        {
            // Leaving the realm view removes the handlers and clears the flag.
            if (cameraSubscribed)
            {
                RealmCameraController r = NavigationController.Instance.realmCameraController;
                if (r != null)
                {
                    r.OnPositionChanged -= OnCameraViewUpdate;
                    r.OnFieldOfViewChanged -= OnCameraViewUpdate;
                }
            }
            cameraSubscribed = false;
        }
    }

    public virtual void OnCameraViewUpdate()
    {
        if (NavigationController.Instance.inRealmView)
        {
            // The target tile's centre in world space: tile (2, 3) maps to (2.5, 3.5) times
            // TILE_SIZE, plus the camera offset.
            Vector3 vpos = new Vector3(coordX + 0.5f, coordY + 0.5f, 0) * RealmLayoutTileController.TILE_SIZE + NavigationController.Instance.realmCameraController.offset;
            Vector3 p = NavigationController.Instance.realmCameraController.realmCamera.WorldToScreenPoint(vpos);
            // A negative z means the point is behind the camera; negating the vector flips the
            // projected x and y along with z.
            if (p.z < 0) p = -p;

			RectTransform parentRect = parent.transform as RectTransform;

            // Converts screen pixels into parent rect units: with a 1920-wide screen and a
            // 960-wide rect, screen x 1440 becomes 720.
            float old_x = p.x / Screen.width * parentRect.rect.width;
            float old_y = p.y / Screen.height * parentRect.rect.height;
            p = new Vector3(old_x, old_y, p.z);

            //enforce indicator to stick to circumference
            //instead of allowing the indicator to float and stick to the corners
            bool circumferencePositioning = false;
            float? radialEnforcedY = null;

            // The slope of the line from the rect centre to the point; clamped positions slide
            // along this line. If the point is straight above or below the centre, the slope is
            // infinite and a vertical clamp puts x at the centre.
            float lineEquationM = (old_y - parentRect.rect.height/2.0f) / (old_x - parentRect.rect.width/2.0f);
            // Left and right edges are tried first. Take a 1000x600 rect with right padding 100
            // and a point at (1300, 450): the slope is 150/800 = 0.1875, x is clamped to 900, and
            // y becomes 0.1875 * 400 + 300 = 375.
            if (old_x > (parentRect.rect.width - parent.rightPadding))
            {
                old_x = (parentRect.rect.width - parent.rightPadding);
                radialEnforcedY = lineEquationM * (parentRect.rect.width - parent.rightPadding - parentRect.rect.width/2.0f) + parentRect.rect.height/2.0f;
            }
            else if (old_x < parent.leftPadding)
            {
                old_x = parent.leftPadding;
                radialEnforcedY = lineEquationM * (parent.leftPadding - parentRect.rect.width/2.0f) + parentRect.rect.height/2.0f;
            }

            // The y found on the line is kept only if it lies within the vertical padding.
            // Otherwise the point is past a corner, and the vertical clamp below works out x again
            // on the same line.
            if (radialEnforcedY != null && radialEnforcedY.Value <= (parentRect.rect.height - parent.topPadding) && radialEnforcedY.Value >= parent.bottomPadding)
            {
                old_y = radialEnforcedY.Value;
                circumferencePositioning = true;
            }

            if (circumferencePositioning == false)
            {
                if (old_y > (parentRect.rect.height - parent.topPadding))
                {
                    old_y = parentRect.rect.height - parent.topPadding;
                    old_x = (parentRect.rect.height - parent.topPadding - parentRect.rect.height/2.0f) / lineEquationM + parentRect.rect.width/2.0f;
                    circumferencePositioning = true;
                }
                else if (old_y < parent.bottomPadding)
                {
                    old_y = parent.bottomPadding;
                    old_x = (parent.bottomPadding - parentRect.rect.height/2.0f) / lineEquationM + parentRect.rect.width/2.0f;
                    circumferencePositioning = true;
                }
            }
			
            if (circumferencePositioning)
            {
                UpdateOffScreen();
            }
            else
            {
                UpdateOnScreen();
            }

            Vector3 position = new Vector3(old_x, old_y + OFFSET_Y, 0);
            (transform as RectTransform).anchoredPosition = position;

            // Points from the placed marker toward the unclamped point, so for an on-screen target
            // the arrow points straight down across the OFFSET_Y gap.
            Vector2 normalDirection = (p - position).normalized;

            UpdateArrow(normalDirection);

			UpdateDistance();
        }
    }

	/// <summary>
	/// Estimates march time from the realm point under the screen centre, shifted by
	/// OBJECT_ONSCREEN_OFFSET, to the target tile's centre.
	/// </summary>
	public virtual void UpdateDistance()
	{
		if (!distanceContainer.activeSelf) return;

        float marchSpeed = Singleton<AttributeStore>.Instance.Query(
            AttributeType.MARCH_SPEED,
            Singleton<ConfigStore>.Instance.GameConfig.marchSpeedBase);

        // prevent div by zero
        if (marchSpeed <= 0)
        {
            distanceLabel.text = "Inf";
            return;
        }

        RealmCameraController realmCameraController = NavigationController.Instance.realmCameraController;
        Vector2 cameraViewportPostion = realmCameraController.ScreenToRealmPosition(
            new Vector2(Screen.width / 2f, Screen.height / 2f) + RealmHelper.OBJECT_ONSCREEN_OFFSET);

        Vector2 distance =
            (new Vector2(coordX, coordY) + Vector2.one * 0.5f)
            * RealmLayoutTileController.TILE_SIZE
            - cameraViewportPostion;

        // Dividing the distance by TILE_SIZE gives tiles, and dividing by march speed gives
        // seconds: 10 tiles at speed 2 is 5 seconds.
        float seconds =
            distance.magnitude / RealmLayoutTileController.TILE_SIZE / marchSpeed;

        if (seconds < 1)
        {
            distanceLabel.text = "< 1s";
        }
        else
        {
            TimeSpan ts = TimeSpan.FromSeconds((double)seconds);
            distanceLabel.text = KrakenUtility.FormatAbbreviatedTimeSpan(
                ts, true, 0);
        }
    }

    public virtual void UpdateArrow(Vector2 direction)
    {
        // Vector2.Angle from straight down gives an unsigned 0 to 180, and the sign of the cross
        // product picks the side. (1, 0) gives 90 with a negative z and stays 90; (-1, 0) gives 90
        // with a positive z and becomes 270.
        float angle = Vector2.Angle(direction, -Vector2.up);
        if (Vector3.Cross(direction, -Vector2.up).z > 0)
        {
            angle = 360 - angle;
        }
        
        arrowTransform.localRotation = Quaternion.Euler(0, 0, angle);
    }

    public void OnClick()
    {
        NavigationController.Instance.NavigateToRealm(null, () => {
            NavigationController.Instance
                .realmCameraController.CenterAt(
                    (int)coordX,
                    (int)coordY,
                    RealmHelper.OBJECT_ONSCREEN_OFFSET,
                    true, null, () =>
                    {
                        KrakenScreenController kscontroller = KrakenScreenController.Instance;
                        // A menu opens only for a known target that is marked on screen, and only
                        // while the realm context control is hidden.
                        if (realmObject != null && isOnScreen &&
                            !kscontroller.realmContextControl.gameObject.activeSelf)
                        {
                            March march = realmObject as March;
                            if (march != null)
                            {
                                KrakenScreenController.Instance.ShowRealmMenu(
                                   march, false);
                            }

                            // For an activity, the site at the activity's x, y is looked up and
                            // that site's menu is shown.
                            Site site = realmObject as Site;
                            if (site == null)
                            {
                                Activity activity = realmObject as Activity;
                                if (activity != null)
                                {
                                    site = Singleton<RealmStore>.Instance.GetSiteAt(
                                        activity.x, 
                                        activity.y);
                                }
                            }

                            if (site != null)
                            {
                                KrakenScreenController.Instance.ShowRealmMenu(
                                    site, false);
                            }
                        }
                    });
        });
    }

    /// <summary>
    /// Only a change from off screen to on screen starts Enter, delayed by ENTER_ANIM_DELAY unless
    /// ImmediateEnter is set.
    /// </summary>
    public virtual void UpdateOnScreen()
    {
        if (!isOnScreen) 
        {
            SetTriggerEnter(ENTER_ANIM_DELAY);
        }
        isOnScreen = true;
    }

    public virtual void UpdateOffScreen()
    {
        if (isOnScreen)
        {
            // Drops any pending delayed Enter so it cannot fire after the Exit below.
            if (ENTER_ANIM_DELAY > 0)
            {
                CancelInvoke("AnimatorEnter");
            }
            SetTriggerExit(0.0f);
        }
        isOnScreen = false;

        arrow.gameObject.SetActive(true);
    }

    protected void SetTriggerEnter(float delay = 0.0f)
    {
        if (delay <= 0.0f || ImmediateEnter)
        {
            ImmediateEnter = false;
            AnimatorEnter();
        }
        else
        {
            Invoke("AnimatorEnter", delay);
        }
    }

    protected void SetTriggerExit(float delay = 0.0f)
    {
        if (delay <= 0.0f)
        {
            AnimatorExit();
        }
        else
        {
            Invoke("AnimatorExit", delay);
        }
    }

    void AnimatorEnter()
    {
        // Resetting the opposite trigger first keeps a queued Exit from firing after Enter;
        // AnimatorExit does the reverse.
        animator.ResetTrigger("Exit");
        animator.SetTrigger("Enter");
    }

    void AnimatorExit()
    {
        animator.ResetTrigger("Enter");
        animator.SetTrigger("Exit");
    }

    /// <summary>
    /// Hides the click collider; exit completion and ResetAnimation restore it.
    /// </summary>
    public virtual void OnEnterAnimationComplete()
    {
        uiCollider.Interactable = false;
        uiCollider.gameObject.SetActive(false);
    }

    public virtual void OnExitAnimationComplete()
    {
        uiCollider.gameObject.SetActive(true);
        uiCollider.Interactable = true;
    }

    /// <summary>
    /// Activates the object, marks the target on screen, then works out the real position, which
    /// may still count as off screen.
    /// </summary>
    public virtual void Show()
    {
        this.gameObject.SetActive(true);

        UpdateOnScreen();
        OnCameraViewUpdate();
    }

    public virtual void Hide()
    {
        // Records the off-screen state before the object is deactivated.
        UpdateOffScreen();
        this.gameObject.SetActive(false);
    }
}
