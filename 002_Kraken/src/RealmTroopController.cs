/*
 * Drives a troop in realm combat. It builds on the base character controller, loading the animator
 * in Setup and playing troop sound events ("deploying", "attacking", "celebrating", "death")
 * through the parent CombatActivityController's audio controller, keyed by side and troop id.
 * Every sound step is skipped when the parent activity is not a CombatActivityController.
 */
using JALMELIO;
using HutongGames.PlayMaker;
using UnityEngine;

[RequireComponent(typeof(RealmTroopAnimator))]
public class RealmTroopController : RealmCharacterController {

    public new RealmTroopAnimator animator { get { return base.animator as RealmTroopAnimator; } }

    /// <summary>
    /// For a Troop, parameters[0] must be a DisplayedTroop. The troop field is set here, and every
    /// sound call reads its troopId afterward.
    /// </summary>
    public override void Setup(GameObject parent, RealmCharacterType character, CombatSide side, params object[] parameters) {
        if (character == RealmCharacterType.Troop) {
			DisplayedTroop displayedTroop = parameters[0] as DisplayedTroop;

            InternalSetup(parent, character, side);
			animator.SetupAnimator(displayedTroop.troopId, displayedTroop.level);
			troop = displayedTroop;
			name = displayedTroop.stats.name;
		} else {
            base.Setup(parent, character, side, parameters);
        }
    }

    public override bool Deploy(Vector2 deployPosition, CombatSide side, float additionalDelay = 0, bool toEnter = false) {
        // The deploy sound plays only when the base actually deploys the troop.
        bool deployed = base.Deploy(deployPosition, side, additionalDelay, toEnter);
        var activity = ParentActivity as CombatActivityController;
        if (deployed && activity != null) {
            activity.audioController.PlayTroopEvent("deploying", side, troop.troopId);
        }
        return deployed;
    }

    public override bool Attack() {
        // The sound and the fighting notice come only on entry into the attacking state, so
        // repeated calls while attacking stay silent. The base Attack runs either way.
        if (fsm != null && fsm.Fsm != null && !FsmActiveStateEquals(COMBAT_STATE_ATTACKING)) {
            var activity = ParentActivity as CombatActivityController;
            if(activity != null) {
                activity.audioController.PlayTroopEvent("attacking", side, troop.troopId);
                // Passes the transforms of this troop and its target to the activity, and only
                // when a target exists.
                if (HasTarget) {
                    activity.OnCharacterFighting(transform, target.GetTargetTransform());
                }
            }
        }
        return base.Attack();
    }

    public override bool Celebrate(bool shouldEnter, Vector2 nextPosition) {
        // The celebrate sound plays only when the base call returns true.
        bool deployed = base.Celebrate(shouldEnter, nextPosition);
        var activity = ParentActivity as CombatActivityController;
        if (deployed && activity != null) {
            activity.audioController.PlayTroopEvent("celebrating", side, troop.troopId);
        }
        return deployed;
    }

    public override void OnKilled() {
        // The base kill handling runs before the death sound.
        base.OnKilled();
        var activity = ParentActivity as CombatActivityController;
        if (activity != null) {
            activity.audioController.PlayTroopEvent("death", side, troop.troopId);
        }
    }

}
