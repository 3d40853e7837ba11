/*
 * PlayMaker action that fetches the owner's BaseCharacterController on entry and calls DoFlee,
 * then DoFleeUpdate on each update while the state runs; the reference is cleared on exit.
 */
using HutongGames.PlayMaker;

namespace CityCharacter
{
    [ActionCategory("CityCharacter")]
    [Tooltip("Call DoFlee()")]
    public class PlayFleeAction : FsmStateAction
    {
        BaseCharacterController controller;

        public override void OnEnter()
        {
            controller = Owner.GetComponent<BaseCharacterController>();
            controller.DoFlee();
        }

        public override void OnUpdate()
        {
            controller.DoFleeUpdate();
        }

        public override void OnExit()
        {
            controller = null;
        }
    }
}
