using UnityEngine;
using DG.Tweening;
using System;

public class CityCameraController : MonoBehaviour {

	[Header ("Primary Components")]
	public Camera cityCamera;

	/*
	 * Default camera behavior is a few-degree angle down at the plane defined by the city's land.
	 * We use the bounds of the cameraConstraints box collider to define that plane.
	 * The x and y bounds define the plane, and the z position is just the camera rail's z position.
	 * In this "walking" / rail state, you cannot zoom in or out.
	 * 
	 * We can also "swing" the camera to focus on a particular location, which, luckily, we only need
	 * to be in the y-z plane.
	 * Swinging also transitions from the rail state to the focused state, which is also an x-y planar
	 * view but with a different z (for zooming).
	 * 
	 * Y position (of the camera):
	 * 	Rail State: y is directly determined by how the world responds to the x and y-spans of the cameraConstraints bounding box.
	 * 				In other words, if the player has a "pan up" gesture, the world should move down.
	 *  Focused State: y is decided by a y-span defined by how close the camera is to the focused location.
	 *  Ripping State: again, y is decided by the same logic as in Focused State, except that the 
	 *  ripDistanceScreenRatio defines the upper bound.
	 * 
	 * X position:
	 *  Rail State: Same logic for y in Rail State, but we can ignore x if we set panHorizontal to false on the object.
	 *  Focused State: x is decided by an xspan defined by how close the camera is to the focus object, which is relative to the 'center'
	 *  Ripping State: same logic as in Focused State, except that the ripDistanceScreenRatio defines the upper bound.
	 */

	/***** SECTION 1: ANIMATION PARAMETERS *****/
	public bool renderBehindHud = true;
	public float zoomTransitionDuration = 0.25f;	// Transitionary makes use of animation curves and duration

	/**
	 * Description for the translateFriction variable
	 * A translateFriction value of 1.0f means that the position of the world will change exactly
	 * as much as the delta position moves on the screen between two sampled frames.
	 * A "lower" than 1.0f (i.e. a value like 0.0f or 0.9f) means the position of the world will
	 * change "less" than the delta position in screen space, and lighter friction (i.e. = 0.9f) 
	 * means the world position will change less, but it will be buoyed by remaining inertia.
	 */
	[Space]
	public float translateFriction = 0.9f;
	[Header ("Animation Parameters")]
	public AnimationCurve zoomInCurve;
	public AnimationCurve zoomOutCurve;

	[Space]
	public float railRotation = -35f;
	public float railHeight = 9f;
	/// <summary>
	/// Filled in on first read and never refreshed, so editing railRotation at runtime won't change
	/// this cached value. LateUpdate and the rip code read railRotation directly, though.
	/// </summary>
	Quaternion? _calculatedRailRotation = null; 
	Quaternion RailRotation {
		get
		{
			if(!_calculatedRailRotation.HasValue)
			{
				_calculatedRailRotation = Quaternion.Euler(new Vector3(railRotation, 0f, 0f));
			}
			return _calculatedRailRotation.Value;
		}
		set
		{
		}
	}

	[Space]
	public float focusedRotation = -50f;
	public float focusedHeight = 6f;
	/// <summary>
	/// Cached on first read the same way as the rail rotation, so later edits to focusedRotation
	/// won't reach this value.
	/// </summary>
	Quaternion? _calculatedFocusedRotation = null;
	Quaternion FocusedRotation {
		get
		{
			if(!_calculatedFocusedRotation.HasValue)
				_calculatedFocusedRotation = Quaternion.Euler(new Vector3(focusedRotation, 0f, 0f));
			return _calculatedFocusedRotation.Value;
		}
		set
		{
		}
	}

	/***** SECTION 2: FOCUS RIPPING SETTINGS *****/
	[Header ("Vignette Settings")]
	public Color vignetteTargetColor = Color.grey;
	public float vignetteStartingRadius = 10.0f;

