/*
 * Base component for animated scene characters. It finds a renderer and keeps that renderer's
 * material registered with the city vignette controller while the object is enabled. It also
 * toggles visibility and fires animator triggers either at once or after a delay. The two static
 * ConstructFromBundleAsync overloads resolve an asset name through AssetStore, load a template
 * asynchronously, instantiate a copy, stamp displayedAsset with the requested name, and pass the
 * instance, or null on failure, to the callback. The first overload creates its own
 * ActorReferenceHolder as the owner of the load and reparents it under the new actor.
 */
using UnityEngine;
using System.Collections;

public class Actor : MonoBehaviour
{
    /// <summary>
    /// Name of the asset the actor shows; the construction methods set it, and subclasses may
    /// overwrite it.
    /// </summary>
    [HideInInspector]
    public string displayedAsset;

    public Animator animator;
    public PlayMakerFSM behaviour;

    public Renderer meshRenderer;
    public Material renderingMaterial;

    /// <summary>
    /// Does nothing when no renderer was found, so callers need no null check.
    /// </summary>
    public void SetVisible(bool visible)
    {
        if (meshRenderer != null)
        {
            meshRenderer.enabled = visible;
        }
    }

    protected virtual void Awake()
    {
        // Falls back to the first SkinnedMeshRenderer in the hierarchy when none was assigned in
        // the inspector.
        if (meshRenderer == null)
        {
            meshRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
        }

        // Cached so that OnEnable and OnDisable add and remove the same material reference.
        renderingMaterial = meshRenderer.material;
    }

    protected virtual void OnEnable()
    {
        // Registration is skipped when no CityLayoutController instance exists.
        if (SingletonBehaviour<CityLayoutController>.Instance != null)
        {
            SingletonBehaviour<CityLayoutController>.Instance.vignetteController.AddVignetteMaterial(renderingMaterial);
        }
    }

    protected virtual void OnDisable()
    {
        if (SingletonBehaviour<CityLayoutController>.Instance != null)
        {
            SingletonBehaviour<CityLayoutController>.Instance.vignetteController.RemoveVignetteMaterial(renderingMaterial);
        }
    }

    public void SetAnimationTrigger(string triggerName)
    {
        SetAnimationTrigger(triggerName, 0);
    }

    public void SetAnimationTrigger(string triggerName, float delay)
    {
        // A delay of zero or less fires the trigger at once; a positive delay runs a coroutine,
        // which Unity halts if the GameObject is deactivated before it ends.
        if (delay > 0)
        {
            StartCoroutine(SetAnimationTriggerAfterDelay(triggerName, delay));
        }
        else
        {
            animator.SetTrigger(triggerName);
        }
    }

    private IEnumerator SetAnimationTriggerAfterDelay(string triggerName, float delay)
    {
        yield return new WaitForSeconds(delay);
        animator.SetTrigger(triggerName);
    }

    public static void ConstructFromBundleAsync<T>(AssetChannel assetChannel, string assetName, System.Action<T> callback) where T : Actor
    {
        string actorName = AssetStore.GetAssetName(assetChannel, assetName, null, null);

        // A fresh empty GameObject carries the reference holder that owns this asset query.
        GameObject parent = new GameObject();
        var referenceHolder = parent.AddComponent<ActorReferenceHolder>();

        AssetStore.Instance.GetAssetAsync<T>(referenceHolder, actorName, (T actorTemplate) =>
        {
            T result = null;

            if (actorTemplate != null)
            {
                result = Object.Instantiate<T>(actorTemplate);
                result.displayedAsset = assetName;
                // Parenting the holder under the actor ties its lifetime to the actor: destroying
                // the actor destroys the holder, and the holder's OnDestroy clears the queried
                // assets.
                referenceHolder.transform.SetParent(result.transform);
            }
            else
            {
                // On failure the holder is destroyed right away, which releases the query; the
                // callback still runs, with null.
                Object.Destroy(referenceHolder.gameObject);
                Debug.LogError(string.Format("Failed to load actor with asset name {0}", assetName));
            }

            if (callback != null)
            {
                callback(result);
            }
        });
    }

    /// <summary>
    /// Unlike the overload above, the caller object owns the asset query, so releasing it is up to
    /// the caller; majorState is also passed to the name lookup.
    /// </summary>
    public static void ConstructFromBundleAsync<T>(Object caller, AssetChannel assetChannel, string assetName, string majorState, System.Action<T> callback) where T : Actor
    {
        string actorName = AssetStore.GetAssetName(assetChannel, assetName, majorState, null);

        AssetStore.Instance.GetAssetAsync<T>(caller, actorName, (T actorTemplate) =>
        {
            T result = null;

            if (actorTemplate != null)
            {
                result = Object.Instantiate<T>(actorTemplate);
                result.displayedAsset = assetName;
            }
            else
            {
                Debug.LogError(string.Format("Failed to load actor with asset name {0}", assetName));
            }

            if (callback != null)
            {
                callback(result);
            }
        });
    }
}
