using UnityEngine;

/// <summary>
/// Plays, stops and clears every particle system of an effect at once, and spawns one-off effects
/// that destroy themselves once played.
/// </summary>
public class ParticleSystemWrapper : MonoBehaviour
{
    /// <summary>
    /// Seconds a spawned effect lives when its systems give no duration.
    /// </summary>
    public float lifetime = 2f;

    private ParticleSystem[] Systems(bool withChildren)
    {
        return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : GetComponents<ParticleSystem>();
    }

    public void Play(bool withChildren)
    {
        foreach (ParticleSystem system in Systems(withChildren))
        {
            system.Play(false);
        }
    }

    public void Stop(bool withChildren)
    {
        foreach (ParticleSystem system in Systems(withChildren))
        {
            system.Stop(false);
        }
    }

    public void Clear(bool withChildren)
    {
        foreach (ParticleSystem system in Systems(withChildren))
        {
            system.Clear(false);
        }
    }

    /// <summary>
    /// Spawns the effect under parent, at the renderer's spot when one is given, after the delay;
    /// it plays once and is destroyed afterwards.
    /// </summary>
    public static void SpawnAndPlay(GameObject prefab, Transform parent, Renderer at, float delay)
    {
        if (prefab == null)
        {
            return;
        }
        GameObject effect = Instantiate(prefab, parent, false);
        if (at != null)
        {
            effect.transform.position = at.transform.position;
        }
        ParticleSystemWrapper wrapper = effect.GetComponent<ParticleSystemWrapper>();
        if (wrapper == null)
        {
            wrapper = effect.AddComponent<ParticleSystemWrapper>();
        }
        wrapper.Invoke("PlayOnce", Mathf.Max(0f, delay));
    }

    private void PlayOnce()
    {
        Play(true);
        Destroy(gameObject, lifetime);
    }
}
