/*
 * PlayMaker action that sets the named float parameter on the target Animator, skips the call when
 * there is no Animator, and finishes at once.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using TooltipAttribute = HutongGames.PlayMaker.TooltipAttribute;

[ActionCategory("Animator")]
[Tooltip("Set a float parameter of an animator")]
public class SetFloat : SetParamAction
{
    [RequiredField]
    [Tooltip("Value of the parameter.")]
    public FsmFloat value;

    public override void OnEnter()
    {
        if (animator != null)
        {
            animator.SetFloat(name.Value, value.Value);
        }

        Finish();
    }
}
