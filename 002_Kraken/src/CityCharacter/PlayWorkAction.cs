/*
 * PlayMaker action that fetches the owner's BaseCharacterController on entry and calls DoWork,
 * then DoWorkUpdate on each update while the state runs; the reference is cleared on exit.
 */
using HutongGames.PlayMaker;

namespace CityCharacter
{
    [ActionCategory("CityCharacter")]
    [Tooltip("Call DoWork()")]
    public class PlayWorkAction : FsmStateAction
    {
        BaseCharacterController controller;

        public override void OnEnter()
        {
            controller = Owner.GetComponent<BaseCharacterController>();
            controller.DoWork();
        }

        public override void OnUpdate()
        {
            controller.DoWorkUpdate();
        }

        public override void OnExit()
        {
            controller = null;
        }
    }
}
