/*
 * PlayMaker actions that let FSM states drive a RealmCharacterController on the FSM's owner. Each
 * looks up the controller with GetComponent and quietly skips the work when it is missing. Most
 * are one-shot: they call one controller method in OnEnter and finish at once. Running, attacking
 * and per-frame targeting instead keep the controller in a field, call it in OnUpdate until it
 * returns true, and clear the field in OnExit.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using TooltipAttribute = HutongGames.PlayMaker.TooltipAttribute;

[ActionCategory("RealmCharacter")]
[Tooltip("Call PlayIdleAnimation() on a RealmComponentAnimator")]
public class PlayIdleAction : FsmStateAction
{
  public override void OnEnter()
  {
    RealmCharacterController controller = Owner.GetComponent<RealmCharacterController>();

    // The animator is checked too, since a controller may lack one; the action still finishes
    // either way.
    if (controller != null && controller.animator != null)
    {
      controller.animator.PlayIdleAnimation();
    }

    // Finishing unconditionally lets the state move on even if no controller or animator was
    // found.
    Finish();
  }
}

[ActionCategory("RealmCharacter")]
[Tooltip("Call PlayMoveAnimation() on a RealmComponentAnimator")]
public class PlayMoveAction : FsmStateAction
{
  public override void OnEnter()
  {
    RealmCharacterController controller = Owner.GetComponent<RealmCharacterController>();

    if (controller != null && controller.animator != null)
    {
      controller.animator.PlayMoveAnimation();
    }

    Finish();
  }
}

[ActionCategory("RealmCharacter")]
[Tooltip("Call PlayAttackAnimation() on a RealmComponentAnimator")]
public class PlayAttackAction : FsmStateAction
{
  public override void OnEnter()
  {
    RealmCharacterController controller = Owner.GetComponent<RealmCharacterController>();

    if (controller != null && controller.animator != null)
    {
      controller.animator.PlayAttackAnimation();
    }

    Finish();
  }
}

[ActionCategory("RealmCharacter")]
[Tooltip("Call PlayDeathAnimation() on a RealmComponentAnimator")]
public class PlayDeathAction : FsmStateAction
{
  public override void OnEnter()
  {
    RealmCharacterController controller = Owner.GetComponent<RealmCharacterController>();

    if (controller != null && controller.animator != null)
    {
      controller.animator.PlayDeathAnimation();
    }

    Finish();
  }
}

[ActionCategory("RealmCharacter")]
[Tooltip("Call PlayWinAnimation() on a RealmComponentAnimator")]
public class PlayWinAction : FsmStateAction
{
  public override void OnEnter()
  {
    RealmCharacterController controller = Owner.GetComponent<RealmCharacterController>();

    if (controller != null && controller.animator != null)
    {
      controller.animator.PlayWinAnimation();
    }

    Finish();
  }
}

[ActionCategory("RealmCharacter")]
[Tooltip("Call OnFsmStateChange(FsmState state) on a RealmCharacterController")]
public class OnFsmStateChange : FsmStateAction
{
  public override void OnEnter()
  {
    RealmCharacterController controller = Owner.GetComponent<RealmCharacterController>();
    if (controller != null)
    {
      // Fsm.ActiveState passes the state this action is running in to the controller.
      controller.OnFsmStateChanged(Fsm.ActiveState);
    }
    Finish();
  }
}

[ActionCategory("RealmCharacter")]
[Tooltip("Set a RealmCharacterController's facing to Vector2.down")]
public class FaceDown : FsmStateAction
{
  public override void OnEnter()
  {
    RealmCharacterController controller = Owner.GetComponent<RealmCharacterController>();

    if (controller != null)
    {
      // Vector2.down is (0, -1).
      controller.facing = Vector2.down;
    }

    Finish();
  }
}

[ActionCategory("RealmCharacter")]
[Tooltip("Call Hover() on a RealmCharacterController")]
public class OnCharacterHover : FsmStateAction
{
  public override void OnEnter()
  {
    RealmCharacterController controller = Owner.GetComponent<RealmCharacterController>();
    if (controller != null)
    {
      controller.Hover();
    }
    Finish();
  }
}

[ActionCategory("RealmCharacter")]
[Tooltip("Call OnArrived() on a RealmCharacterController")]
public class OnCharacterArrived : FsmStateAction
{
  public override void OnEnter()
  {
    RealmCharacterController controller = Owner.GetComponent<RealmCharacterController>();
    if (controller != null)
    {
      // OnArrived is called once on entry, and the action does not wait for any result.
      controller.OnArrived();
    }
    Finish();
  }
}

[ActionCategory("RealmCharacter")]
[Tooltip("Call Target() on a RealmCharacterController every frame")]
public class OnCharacterTargeting : FsmStateAction
{
  /// <summary>
  /// When false, Target is called once in OnEnter and the action finishes. When true, OnUpdate
  /// calls Target until it returns true.
  /// </summary>
  public bool everyFrame;

  private RealmCharacterController controller;

  public override void OnEnter()
  {
    controller = Owner.GetComponent<RealmCharacterController>();

    if (!everyFrame)
    {
      if (controller != null)
      {
        controller.Target();
      }
      Finish();
    }
  }

  /// <summary>
  /// A true result from Target ends the action. A missing controller ends it at once so the state
  /// does not stall.
  /// </summary>
  public override void OnUpdate()
  {
    if (controller != null)
    {
      if (controller.Target())
      {
        Finish();
      }
    }
    else
    {
      Finish();
    }
  }

  public override void OnExit()
  {
    // Clearing the cached controller on exit means each entry into the state looks the component
    // up again.
    controller = null;
  }
}

[ActionCategory("RealmCharacter")]
[Tooltip("Call Run() on a RealmCharacterController every frame")]
public class OnCharacterRunning : FsmStateAction
{
  private RealmCharacterController controller;

  public override void OnEnter()
  {
    // Only caches the controller; the first Run call happens in OnUpdate.
    controller = Owner.GetComponent<RealmCharacterController>();
  }

  public override void OnUpdate()
  {
    if (controller != null)
    {
      // Run returning true ends the action, while false keeps it running on the next frame.
      if (controller.Run())
      {
        Finish();
      }
    }
    else
    {
      Finish();
    }
  }

  public override void OnExit()
  {
    controller = null;
  }
}

[ActionCategory("RealmCharacter")]
[Tooltip("Call Attack() on a RealmCharacterController")]
public class OnCharacterAttacking : FsmStateAction
{
  private RealmCharacterController controller;

  public override void OnEnter()
  {
    controller = Owner.GetComponent<RealmCharacterController>();
  }

  public override void OnUpdate()
  {
    // Attack is called again each frame until it returns true.
    if (controller != null)
    {
      if (controller.Attack())
      {
        Finish();
      }
    }
    else
    {
      Finish();
    }
  }

  public override void OnExit()
  {
    controller = null;
  }
}

[ActionCategory("RealmCharacter")]
[Tooltip("Call Enter() on a RealmCharacterController")]
public class OnCharacterEntering : FsmStateAction
{
  public override void OnEnter()
  {
    RealmCharacterController controller = Owner.GetComponent<RealmCharacterController>();
    if (controller != null)
    {
      controller.Enter();
    }
    Finish();
  }
}

[ActionCategory("RealmCharacter")]
[Tooltip("Call Return() on a RealmCharacterController")]
public class OnCharacterReturning : FsmStateAction
{
  public override void OnEnter()
  {
    RealmCharacterController controller = Owner.GetComponent<RealmCharacterController>();
    if (controller != null)
    {
      controller.Return();
    }
    Finish();
  }
}

[ActionCategory("RealmCharacter")]
[Tooltip("Call OnEntered() on a RealmCharacterController")]
public class OnCharacterEntered : FsmStateAction
{
  public override void OnEnter()
  {
    RealmCharacterController controller = Owner.GetComponent<RealmCharacterController>();
    if (controller != null)
    {
      controller.OnEntered();
    }
    Finish();
  }
}
