using System;
using UnityEngine;

/// <summary>
/// Egg hatching animation of the dragon spire: when the animation ends (its animation event, or
/// after hatchDuration at the latest) the callback given at setup runs once.
/// </summary>
public class DragonHatchAnimationController : MonoBehaviour
{
    public float hatchDuration = 3f;

    private Action onComplete;

    public void Setup(Action onComplete)
    {
        this.onComplete = onComplete;
        CancelInvoke("OnHatchAnimationComplete");
        Invoke("OnHatchAnimationComplete", hatchDuration);
    }

    /// <summary>
    /// Called by the hatch animation's last event.
    /// </summary>
    public void OnHatchAnimationComplete()
    {
        CancelInvoke("OnHatchAnimationComplete");
        Action callback = onComplete;
        onComplete = null;
        if (callback != null)
        {
            callback();
        }
    }
}