	/*
	 * Focus "ripping" refers to a cool interaction we've created that allows the user to breakaway from the
	 * focused state into the rail state via the "rip" interaction, which involves swiping in the opposite direction
	 * of the focus break.  For example, if we are in the focused state and the camera intends to focus on one
	 * location, the "rip" interaction is to swipe towards the bottom of the screen.  As the user does so,
	 * the camera will mapped one-to-one with the user's gesture.  If the user releases the drag, the camera
	 * will determine the user's action based on a combination of these values.
	 * 
	 * If the "ripDistanceScreenRatio" has been surpassed, we start transitioning from the focused state to
	 * the on-rails state over the course of "ripDistanceScreenRatio" percent of the screen height.
	 * 
	 * If the "flingRipVelocityScreenRatio" percentage is surpassed on a
	 * frame-by-frame basis, then we transition from the focused state to the on-rails state completely, regardless
	 * of whether or not the distance ratio has been surpassed. (This allows users to rip with a "flick" of the gesture).
	 *
	 * Effectiveness Curve refers to an animation curve that animates the result of the ripDistanceScreenRatio.
	 * Note that the effectiveness curve will be surpassed if you fling.  
	 * 
	 * The "ripAnimationRatio" allows us to ratio the rip ratio based on what percentage of the screen height has been surpassed
	 * and what the effectiveness curve displays (where the effectiveness curve values range from 0.0 to 1.0)
	 *
	 * The "ripPanEffectiveness" scales leftover pan amounts such that after the initial "rip" interaction, any further panning will
	 * appear "scaled" by this multiplier.
	*/
	public float ripDistanceScreenRatio = 0.5f;
	[Header ("Focus Ripping Settings")]
	public AnimationCurve ripEffectivenessCurve;
	public float ripAnimationRatio = 0.7f;
	public float ripPanEffectiveness = 0.3f;
	public float flingRipVelocityScreenRatio = 0.05f;

	

	/***** SECTION 3: DEBUG PARAMETERS *****/
	// Useful for debug purposes,
	// if our math is buggy, we can also manually set these via the inspector
	[Header ("Debug Parameters")]
	public Vector3 railOffset = new Vector3(0.0f, 0.7f, 0.0f);
	public Vector3 focusedOffset = new Vector3(0.0f, 0.4f, 0.0f);
	public Vector3 creationOffset = new Vector3(0.0f, 0.4f, 0.0f);

	/************************/
	/***    BASE OBJECT     ***/
	/************************/
	VignetteController _vignetteController;
	public VignetteController VignetteController
	{
		get {
			return _vignetteController;
		}
		set
		{
			_vignetteController = value;
		}
	} 
	Constraints _cameraConstraints;
	public Constraints CameraConstraints
	{
		get
		{
			return _cameraConstraints;
		}
		set
		{
			_cameraConstraints = value;
		}
	}
	State state = State.ON_RAILS;
	Transform _cachedCityCameraTransform;
	Transform CityCameraTransform
	{
		get
		{
			if (_cachedCityCameraTransform == null) {
				_cachedCityCameraTransform = cityCamera.GetComponent<Transform>();
			}

			return _cachedCityCameraTransform;
		}
		set {
		}
	}

	void Awake() {
		// Position and rotation must be set before the ray below is cast, because ScreenPointToRay
		// uses the camera's current pose.
		CityCameraTransform.localPosition = new Vector3 (CityCameraTransform.localPosition.x, CityCameraTransform.localPosition.y, -railHeight);
		CityCameraTransform.rotation = Quaternion.Euler (railRotation, 0.0f, 0.0f);
		Vector3 camRayDir = cityCamera.ScreenPointToRay (new Vector2 (Screen.width / 2, Screen.height / 2)).direction;
		// Scales the centre-of-screen ray to reach the plane railHeight in front of the camera, so
		// railOffset is the shift from the camera to the spot it looks at. Example: a ray
		// direction of (0, 0.57, 0.82) with railHeight 9 gives roughly (0, -6.3, -9).
		railOffset = camRayDir / camRayDir.z * -railHeight;
		SingletonBehaviour<NavigationController>.Instance.cityCameraController = this;
	}

	void OnDisable(){
		KrakenScreenController.Instance.hudConfigurationChanged.RemoveObservation(OnHudConfigurationChanged);
	}

	public void Initialize(VignetteController vignetteController, Constraints cameraConstraints) {
		VignetteController = vignetteController;
		CameraConstraints = cameraConstraints;
		state = State.ON_RAILS;
		SetCameraTarget (CameraConstraints.startPosition, false, false);
		cityCamera.transparencySortMode = TransparencySortMode.Orthographic;

		KrakenScreenController.Instance.hudConfigurationChanged.Observe (OnHudConfigurationChanged);
		OnHudConfigurationChanged ();
	}

