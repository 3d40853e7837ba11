using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Drives the look of a realm character: the animator controller loaded for it, the animator
/// parameters of each action (idle, move, attack, death, win), which way it faces, whether it is
/// shown, and how its sprites sort against the march, site or activity it belongs to.
/// </summary>
[RequireComponent(typeof(AnimatorParameterController))]
public class RealmCharacterAnimator : MonoBehaviour {

	/// <summary>
	/// What the character is drawn with; each parent sorts in its own band.
	/// </summary>
	public enum ParentType {
		MARCH,
		SITE,
		ACTIVITY,
	}

	private const int SORTING_BAND = 1000;
	private const int VARIATION_COUNT = 3;

	public Animator unityAnimator;

	private AnimatorParameterController parameterController;
	private readonly List<SpriteRenderer> spriteRenderers = new List<SpriteRenderer>();

	protected AssetStore assetStore {
		get { return AssetStore.Instance; }
	}

	protected AnimatorParameterController Parameters {
		get {
			if (parameterController == null) {
				parameterController = GetComponent<AnimatorParameterController>();
				if (parameterController == null) {
					parameterController = gameObject.AddComponent<AnimatorParameterController>();
				}
			}
			return parameterController;
		}
	}

	protected virtual void Awake() {
		if (unityAnimator == null) {
			unityAnimator = GetComponentInChildren<Animator>(true);
		}
		spriteRenderers.AddRange(GetComponentsInChildren<SpriteRenderer>(true));
	}

	/// <summary>
	/// Uses the loaded controller; the character starts idle.
	/// </summary>
	public void SetupAnimator(RuntimeAnimatorController animatorController) {
		if (this == null) {
			return;
		}
		if (unityAnimator == null) {
			unityAnimator = GetComponentInChildren<Animator>(true);
		}
		if (unityAnimator != null && animatorController != null) {
			unityAnimator.runtimeAnimatorController = animatorController;
		}
		PlayIdleAnimation();
	}

	/// <summary>
	/// Looks of the helper characters (scout, medic, trader, wizard) by their kind.
	/// </summary>
	public void SetupAnimator(RealmCharacterType character) {
		string assetName = assetStore.GetAssetName(AssetChannel.RealmTroop, character.ToString());
		assetStore.GetAssetAsync<RuntimeAnimatorController>(this, assetName, SetupAnimator);
	}

	public void PlayIdleAnimation() {
		SetIdleAnimation(Parameters);
	}

	public void PlayMoveAnimation() {
		SetMoveAnimation(Parameters);
	}

	public void PlayAttackAnimation() {
		SetAttackAnimation(Parameters);
	}

	public void PlayDeathAnimation() {
		SetDeathAnimation(Parameters);
	}

	public void PlayWinAnimation() {
		SetWinAnimation(Parameters);
	}

	protected virtual void SetIdleAnimation(AnimatorParameterController animator) {
		animator.SetBool("alive", true);
		animator.SetBool("moving", false);
	}

	protected virtual void SetMoveAnimation(AnimatorParameterController animator) {
		animator.SetBool("alive", true);
		animator.SetBool("moving", true);
	}

	protected virtual void SetAttackAnimation(AnimatorParameterController animator) {
		animator.SetBool("moving", false);
	}

	protected virtual void SetDeathAnimation(AnimatorParameterController animator) {
		animator.SetBool("moving", false);
	}

	protected virtual void SetWinAnimation(AnimatorParameterController animator) {
		animator.SetBool("moving", false);
	}

	/// <summary>
	/// Picks another of the attack variations.
	/// </summary>
	public void UpdateAnimationVariation() {
		Parameters.SetInteger("variation", Random.Range(0, VARIATION_COUNT));
	}

	/// <summary>
	/// Faces the direction: the animator gets it, and sprites flip when facing left.
	/// </summary>
	public void SetFacing(Vector2 facing) {
		if (facing.sqrMagnitude <= 0f) {
			return;
		}
		Vector2 direction = facing.normalized;
		Parameters.SetFloat("facing_x", direction.x);
		Parameters.SetFloat("facing_y", direction.y);
		foreach (var spriteRenderer in spriteRenderers) {
			if (spriteRenderer != null) {
				spriteRenderer.flipX = direction.x < 0f;
			}
		}
	}

	public void SetVisible(bool visible) {
		foreach (var spriteRenderer in spriteRenderers) {
			if (spriteRenderer != null) {
				spriteRenderer.enabled = visible;
			}
		}
	}

	/// <summary>
	/// Characters lower on the map draw over those above them, inside the parent's band; in front
	/// puts the character above everything else of that band.
	/// </summary>
	public void SetSortingOrder(bool inFront, ParentType parentType) {
		int band = ((int)parentType + 1) * SORTING_BAND;
		int depth = Mathf.Clamp(Mathf.RoundToInt(-transform.localPosition.y * 100f), -SORTING_BAND / 2 + 1, SORTING_BAND / 2 - 1);
		int order = band + (inFront ? SORTING_BAND / 2 : depth);
		foreach (var spriteRenderer in spriteRenderers) {
			if (spriteRenderer != null) {
				spriteRenderer.sortingOrder = order;
			}
		}
	}
}
