/*
 * Villager character that faces south on enable and moves to a point in front of a land when
 * VillageController reports interest. On arrival it goes idle and turns toward the building.
 */
using UnityEngine;
using System;
using DG.Tweening;

public class VillagerController : BaseCharacterController
{
	public float runMultiplier;
	public float interestDistance = 1.2f;

	public SpriteRenderer shadow;

	private bool assigned = false;
	private float assignmentStartTime = 0.0f;
	private int landOfInterest = 0;

	protected override void Awake()
	{
		base.Awake ();
		assigned = false;
		animator.SetBool ("assigned", false);
	}

	protected override void OnEnable()
	{
		base.OnEnable ();

		// face south
		Vector3 temp = new Vector3 (0.0f, -3.0f, 0.0f);
		float angle = Mathf.Atan2(temp.y, temp.x) * 180 / Mathf.PI;
		Quaternion newRotation = Quaternion.AngleAxis(angle - 90.0f, Vector3.forward);
		// Direction (0, -3) gives an angle of -90 degrees, and subtracting 90 yields a -180 degree
		// rotation about z.
		myTransform.localRotation = newRotation;
	}

	protected override bool ShouldMoveImmediately()
	{
		return assigned;
	}

	protected override bool ShouldWarpIfStuck ()
	{
		return false;
	}

	public override void SetMoveTowards(Vector3 destination, float speed)
	{
		base.SetMoveTowards (destination, speed);
		// Killing tweens on the transform stops a facing rotation left from an earlier arrival
		// while the new move starts.
		gameObject.transform.DOKill (false);
	}

	protected override void OnMoveArrived(bool arrived)
	{
		base.OnMoveArrived (arrived);

		if(arrived) {
			animator.SetBool ("assigned", false);
			SetIdle ();
			if (landOfInterest > 0) {
				// Faces a point 3 units below the building location, turning over 0.4 seconds.
				Vector3 delta = (CityLayoutController.Instance.GetLandController (landOfInterest).buildingLocation.position + new Vector3 (0, -3f, 0)) - myTransform.position;
				float angle = Mathf.Atan2 (delta.y, delta.x) * 180 / Mathf.PI;
				Quaternion newRotation = Quaternion.AngleAxis (angle - 90.0f, Vector3.forward);
				gameObject.transform.DOLocalRotate (newRotation.eulerAngles, 0.4f);
			}

			// Cleared on each arrival, so a later arrival without new interest does not turn.
			landOfInterest = 0;
		}
	}

	public void SetLandInterest(int landId)
	{
		Vector3 destination = VillageController.Instance.GetRandomPositionAroundLand (landId, true, interestDistance);

		// chance to not run over & start walking
		bool willWalk = UnityEngine.Random.value > 0.1f;

		SetMoveTowards (destination, willWalk ? moveSpeed * runMultiplier : moveSpeed);
		animator.SetBool ("assigned", willWalk);
		landOfInterest = landId;
	}

	void CompletedFadeAnimation()
	{
		Destroy (gameObject);
	}
}
