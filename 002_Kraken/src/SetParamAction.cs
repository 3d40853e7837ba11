/*
 * Base for the animator parameter actions: holds the target game object and the parameter name,
 * and finds the target's Animator on first use.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using TooltipAttribute = HutongGames.PlayMaker.TooltipAttribute;

public abstract class SetParamAction : FsmStateAction
{
    [RequiredField]
    public FsmOwnerDefault gameObject;

    [Tooltip("Name of the parameter.")]
    [RequiredField]
    public FsmString name;

    private Animator _animator;
    protected Animator animator
    {
        get
        {
            // The found Animator is cached, but a missing one stays null and is looked up again on
            // the next access.
            if (_animator == null)
            {
                _animator = Fsm.GetOwnerDefaultTarget(gameObject).GetComponent<Animator>();
            }
            return _animator;
        }
    }
}
