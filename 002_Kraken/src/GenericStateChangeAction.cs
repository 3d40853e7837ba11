/*
 * PlayMaker action that, on entering a state, tells the owner's PlayMakerFSMStateNotifier, if one
 * exists, which state is now active, then finishes at once.
 */
using HutongGames.PlayMaker;

[ActionCategory("GenericStateCallbacks")]
[Tooltip("Notify observers that a state has changed")]
public class GenericStateChangeAction : FsmStateAction
{
    public override void OnEnter()
    {
        base.OnEnter();

        var notifier = Owner.GetComponent<PlayMakerFSMStateNotifier>();
        if (notifier != null)
        {
            notifier.OnStateChanged(Owner, Fsm, Fsm.ActiveState);
        }

        Finish();
    }
}
