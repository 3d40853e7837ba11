/*
 * PlayMaker action that calls DoReturnFromWork on the owner's BaseCharacterController on entry; it
 * never calls Finish and clears the reference on exit.
 */
using HutongGames.PlayMaker;

namespace CityCharacter
{
    [ActionCategory("CityCharacter")]
    [Tooltip("Call DoReturnFromWork()")]
    public class PlayReturnFromWorkAction : FsmStateAction
    {
        BaseCharacterController controller;

        public override void OnEnter()
        {
            controller = Owner.GetComponent<BaseCharacterController>();
            controller.DoReturnFromWork();
        }

        public override void OnExit()
        {
            controller = null;
        }
    }
}
