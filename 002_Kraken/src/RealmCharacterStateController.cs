/*
 * Lets other code subscribe to PlayMaker state changes: calling OnStateChanged raises StateChanged
 * with the new FsmState, and nothing happens when no one has subscribed.
 */
using UnityEngine;
using HutongGames.PlayMaker;

public class RealmCharacterStateController : MonoBehaviour {

	public event StateChangedHandler StateChanged;
	public delegate void StateChangedHandler(FsmState newState);
	public void OnStateChanged(FsmState newState)	{
		if (StateChanged != null)	{
			StateChanged(newState);
		}
	}
}
