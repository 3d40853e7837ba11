using UnityEngine;

/// <summary>
/// Told by animator state behaviours when the animator enters or leaves a state that has audio.
/// </summary>
public interface IAnimatorAudioEmitter<TStateTypeEnum> where TStateTypeEnum : struct, System.IConvertible
{
    void OnAnimationStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, TStateTypeEnum stateType);

    void OnAnimationStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, TStateTypeEnum stateType);
}
