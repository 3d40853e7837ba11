/*
 * PlayMaker action that sets the named bool parameter on the target Animator, skips the call when
 * there is no Animator, and finishes at once.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using TooltipAttribute = HutongGames.PlayMaker.TooltipAttribute;

[ActionCategory("Animator")]
[Tooltip("Set a boolean parameter of an animator")]
public class SetBool : SetParamAction
{
    [Tooltip("Value of the parameter.")]
    [RequiredField]
    public FsmBool value;

    public override void OnEnter()
    {
        if (animator != null)
        {
            animator.SetBool(name.Value, value.Value);
        }

        Finish();
    }
}
