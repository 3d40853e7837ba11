using JALMELIO.Audio;
using UnityEngine;

/// <summary>
/// Bridges Animator state callbacks to the state-machine audio emitter, keeping the last state so
/// its audio can be replayed.
/// </summary>
public abstract class AnimatorAudioEmitter<
  TObjectType,
  TStateTypeEnum,
  TStateEventConfig,
  TConfig
> :
  StateMachineAudioEmitter<
    TObjectType,
    TStateTypeEnum,
    TStateEventConfig,
    TConfig
  >,
  IAnimatorAudioEmitter<TStateTypeEnum>
  where TStateTypeEnum : struct, System.IConvertible
  where TStateEventConfig : AnimatorStateAudioEventConfig<TStateTypeEnum>
  where TConfig : ScriptableObject
{
  protected Animator currentAnimator;
  protected AnimatorStateInfo currentStateInfo;
  protected int currentLayerIndex;

  public virtual void OnAnimationStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex,
    TStateTypeEnum stateType)
  {
    OnStateExit(stateType);
  }

  public virtual void OnAnimationStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex,
    TStateTypeEnum stateType)
  {
    OnStateEnter(stateType);
    // Captured before currentStateType is set, so it is true only on the first enter, when no
    // state was known.
    bool refreshAudio = !currentStateType.HasValue;
    currentAnimator = animator;
    currentStateInfo = stateInfo;
    currentLayerIndex = layerIndex;
    currentStateType = stateType;

    // This is some narsty stuff to make the audio behaviors components stay on the object when turned off,
    // but I REALLY don't want to do a special case list bring in the state behaviors
    if (refreshAudio && (!currentObjectTypeValid))
    {
      // refresh the audio in a tick
      Invoke("RefreshAnimationStateAudio", 0);
    }
  }

  /// <summary>
  /// Replays exit then enter for the stored state; with no state yet it does nothing.
  /// </summary>
  public virtual void RefreshAnimationStateAudio()
  {
    if (currentStateType != null)
    {
      OnAnimationStateExit(currentAnimator, currentStateInfo, currentLayerIndex, (TStateTypeEnum)currentStateType);
      OnAnimationStateEnter(currentAnimator, currentStateInfo, currentLayerIndex, (TStateTypeEnum)currentStateType);
    }
  }
}
