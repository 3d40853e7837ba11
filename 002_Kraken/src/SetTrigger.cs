/*
 * PlayMaker action that fires the named trigger on the target Animator when one exists and
 * finishes at once.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using TooltipAttribute = HutongGames.PlayMaker.TooltipAttribute;

[ActionCategory("Animator")]
[Tooltip("Set a trigger parameter of an animator")]
public class SetTrigger : SetParamAction
{
    public override void OnEnter()
    {
        if (animator != null)
        {
            animator.SetTrigger(name.Value);
        }

        Finish();
    }
}