	void OnHudConfigurationChanged()
	{
		Rect newRect;
		if (!renderBehindHud && KrakenScreenController.Instance.GetHudViewRect (cityCamera, out newRect)) {
			cityCamera.rect = newRect;
		} else {
			cityCamera.rect = defaultCityCameraRect;
		}
	}
		
	// The camera uses an interpolation between two parameterizations:
	//   the railState and the focusedState.
	// The railState refers to the standard camera view that we have currently, 
	// which by default is an rotation of -35 degrees about the camera's respective horizontal.
	// For debug purposes, we parameterize the constant -35.0f in the Editor for Unity.
	// The camera can also be 'lifted' by increasing its negative z-coordinate
	// by some constant amount
	// For debug purposes, we parameterize this amount (railHeight) in the Editor for Unity.
	// Together, these parameterizations produce the standard camera state, "walk"
	// around the village, now pan left and right and up and down, but the camera remains
	// pointed in the same direction.
	// The focusedState refers to when the camera zooms into a target.
	// This is basically the same camera, but using two new parameterizations:
	// Since the focused state centers on an arbitrary target, the z coordinate of the
	// camera is now brought down (using the same paramterization as before, but we could
	// massage this value as we liked), and we raise the x value by a bit, so as to
	// avoid the player from disappearing once we raise it.
	float lerpStartTime = -float.MaxValue;
	void LateUpdate() {
		// deltaPosition is the inertia left over from the last rail pan. It decays by
		// translateFriction every frame, and it stops counting as motion once its magnitude falls
		// to 0.0001.
		if (deltaPosition.magnitude > 0.0001f) {
			deltaPosition *= translateFriction;
			Translate (new Vector2 (deltaPosition.x, deltaPosition.y));
		}
		// A transition is running while less than zoomTransitionDuration has passed since
		// lerpStartTime. The rip code moves lerpStartTime back in time so the transition resumes
		// partway through.
		if (Time.time - lerpStartTime < zoomTransitionDuration) {
			Vector3 targetPosition = (state == State.ON_RAILS) ? railPosition : focusedPosition;
			float targetRotation = (state == State.ON_RAILS) ? railRotation : focusedRotation;
			Color targetVignetteColor = (state == State.ON_RAILS) ? Color.white : vignetteTargetColor;
			float targetVignetteRadius = (state == State.ON_RAILS) ? vignetteStartingRadius : _vignetteController.targetRadius;
			AnimationCurve curve = (state == State.ON_RAILS) ? zoomInCurve : zoomOutCurve;
			// The curve is evaluated unclamped, so a curve that overshoots 1 also overshoots the
			// position, the angle and the vignette.
			float positionLerpValue = curve.Evaluate ((Time.time - lerpStartTime) / zoomTransitionDuration);
			_vignetteController.Color = Color.LerpUnclamped (lerpStartVignetteColor, targetVignetteColor, positionLerpValue);
			_vignetteController.Radius = Mathf.LerpUnclamped (lerpStartVignetteRadius, targetVignetteRadius, positionLerpValue);
			CityCameraTransform.position = Vector3.LerpUnclamped (lerpStartPosition, targetPosition, positionLerpValue);
			CityCameraTransform.rotation = Quaternion.Euler (Mathf.LerpAngle (lerpStartRotation, targetRotation, positionLerpValue), 0.0f, 0.0f);
		} else {
			// While a rip drag is in progress, the camera is driven by Pan, and snapping it here
			// would fight the finger.
			if (focusRipping)
				return;
			if (state == State.ON_RAILS) {
				CityCameraTransform.position = railPosition;
				CityCameraTransform.localRotation = Quaternion.Euler (railRotation, 0.0f, 0.0f);
				if (_vignetteController != null && _vignetteController.Active) {
					_vignetteController.Active = false;
					_vignetteController.Color = Color.white;
				}
				releasingFocus = false;
				Animating = false;
			} else if (state == State.FOCUSED) {
				CityCameraTransform.position = this.focusedPosition;
				CityCameraTransform.localRotation = FocusedRotation;
				_vignetteController.Color = vignetteTargetColor;
				_vignetteController.Radius = _vignetteController.targetRadius;
				releasingFocus = false;
				Animating = false;
			}
		}
	}
		

