/*
 * Destroys its own GameObject when AttackComplete is called, so the breath object lives for
 * exactly one attack.
 */
using UnityEngine;

public class DragonBreathController : MonoBehaviour {
	public void AttackComplete() {
		Destroy(gameObject);
	}
}
