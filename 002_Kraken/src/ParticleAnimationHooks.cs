using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lets animation events drive particle systems: the systems added here are played, stopped or
/// made to emit by the events of the animation on this object.
/// </summary>
public class ParticleAnimationHooks : MonoBehaviour
{
    private readonly List<ParticleSystem> particles = new List<ParticleSystem>();

    public void AddParticles(ParticleSystem system)
    {
        if (system != null && !particles.Contains(system))
        {
            particles.Add(system);
        }
    }

    /// <summary>
    /// Animation event: plays the system named, or all of them for an empty name.
    /// </summary>
    public void PlayParticles(string systemName)
    {
        foreach (ParticleSystem system in Named(systemName))
        {
            system.Play();
        }
    }

    /// <summary>
    /// Animation event: stops the system named, or all of them for an empty name.
    /// </summary>
    public void StopParticles(string systemName)
    {
        foreach (ParticleSystem system in Named(systemName))
        {
            system.Stop();
        }
    }

    private IEnumerable<ParticleSystem> Named(string systemName)
    {
        particles.RemoveAll(system => system == null);
        foreach (ParticleSystem system in particles)
        {
            if (string.IsNullOrEmpty(systemName) || system.gameObject.name == systemName)
            {
                yield return system;
            }
        }
    }
}
