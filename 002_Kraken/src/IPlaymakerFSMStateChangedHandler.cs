using HutongGames.PlayMaker;
using UnityEngine;

/// <summary>
/// Told when a PlayMaker state machine on the object changes state.
/// </summary>
public interface IPlaymakerFSMStateChangedHandler
{
    void OnFsmStateChanged(GameObject owner, Fsm fsm, FsmState newState);
}
