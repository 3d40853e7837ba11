/*
 * Drives a dragon in realm combat. Setup loads the animator and, inside an activity, two particle
 * effects (ground and breath) that start inactive under their pivots. PlayGroundEffect and
 * PlayBreathEffect show them only while the FSM is in the attacking state. OnFsmStateChanged hides
 * them again whenever any other state is entered. Hover, Target, Run and Attack send events to the
 * FSM and skip them when it is already in the target state, and Destroy removes the effect
 * instances before the base teardown.
 */
using System;
using JALMELIO;
using HutongGames.PlayMaker;
using UnityEngine;

[RequireComponent(typeof(RealmDragonAnimator))]
public class RealmDragonController : RealmCharacterController {

	private static readonly String GROUND_EFFECT_SUFFIX = "Ground";
	private static readonly String BREATH_EFFECT_SUFFIX = "Breath";

	/// <summary>
	/// Rotated in 45 degree steps to follow the facing. The effects themselves are parented to
	/// groundPivot and breathPivot.
	/// </summary>
	public Transform attackEffect;
	public Transform groundPivot;
	public Transform breathPivot;

	public new RealmDragonAnimator animator { get { return base.animator as RealmDragonAnimator; } }

	private ParticleSystem groundEffect = null;
	private ParticleSystem breathEffect = null;
	private ParticleSystemWrapper groundEffectWrapper = null;
	private ParticleSystemWrapper breathEffectWrapper = null;

	protected override void OnUpdateFacing(Vector2 value) {
		base.OnUpdateFacing(value);

		// Vector2.Angle is unsigned, so the result lies between 0 and 180. For example, facing
		// (1,-1) gives 45 and keeps 45, while (0.3,-1) gives about 16.7, which rounds to 0.
		var attackRotation = Vector2.Angle(Vector2.down, value);
		attackRotation = Mathf.Round(attackRotation / 45f) * 45f;
        attackEffect.localRotation = Quaternion.Euler(new Vector3(0, 0, attackRotation));
	}

	/// <summary>
	/// For a Dragon, parameters[0] must be a DisplayedHero; any other character type goes to the
	/// base Setup.
	/// </summary>
	public override void Setup(GameObject parent, RealmCharacterType character, CombatSide side, params object[] parameters) {
		if (character == RealmCharacterType.Dragon) {
			DisplayedHero displayedHero = parameters[0] as DisplayedHero;

			InternalSetup(parent, character, side);
			animator.SetupAnimator(displayedHero.heroType, displayedHero.heroRank);
			// hero is assigned before SetupAttackEffect, which reads its type and rank to build
			// the asset names.
			hero = displayedHero;
			name = displayedHero.stats.name;

			// Effects are only loaded for a dragon placed inside an activity.
			if (ParentActivity != null) {
				SetupAttackEffect();
			}
		} else {
			base.Setup(parent, character, side, parameters);
		}
	}

	/// <summary>
	/// Both loads are asynchronous and independent. If a prefab comes back null, its fields stay
	/// null and the matching Play method returns without doing anything.
	/// </summary>
	private void SetupAttackEffect() {
		var assetStore = AssetStore.Instance;
		string groundEffectName = assetStore.GetAssetName(AssetChannel.RealmDragon, hero.heroType, hero.heroRank, GROUND_EFFECT_SUFFIX);
		assetStore.GetAssetAsync<GameObject>(this, groundEffectName, (groundEffectPrefab) => {
			if (groundEffectPrefab != null) {
				var groundEffectInstance = Instantiate(groundEffectPrefab, Vector3.zero, Quaternion.identity) as GameObject;
				// Passing false keeps the zero local position, so the effect sits exactly on the
				// pivot.
				groundEffectInstance.transform.SetParent(groundPivot, false);

				groundEffectWrapper = groundEffectInstance.GetComponent<ParticleSystemWrapper>();
				groundEffect = groundEffectInstance.GetComponent<ParticleSystem>();
				// Kept inactive until PlayGroundEffect turns it on during an attack.
				groundEffectInstance.SetActive(false);
			}
		});

		string breathEffectName = assetStore.GetAssetName(AssetChannel.RealmDragon, hero.heroType, hero.heroRank, BREATH_EFFECT_SUFFIX);
		assetStore.GetAssetAsync<GameObject>(this, breathEffectName, (breathEffectPrefab) => {
			if (breathEffectPrefab != null) {
				var breathEffectInstance = Instantiate(breathEffectPrefab, Vector3.zero, Quaternion.identity) as GameObject;
				breathEffectInstance.transform.SetParent(breathPivot, false);
				// The breath prefab is tipped 90 degrees about X relative to its pivot.
				breathEffectInstance.transform.localRotation = Quaternion.Euler(new Vector3(90, 0, 0));

				breathEffectWrapper = breathEffectInstance.GetComponent<ParticleSystemWrapper>();
				breathEffect = breathEffectInstance.GetComponent<ParticleSystem>();
				breathEffectInstance.SetActive(false);
			}
		});
	}

