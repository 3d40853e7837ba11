/*
 * Forwards FSM state changes to C# listeners: OnStateChanged raises StateChanged with the object,
 * FSM and new state, and does nothing without subscribers.
 */
using HutongGames.PlayMaker;
using UnityEngine;

public class PlayMakerFSMStateNotifier : MonoBehaviour
{
  public event StateChangedHandler StateChanged;

  public void OnStateChanged(GameObject gameObject, Fsm fsm, FsmState newState)
  {
    if (StateChanged != null)
    {
      StateChanged(gameObject, fsm, newState);
    }
  }

  public delegate void StateChangedHandler(GameObject gameObject, Fsm fsm, FsmState newState);
}
