/*
 * PlayMaker action that sets the named integer parameter on the target Animator, skips the call
 * when there is no Animator, and finishes at once.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using TooltipAttribute = HutongGames.PlayMaker.TooltipAttribute;

[ActionCategory("Animator")]
[Tooltip("Set an integer parameter of an animator")]
public class SetInteger : SetParamAction
{
    [RequiredField]
    [Tooltip("Value of the parameter.")]
    public FsmInt value;

    public override void OnEnter()
    {
        if (animator != null)
        {
            animator.SetInteger(name.Value, value.Value);
        }

        Finish();
    }
}
