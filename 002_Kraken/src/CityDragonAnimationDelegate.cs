/*
 * Forwards attack start and end signals to the assigned CityDragonController, which plays or stops
 * the breath and area particles; nothing happens when no controller is set.
 */
using UnityEngine;

public class CityDragonAnimationDelegate : MonoBehaviour
{
    public CityDragonController controller;

    public void OnAttackStartAnimationFrame()
    {
        if (controller)
        {
            controller.PlayBreathParticles();
            controller.PlayAoeParticles();
        }
    }

    public void OnAttackEndAnimationFrame()
    {
        if (controller)
        {
            controller.StopBreathParticles();
            controller.StopAeoParticles();
        }
    }
}
