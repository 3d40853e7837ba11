/*
 * A titan target in realm combat. Its only reactions are on the "attacking" animator bool. Being
 * attacked sets it; Celebrate fires "celebrate" and clears it, but only while it is set, and
 * OnKilled fires "defeat" once and clears it. Targeting calls do nothing, and the remaining
 * IRealmTarget members return fixed values.
 */
using JALMELIO;
using HutongGames.PlayMaker;
using UnityEngine;

public class RealmTitanController : Actor, IRealmTarget {

    private const string TITAN_STATE_ATTACKING = "attacking";
    private const string TITAN_TRIGGER_CELEBRATE = "celebrate";
    private const string TITAN_TRIGGER_DEFEAT = "defeat";

	bool isKilled = false;

	/// <summary>
	/// Unity's overloaded equality treats a destroyed component as null, so the target accessors
	/// return null once the titan has been destroyed.
	/// </summary>
	public GameObject GetTargetGameObject() {
		return this == null ? null : gameObject;
	}

	public Transform GetTargetTransform() {
		return this == null ? null : transform;
	}

	public void SetTargetedBy(IRealmTarget target) { }

	public void SetUntargetedBy(IRealmTarget target) { }

	public void SetAttackedBy(IRealmTarget attacker) {
        animator.SetBool(TITAN_STATE_ATTACKING, true);
	}

	public void SetTargetKilled(IRealmTarget target) { }

    public void Celebrate() {
        if (animator.GetBool(TITAN_STATE_ATTACKING)) {
            animator.SetTrigger(TITAN_TRIGGER_CELEBRATE);
            animator.SetBool(TITAN_STATE_ATTACKING, false);
        }
    }

	public void OnKilled() {
		// The isKilled guard keeps repeated kill calls from firing the defeat trigger again.
		if (!isKilled) {
			isKilled = true;
            animator.SetTrigger(TITAN_TRIGGER_DEFEAT);
			animator.SetBool(TITAN_STATE_ATTACKING, false);
		}
	}

	public bool IsKilled {
		get {
			return isKilled;
		}
	}

	public bool ShouldBeRemoved {
		get {
			return false;
		}
	}

	public IRealmTarget target {
		get {
			return null;
		}
	}

	public int TargetedByCount {
		get {
			return 0;
		}
	}

	public int ModelId {
		get {
			return 0;
		}
	}

}
