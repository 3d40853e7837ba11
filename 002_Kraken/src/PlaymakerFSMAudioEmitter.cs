/*
 * Drives state-based audio from PlayMaker FSM state changes. Awake subscribes to a
 * PlayMakerFSMStateNotifier on the same GameObject, and OnDestroy unsubscribes. Each new FSM state
 * is mapped to the audio state enum by the subclass. Only a change to a different enum value exits
 * the previous audio state and enters the new one.
 */
using HutongGames.PlayMaker;
using UnityEngine;

public abstract class PlaymakerFSMAudioEmitter<
  TObjectType,
  TStateTypeEnum,
  TStateEventConfig,
  TConfig
> : StateMachineAudioEmitter<
  TObjectType,
  TStateTypeEnum,
  TStateEventConfig,
  TConfig
  >, IPlaymakerFSMStateChangedHandler
  where TStateTypeEnum : struct, System.IConvertible
  where TStateEventConfig : AnimatorStateAudioEventConfig<TStateTypeEnum>
  where TConfig : ScriptableObject
{
  protected override void Awake()
  {
    base.Awake();
    // Without a notifier on this GameObject, no FSM change ever reaches this emitter.
    var notifier = GetComponent<PlayMakerFSMStateNotifier>();
    if (notifier != null)
    {
      notifier.StateChanged += OnFsmStateChanged;
    }
  }

  protected override void OnDestroy()
  {
    var notifier = GetComponent<PlayMakerFSMStateNotifier>();
    if (notifier != null)
    {
      notifier.StateChanged -= OnFsmStateChanged;
    }
    base.OnDestroy();
  }

  public virtual void OnFsmStateChanged(GameObject owner, Fsm fsm, FsmState newState)
  {
    var stateType = GetAudioStateFromFSMState(newState);
    // Several FSM states can map to one enum value. Moving between them leaves the current audio
    // state untouched. The very first change always enters.
    if (!currentStateType.HasValue || (!stateType.Equals(currentStateType.Value)))
    {
      if (currentStateType.HasValue)
      {
        OnStateExit(currentStateType.Value);
      }
      currentStateType = stateType;
      OnStateEnter(stateType);
    }
  }

  /// <summary>
  /// Subclasses map each PlayMaker state to an audio state value.
  /// </summary>
  protected abstract TStateTypeEnum GetAudioStateFromFSMState(FsmState state);
}
