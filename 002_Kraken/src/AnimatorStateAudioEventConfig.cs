/*
 * Audio event settings tied to one state value, plus two flags that say what happens to the event
 * when that state is left.
 */
using UnityEngine;

public abstract class AnimatorStateAudioEventConfig<TStateTypeEnum> : 
  JALMELIO.Audio.BaseAudioEmitter.AudioEventConfig
{
  [Space]
  [Tooltip("The state during which this audio event should be played")]
  public TStateTypeEnum state;

  [Tooltip("Select to trigger a cue when leaving this state (note, does not stop or release the event)")]
  public bool cueOnExit = false;

  [Tooltip("Select to stop and release the event after existing the event state (note this is applied after triggering a cue if selected)")]
  public bool stopOnExit = true;
}
