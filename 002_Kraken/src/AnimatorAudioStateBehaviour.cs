/*
 * Forwards Animator state transitions to the IAnimatorAudioEmitter on the animated GameObject,
 * tagging each with the configured stateType. For a plain state, enter and exit go straight
 * through. With isSubStateMachine set, enter is only forwarded while inside the sub-state machine,
 * and exit is held back until OnStateMachineExit, which reports it with the last inner state's
 * info. hasEntered pairs the calls, so this behaviour forwards no second enter before an exit.
 */
using UnityEngine;

public abstract class AnimatorAudioStateBehaviour<TStateTypeEnum> : StateMachineBehaviour where TStateTypeEnum : struct, System.IConvertible
{
  public bool isSubStateMachine;
  public TStateTypeEnum stateType = default(TStateTypeEnum);
  protected IAnimatorAudioEmitter<TStateTypeEnum> emitter;
  protected bool isInSubStateMachine;
  protected bool hasEntered;
  protected AnimatorStateInfo subStateMachineStateInfo;
  protected int subStateMachineLayerIndex;
  
  public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
  {
    // A sub-state-machine behaviour ignores state enters until OnStateMachineEnter has set
    // isInSubStateMachine.
    if (!isSubStateMachine || isInSubStateMachine)
    {
      if (!hasEntered)
      {
        if (emitter == null)
        {
          // The emitter is looked up once and cached. If none is found, the lookup is tried again
          // on the next forwarded enter.
          emitter = animator.gameObject.GetComponent<IAnimatorAudioEmitter<TStateTypeEnum>>();
        }
        if (emitter != null)
        {
          emitter.OnAnimationStateEnter(animator, stateInfo, layerIndex, stateType);
        }
        hasEntered = true;
      }
    }
    base.OnStateEnter(animator, stateInfo, layerIndex);
  }

  public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
  {
    if (!isSubStateMachine)
    {
      if (emitter != null && hasEntered)
      {
        emitter.OnAnimationStateExit(animator, stateInfo, layerIndex, stateType);
        hasEntered = false;
      }
    }
    else
    {
      // Inside a sub-state machine each inner exit only records its state info and layer.
      // OnStateMachineExit then reports the exit using whichever inner state exited last.
      subStateMachineStateInfo = stateInfo;
      subStateMachineLayerIndex = layerIndex;
    }
    base.OnStateExit(animator, stateInfo, layerIndex);
  }

  public override void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
  {
    isInSubStateMachine = true;
    base.OnStateMachineEnter(animator, stateMachinePathHash);
  }

  public override void OnStateMachineExit(Animator animator, int stateMachinePathHash)
  {
    isInSubStateMachine = false;
    if (isSubStateMachine)
    {
      // The exit is forwarded once, when the whole sub-state machine is left, and only if an enter
      // was forwarded earlier.
      if (emitter != null && hasEntered)
      {
        emitter.OnAnimationStateExit(animator, subStateMachineStateInfo, subStateMachineLayerIndex, stateType);
        hasEntered = false;
      }
    }
    base.OnStateMachineExit(animator, stateMachinePathHash);
  }
}