	/// <summary>
	/// With destroy false the instances are only hidden and can be replayed later. With destroy
	/// true they are removed.
	/// </summary>
	protected virtual void ClearAttackEffect(bool destroy = false) {
        if (groundEffect != null) {
            if (destroy) {
                Destroy(groundEffect.gameObject);
            } else {
                groundEffect.gameObject.SetActive(false);
            }
        }
        if (breathEffect != null) {
            if (destroy) {
                Destroy(breathEffect.gameObject);
            } else {
                breathEffect.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Clearing before playing restarts the effect from empty on each attack. The wrapper is used
    /// in place of the raw ParticleSystem when the prefab has one.
    /// </summary>
    public virtual void PlayGroundEffect() {
        if (groundEffect == null || !FsmActiveStateEquals(COMBAT_STATE_ATTACKING)) {
            return;
        }
        groundEffect.gameObject.SetActive(true);
        if (groundEffectWrapper != null) {
            groundEffectWrapper.Clear(true);
            groundEffectWrapper.Play(true);
        } else {
            groundEffect.Clear();
            groundEffect.Play();
        }
    }

    public virtual void StopGroundEffect() {

    }

    public virtual void PlayBreathEffect() {
        if (breathEffect == null || !FsmActiveStateEquals(COMBAT_STATE_ATTACKING)) {
            return;
        }
        breathEffect.gameObject.SetActive(true);
        if (breathEffectWrapper != null) {
            breathEffectWrapper.Clear(true);
            breathEffectWrapper.Play(true);
        } else {
            breathEffect.Clear();
            breathEffect.Play();
        }
    }

    public virtual void StopBreathEffect() {

    }

    /// <summary>
    /// Hovering dragons are turned to face straight down.
    /// </summary>
    public override void Hover() {
        if (fsm != null && fsm.Fsm != null && !FsmActiveStateEquals(SITE_STATE_HOVERING)) {
            fsm.Fsm.Event(EVENT_TO_SITE_STATE_HOVERING);
        }
        facing = Vector2.down;
    }

    public override bool Target() {
        // Moves to running unless the dragon is already running or attacking.
        if (fsm != null && fsm.Fsm != null && !FsmActiveStateEquals(COMBAT_STATE_RUNNING) && !FsmActiveStateEquals(COMBAT_STATE_ATTACKING)) {
            fsm.Fsm.Event(EVENT_TO_COMBAT_STATE_RUNNING);
        }
        return true;
    }

    public override bool Run() {
        if (fsm != null && fsm.Fsm != null && !FsmActiveStateEquals(COMBAT_STATE_ATTACKING)) {
            // Run sends the attacking event rather than a running one, so a dragon goes straight
            // into its attacking state.
            fsm.Fsm.Event(EVENT_TO_COMBAT_STATE_ATTACKING);
        }
        return true;
    }

    public override bool Attack() {
		// A new animation variation is chosen on every call, before the state change.
		animator.UpdateAnimationVariation();

        if (fsm != null && fsm.Fsm != null && !FsmActiveStateEquals(COMBAT_STATE_ATTACKING)) {
            fsm.Fsm.Event(EVENT_TO_COMBAT_STATE_ATTACKING);
        }

        // Attackers turn toward the upper centre of the tile and defenders toward the lower
        // centre, measured from the dragon's local position.
        Vector2 tilePosition = (side == CombatSide.ATTACKER) ? RealmLayoutTileController.TILE_UPPER_CENTER : RealmLayoutTileController.TILE_LOWER_CENTER;
        facing = tilePosition - (Vector2)transform.localPosition;

        return false;
    }

    public override void OnKilled() {
        base.OnKilled();
        animator.SetSortingOrder(false, RealmCharacterAnimator.ParentType.ACTIVITY);
    }

    public override bool Destroy() {
        // Effect instances are destroyed here rather than hidden, before the base teardown runs.
        ClearAttackEffect(true);
        return base.Destroy();
    }

    public override void OnFsmStateChanged(FsmState state) {
        // Any state other than attacking hides the effects, so a breath cannot outlive its attack.
        if (fsm != null && fsm.Fsm != null && !FsmStateEquals(state, COMBAT_STATE_ATTACKING)) {
            ClearAttackEffect(false);
        }
    }
}
