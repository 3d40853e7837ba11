/*
 * PlayMaker action that fetches the owner's BaseCharacterController on entry and calls DoMove,
 * then DoMoveUpdate on each update while the state runs; the reference is cleared on exit.
 */
using HutongGames.PlayMaker;

namespace CityCharacter
{
    [ActionCategory("CityCharacter")]
    [Tooltip("Call DoMove()")]
    public class PlayMoveAction : FsmStateAction
    {
        BaseCharacterController controller;

        public override void OnEnter()
        {
            controller = Owner.GetComponent<BaseCharacterController>();
            controller.DoMove();
        }

        public override void OnUpdate()
        {
            controller.DoMoveUpdate();
        }

        public override void OnExit()
        {
            controller = null;
        }
    }
}