	protected bool _animating = false;
	public bool Animating 
	{
		get
		{
			return _animating;
		}
		set
		{
			if(_animating != value)
			{
				animatingObservable.NotifyObservers (value);
			}
			_animating = value;
		}
	}

	public JALMELIO.Observation.SimpleObservable<bool> animatingObservable = new JALMELIO.Observation.SimpleObservable<bool>();

	Rect _defaultCityCameraRect;
	Rect defaultCityCameraRect
	{
		get
		{
			if (!defaultCityCameraRectInitialized) {
				_defaultCityCameraRect = cityCamera.rect;
				defaultCityCameraRectInitialized = true;
			}
			return _defaultCityCameraRect;
		}
	}
	bool defaultCityCameraRectInitialized;

	public Vector2 ScreenToWorldPoint(Vector2 screenPoint) { 
		Vector3 camRayDir = cityCamera.ScreenPointToRay (screenPoint).direction;
		// Projects the screen point onto the plane the current state looks at, which is railHeight
		// or focusedHeight in front of the camera.
		Vector3 zVector = camRayDir / camRayDir.z * ((state == State.ON_RAILS) ? railHeight : focusedHeight);
		return (Vector2)(CityCameraTransform.position + zVector);
	}

	public delegate void FocusBreakCallback();
	FocusBreakCallback focusBreakCallback;
	public void SetFocusBreakCallback(FocusBreakCallback callback = null) {
		focusBreakCallback = callback;
	}

	Vector3 ClampToRail(Vector3 targetPosition) {
		Vector3 clampedPosition = _cameraConstraints.cameraBounds.ClosestPoint (targetPosition);
		if (!_cameraConstraints.panHorizontal)
			clampedPosition.x = _cameraConstraints.cameraStart.position.x;
		if (!_cameraConstraints.panVertical)
			clampedPosition.y = _cameraConstraints.cameraStart.position.y;
		return clampedPosition;
	}

	/// <summary>
	/// Works out both the focused pose and the rail pose that match the target. For each one it
	/// briefly swaps the camera rotation so ScreenPointToRay gives that pose's ray, then puts the
	/// rotation back. screenTarget is a fraction of the screen, so (0.5, 0.5) is the centre.
	/// </summary>
	public void SetCameraTarget(Vector3 target, Vector2 screenTarget, bool offRail, bool animated) {
		if (offRail) {
			StopPanning ();
			Quaternion preRayquat = CityCameraTransform.localRotation;
			CityCameraTransform.localRotation = FocusedRotation;
			Vector3 rayDir = cityCamera.ScreenPointToRay (new Vector2 (Screen.width * screenTarget.x, Screen.height * screenTarget.y)).direction;
			Vector3 zVector = rayDir / rayDir.z * -focusedHeight;
			focusedPosition = target + zVector;
			CityCameraTransform.localRotation = RailRotation;
			Vector3 rayDir2 = cityCamera.ScreenPointToRay (new Vector2 (Screen.width * screenTarget.x, Screen.height * screenTarget.y)).direction;
			railPosition = ClampToRail (target - rayDir2 * target.z) + railOffset;
			CityCameraTransform.localRotation = preRayquat;
			// If the camera is already within 0.01 of the goal, or no animation is wanted, it
			// jumps straight there.
			if (Vector3.Distance (CityCameraTransform.position, focusedPosition) > 0.01f && animated) {
				lerpStartTime = Time.time;
				lerpStartPosition = CityCameraTransform.position;
				lerpStartRotation = CityCameraTransform.localRotation.eulerAngles.x;
				_vignetteController.Active = true;
				// When coming from the rail, the vignette starts from its rail values. When
				// already focused, it starts from its current values so a refocus doesn't flash.
				if (state != State.FOCUSED) { // Currently on Rails
					lerpStartVignetteColor = Color.white;
					lerpStartVignetteRadius = vignetteStartingRadius;
				} else {
					lerpStartVignetteColor = this.VignetteController.Color;
					lerpStartVignetteRadius = this.VignetteController.Radius;
				}
				Animating = true;
			} else {
				_vignetteController.Active = true;
				CityCameraTransform.position = this.focusedPosition;
			}
			state = State.FOCUSED;
		} else {
			railPosition = ClampToRail (target) + railOffset;
			StopPanning ();
			// WARNING: Right when you swing, rail height can be off by a bit.  Window of 0.01f error
			if (Vector3.Distance (CityCameraTransform.position, railPosition) > 0.01f && animated) {
				lerpStartTime = Time.time;
				lerpStartPosition = CityCameraTransform.position;
				lerpStartRotation = CityCameraTransform.localRotation.eulerAngles.x;
				if (state != State.ON_RAILS) {
					lerpStartVignetteColor = vignetteTargetColor;
					lerpStartVignetteRadius = _vignetteController.targetRadius;
				} else {
					lerpStartVignetteColor = this.VignetteController.Color;
					lerpStartVignetteRadius = this.VignetteController.Radius;
				}
				Animating = true; 
			} else {
				_vignetteController.Active = false;
				CityCameraTransform.position = railPosition;
			}
			state = State.ON_RAILS;
		}
	}

