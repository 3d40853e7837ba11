/*
 * PlayMaker action that sets a named bool on the owning dragon's animator when both variables are
 * set, then finishes immediately.
 */
using UnityEngine;
using HutongGames.PlayMaker;

public class CityDragonAnimatorStateBehaviour : CityDragonBehaviour
{
    public FsmString StateName;
    public FsmBool StateValue;

    public override void OnEnter()
    {
        if (!StateName.IsNone && !StateValue.IsNone)
        {
            Controller.animator.SetBool(StateName.Value, StateValue.Value);
        }
        Finish();
    }
}
