/*
 * Extends the base animator's state setters with combat flags. Every override calls the base
 * version first and then sets both "win" and "attacking", so a flag left over from the previous
 * state is always cleared. Only the attack state sets "attacking" and only the win state sets
 * "win".
 */
using UnityEngine;

public abstract class RealmCombatCharacterAnimator : RealmCharacterAnimator {

	protected override void SetIdleAnimation(AnimatorParameterController animator) {
		base.SetIdleAnimation(animator);
		animator.SetBool("win", false);
		animator.SetBool("attacking", false);
	}

	protected override void SetMoveAnimation(AnimatorParameterController animator) {
		base.SetMoveAnimation(animator);
		animator.SetBool("win", false);
		animator.SetBool("attacking", false);
	}

	protected override void SetAttackAnimation(AnimatorParameterController animator) {
		base.SetAttackAnimation(animator);
		animator.SetBool("win", false);
		animator.SetBool("attacking", true);
	}

	/// <summary>
	/// Death also clears "alive" and fires "death_trigger". The trigger fires once per call, while
	/// the bools only hold their values.
	/// </summary>
	protected override void SetDeathAnimation(AnimatorParameterController animator) {
		base.SetDeathAnimation(animator);
		animator.SetBool("win", false);
		animator.SetBool("attacking", false);
		animator.SetBool("alive", false);
		animator.SetTrigger("death_trigger");
	}

	protected override void SetWinAnimation(AnimatorParameterController animator) {
		base.SetWinAnimation(animator);
		animator.SetBool("win", true);
		animator.SetBool("attacking", false);
	}
}