	public void SetCameraTarget(Vector3 target, bool offRail, bool animated) {
		SetCameraTarget (target, new Vector2 (0.5f, 0.5f), offRail, animated);
	}

	bool releasingFocus = false;
	public void ReleaseCameraTarget() {
		state = State.ON_RAILS;
		focusBreakCallback = null;
		// Nothing starts here while a rip is being dragged or a release is already running. A rip
		// hands control back through Pan or PanRelease instead.
		if (!focusRipping && !releasingFocus) {
			// WARNING: Right when you unswing, rail height can be off by a bit.  Window of 0.001f error
			if (Vector3.Distance (CityCameraTransform.position, railPosition) > 0.001f) {
				lerpStartTime = Time.time;
				lerpStartPosition = CityCameraTransform.position;
				lerpStartRotation = CityCameraTransform.localRotation.eulerAngles.x;
				lerpStartVignetteColor = vignetteTargetColor;
				lerpStartVignetteRadius = _vignetteController.targetRadius;
				releasingFocus = true;
				Animating = true;
			} else {
				_vignetteController.Active = false;
				CityCameraTransform.position = this.railPosition;
				releasingFocus = false;
			}
		}
	}

	// fromPosition = 2D vector coordinates of finger screen position at the time of swipe
	// toPosition = 2D vector coordinates of finger screen position at the time of swipe
	// Relevant for CityCameraController:
	// fromPosition = finger coordinates at the time of swipe begin
	// toPosition = finger coordinates at the time of swipe end
	// Thus, fromPosition - toPosition can be interpreted with left and right corresponding with actual left and right.
	// and fromPosition - toPosition will be positive if the user's finger ended at a fromPosition higher than toPosition (i.e. if the user dragged upwards)
	bool focusRipping = false;
	Vector3 ripStartPosition;
	Vector3 ripToRailPosition;
	Vector3 ripCameraPosition;
	float ripCameraOrientation;
	Vector3 ripRailPosition;
	Vector3 lerpStartPosition;
	float lerpStartRotation;
	Color lerpStartVignetteColor;
	float lerpStartVignetteRadius;

