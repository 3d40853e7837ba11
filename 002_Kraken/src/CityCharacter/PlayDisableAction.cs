/*
 * PlayMaker action that calls DoDisable on the owner's BaseCharacterController when the state is
 * entered, and DoDisableExit when it is left before dropping the reference.
 */
using HutongGames.PlayMaker;

namespace CityCharacter
{
    [ActionCategory("CityCharacter")]
    [Tooltip("Call DoDisable()")]
    public class PlayDisableAction : FsmStateAction
    {
        BaseCharacterController controller;

        public override void OnEnter()
        {
            controller = Owner.GetComponent<BaseCharacterController>();
            controller.DoDisable();
        }

        public override void OnExit()
        {
            controller.DoDisableExit();
            controller = null;
        }
    }
}
