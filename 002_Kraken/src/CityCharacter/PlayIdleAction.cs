/*
 * PlayMaker action that calls DoIdle on the owner's BaseCharacterController and finishes in the
 * same call; OnUpdate, if reached, calls DoIdleUpdate and finishes again. The reference is cleared
 * on exit.
 */
using HutongGames.PlayMaker;

namespace CityCharacter
{
    [ActionCategory("CityCharacter")]
    [Tooltip("Call DoIdle()")]
    public class PlayIdleAction : FsmStateAction
    {
        BaseCharacterController controller;

        public override void OnEnter()
        {
            controller = Owner.GetComponent<BaseCharacterController>();
            controller.DoIdle();
            Finish();
        }

        public override void OnUpdate()
        {
            controller.DoIdleUpdate();
            Finish();
        }

        public override void OnExit()
        {
            controller = null;
        }
    }
}