	public void Pan(Vector3 fromPosition, Vector3 toPosition) {
		if(SingletonBehaviour<CityLayoutController>.Instance.activeSelectionHook != null)
		{
			return;
		}
		if (state == State.ON_RAILS) {
			// Dividing by translateFriction cancels the multiply in LateUpdate, so the first frame
			// moves exactly as far as the finger did. Example: with a friction of 0.9, a 1.0 drag
			// gives 1.11, which LateUpdate turns back into 1.0.
			deltaPosition = (ScreenToWorldPoint (fromPosition) - ScreenToWorldPoint (toPosition)) / translateFriction;
		} else { // state == State.FOCUSED (not ON_RAILS) 
			// Focus Ripping logic is detailed above in the Focus Ripping Settings
			if (!focusRipping) { // if we have not already started ripping - we set the starting points for reference
				focusRipping = true;
				// The first drag frame records the focused pose and the rail spot. Every later
				// frame measures the rip from these values.
				ripStartPosition = fromPosition;
				ripCameraPosition = CityCameraTransform.position;
				ripCameraOrientation = CityCameraTransform.localRotation.eulerAngles.x;
				ripRailPosition = railPosition;
			}

			// Heuristic to determine if this pan is to be exempt from the onrails transition.
			float changeInPan = Vector3.Distance (fromPosition, toPosition);
			float totalRipped = Vector3.Distance (ripStartPosition, toPosition);
			// A single frame longer than flingRipVelocityScreenRatio of the screen height counts
			// as a fling. A total drag longer than ripDistanceScreenRatio also breaks focus.
			// Example: on a 1920-pixel screen that is 96 pixels in one frame or 960 pixels in
			// total.
			if(changeInPan > Screen.height * flingRipVelocityScreenRatio || totalRipped > Screen.height * ripDistanceScreenRatio)
			{ // Immediately transition into the rail state.
				state = State.ON_RAILS;
				float lerpVal = GetRipLerpValue(totalRipped);
				// Moves the transition clock back by the fraction already ripped, so LateUpdate
				// carries on from the same spot instead of starting again.
				lerpStartTime = Time.time - lerpVal * zoomTransitionDuration;
				lerpStartVignetteColor = Color.LerpUnclamped (vignetteTargetColor, Color.white, lerpVal);
				lerpStartVignetteRadius = Mathf.LerpUnclamped (_vignetteController.targetRadius, vignetteStartingRadius, lerpVal);
				CityCameraTransform.position = Vector3.LerpUnclamped (ripCameraPosition, railPosition, lerpVal);
				CityCameraTransform.localRotation = Quaternion.Euler (Mathf.LerpAngle(ripCameraOrientation, railRotation, lerpVal), 0.0f, 0.0f);
				lerpStartPosition = CityCameraTransform.position;
				lerpStartRotation = CityCameraTransform.localRotation.eulerAngles.x;

				if (focusBreakCallback != null) {
					focusBreakCallback ();
				}
				
				focusRipping = false;
				Animating = true;
			} else {
				// Normal panning behavior until the event has reached one of the two thresholds. (explained above)
				float positionLerpValue = GetRipLerpValue(totalRipped);
				// While ripping, a pan only moves the rail spot by ripPanEffectiveness of the
				// finger's motion.
				Translate ((ScreenToWorldPoint (fromPosition) - ScreenToWorldPoint (toPosition)) / translateFriction * ripPanEffectiveness);
				_vignetteController.Color = Color.LerpUnclamped (vignetteTargetColor, Color.white, positionLerpValue);
				_vignetteController.Radius = Mathf.LerpUnclamped (_vignetteController.targetRadius, vignetteStartingRadius, positionLerpValue);
				CityCameraTransform.position = Vector3.LerpUnclamped (ripCameraPosition, railPosition, positionLerpValue);
				CityCameraTransform.localRotation = Quaternion.Euler (Mathf.LerpAngle (ripCameraOrientation, railRotation, positionLerpValue), 0.0f, 0.0f);
			}
		}
	}

	public void PanRelease(Vector3 finalPosition) {
		if(SingletonBehaviour<CityLayoutController>.Instance.activeSelectionHook != null)
		{
			return;
		}
		if (focusRipping) {
			focusRipping = false;
			if (state == State.FOCUSED)
			{
				float lerpVal = GetRipLerpValue(Vector3.Distance(ripStartPosition, finalPosition));
				// A release below the threshold animates back toward focus. The clock is moved
				// back by the remaining fraction to match how far the camera already went.
				lerpStartTime = Time.time - (1.0f - lerpVal) * zoomTransitionDuration;
				lerpStartPosition = CityCameraTransform.position;
				lerpStartRotation = CityCameraTransform.localRotation.eulerAngles.x;
				lerpStartVignetteColor = Color.LerpUnclamped (vignetteTargetColor, Color.white, lerpVal);
				lerpStartVignetteRadius = Mathf.LerpUnclamped (_vignetteController.targetRadius, vignetteStartingRadius, lerpVal);
				CityCameraTransform.position = Vector3.LerpUnclamped (ripCameraPosition, railPosition, lerpVal);
				CityCameraTransform.localRotation = Quaternion.Euler (Mathf.LerpAngle (ripCameraOrientation, railRotation, lerpVal), 0.0f, 0.0f);
				// Puts back the rail spot from when the rip started, which undoes the scaled
				// panning that happened during the rip.
				railPosition = ripRailPosition;
				Animating = true;
			}
		}
	}

