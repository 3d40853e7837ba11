using UnityEngine;

/// <summary>
/// Floating resource feedback over a producing building: each accumulation emits as many
/// particles as whole resources were made (a tap's burst or passive production) and counts them.
/// A darkened accumulator (the city dimmed behind a menu) shows dimmed particles.
/// </summary>
public class AccumulationController : MonoBehaviour
{
    public ParticleSystem tapParticles;
    public ParticleSystem passiveParticles;
    public float darkenedAlpha = 0.35f;

    public bool darkened { get; private set; }

    /// <summary>
    /// Resources shown so far, tapped and passive.
    /// </summary>
    public long accumulated { get; private set; }

    public void Accumulate(int amount, bool tapped)
    {
        if (amount <= 0)
        {
            return;
        }
        accumulated += amount;
        ParticleSystem particles = tapped && tapParticles != null ? tapParticles : passiveParticles;
        if (particles != null)
        {
            particles.Emit(amount);
        }
    }

    public void SetDarkened(bool darkened)
    {
        this.darkened = darkened;
        foreach (Renderer renderer in GetComponentsInChildren<Renderer>(true))
        {
            if (renderer.sharedMaterial != null && renderer.sharedMaterial.HasProperty("_Color"))
            {
                Color color = renderer.sharedMaterial.color;
                color.a = darkened ? darkenedAlpha : 1f;
                renderer.sharedMaterial.color = color;
            }
        }
    }
}
