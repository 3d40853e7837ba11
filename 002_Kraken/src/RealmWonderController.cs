/*
 * A wonder as a combat target. It accepts every IRealmTarget call and does nothing, and returns
 * null from the target accessors once destroyed. isKilled is never set, so IsKilled always reads
 * false and ShouldBeRemoved is always false.
 */
using JALMELIO;
using HutongGames.PlayMaker;
using UnityEngine;

public class RealmWonderController : Actor, IRealmTarget {

	bool isKilled = false;

	public GameObject GetTargetGameObject() {
		return this == null ? null : gameObject;
	}

	public Transform GetTargetTransform() {
		return this == null ? null : transform;
	}

	public void SetTargetedBy(IRealmTarget target) { }

	public void SetUntargetedBy(IRealmTarget target) { }

	public void SetAttackedBy(IRealmTarget attacker) { }

	public void SetTargetKilled(IRealmTarget target) { }

    public void Celebrate() { }

    public void OnKilled() { }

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