	public bool IsFocused {
		get {
			return releasingFocus || focusRipping || state == State.FOCUSED;
		}
	}

	public bool IsPanning {
		get {
			return deltaPosition.magnitude > 0.0001f;
		}
	}

	public bool StopPanning() {
		bool panning = IsPanning;
		deltaPosition = Vector3.zero;
		return panning;
	}

	void Translate(Vector2 translation) {
		if (_cameraConstraints != null) {
			Bounds visibleBounds = _cameraConstraints.cameraBounds;
			if (_cameraConstraints.panHorizontal) {
				// Limits the move so the rail spot stays within the bounds shifted by railOffset,
				// the same space that ClampToRail plus railOffset puts it in.
				if (railPosition.x + translation.x > visibleBounds.max.x + railOffset.x) {
					translation.x = visibleBounds.max.x + railOffset.x - railPosition.x;
				} else if (railPosition.x + translation.x < visibleBounds.min.x + railOffset.x) {
					translation.x = visibleBounds.min.x + railOffset.x - railPosition.x;
				}
			} else {
				translation.x = 0.0F;
			}
			if (_cameraConstraints.panVertical) {
				if (railPosition.y + translation.y > visibleBounds.max.y + railOffset.y) {
					translation.y = visibleBounds.max.y + railOffset.y - railPosition.y;
				} else if (railPosition.y + translation.y < visibleBounds.min.y + railOffset.y) {
					translation.y = visibleBounds.min.y + railOffset.y - railPosition.y;
				}
			} else {
				translation.y = 0.0F;
			}
		}
		railPosition += new Vector3 (translation.x, translation.y, 0.0f);
	}

	public bool IsStoppingWithin(float stoppingDistance){
		float deltaPositionMagnitude = deltaPosition.magnitude;
		// A friction of 1 or more never decays, so any motion left would never stop.
		if(deltaPositionMagnitude > 0.0001f && translateFriction >= 1.0f){
			return false;
		}
		if(deltaPositionMagnitude <= 0.0001f){
			return true;
		}
		// Inertia decays geometrically, so the distance still to travel is about magnitude / (1 -
		// friction). Example: a magnitude of 0.05 with a friction of 0.9 travels about 0.5 more.
		return deltaPositionMagnitude <= (1.0f - translateFriction) * stoppingDistance;
	}

	public bool IsStopping {
		get {
			return IsStoppingWithin (CityLayoutController.LAND_SIZE);
		}
	}
		
	float GetRipLerpValue(float ripDistance) {
		// Maps the rip distance onto the effectiveness curve, where ripDistanceScreenRatio of the
		// screen height is input 1. The result is then scaled by ripAnimationRatio.
		return ripEffectivenessCurve.Evaluate (ripDistance / (Screen.height * ripDistanceScreenRatio)) * ripAnimationRatio;
	}

	[System.Serializable]
	// "Pan Up" means that the world pans upwards, which means that to the player it feels like the player is panning down. It is all relative to the world
	public class Constraints {
		public Transform cameraStart;
		public BoxCollider2D panConstraints;

		public Bounds cameraBounds {
			get {
				// The bounds are read once, and the collider is turned off after that first read.
				if (_cameraBounds == null) {
					_cameraBounds = panConstraints.bounds;
					panConstraints.enabled = false; // The Pan Constraints are "first-use bounds" and therefore serve no purpose to collide with things like touch inputs.
				}
				return _cameraBounds.Value;
			}
			private set {
			}
		}
		Bounds? _cameraBounds = null;

		public Vector3 startPosition {
			get {
				return cameraStart.position;
			}
			private set {
			}
		}
		public bool panVertical = true;
		public bool panHorizontal = false;
	}
	enum State {
		ON_RAILS,
		FOCUSED
	}

	#region Vector Applications
	Vector3 railPosition;
	Vector3 focusedPosition;

	Vector3 deltaPosition;
	#endregion

}
