/*
 * Shows one troop in a pooled carousel item: Load sets the lock overlay, places backdrop prefabs
 * and requests the troop model asynchronously, and Unload destroys what was created and releases
 * the queried assets. The troop callback checks loadVersion, which Unload increments, so a model
 * that arrives after Unload is destroyed instead of attached. IsHealing and IsTraining switch
 * particle effects and the training animation. IsTraining calls troopController directly, so it
 * expects the model to have been attached, which OnLoaded signals.
 */
using UnityEngine;
using JALMELIO.UI;
using System;
using JALMELIO;
using System.Collections.Generic;
using JALMELIO.Extension;

public class TroopScrollViewItem : PoolableObject
{
    [HideInInspector]
    public Troop troop;
    
    public GameObject healingParticlesPrefab;
    public GameObject flareParticlesPrefab;
    public Transform troopOrigin;
    public Transform showcaseOrigin;
    public Transform fxOrigin;
    public SpriteRenderer lockRenderer;
    
    [HideInInspector]
    public CityTroopController troopController;

    [HideInInspector]
    public Action<TroopScrollViewItem> OnLoaded;
    
    private bool isLoaded;
    private bool isHealing;
    private bool isTraining;
    /// <summary>
    /// Load copies this value before requesting the troop; a mismatch when the callback runs means
    /// Unload ran in between.
    /// </summary>
    private int loadVersion;

    /// <summary>
    /// Backdrop instances from LoadShowcase, destroyed and cleared by Unload.
    /// </summary>
    private readonly List<GameObject> showcases = new List<GameObject>();
    /// <summary>
    /// Only healing effects are kept here; flare instances are not added, so UnloadFx does not
    /// destroy them.
    /// </summary>
    private readonly List<GameObject> fxInstances = new List<GameObject>();

    public void Load(int index, int total, UsageType usageType, bool locked = false)
    {
        // Enable or disable the lock overlay
        this.lockRenderer.enabled = locked;
        
        // The body runs once per Unload cycle; later calls only update the lock overlay.
        if (!isLoaded)
        {
            #region Load Troops

            string unitBundleName;
            string showcasePrefix;
            
            switch (usageType)
            {
                case UsageType.Hospital:
                
                    unitBundleName = "injured_ui";
                    showcasePrefix = "HospitalCarousel";
                
                    break;
                
                default:
                    
                    unitBundleName = "ui";
                    showcasePrefix = "TrainingPitCarousel";
                
                    break;
            }
            
            // Backdrop variants cycle 1 to 4 by index: index 0 gives 1, index 5 gives 2.
            LoadShowcase(index % 4 + 1, Vector3.zero, showcasePrefix);

            bool isFirst = index == 0;
            bool isLast = index == total - 1;

            // The first item gets two extra variant-1 backdrops one and two panel widths to the
            // left, and the last gets two variant-4 backdrops to the right; with total 1 the item
            // is both and gets all four.
            if (isFirst == true || isLast == true)
            {
                var panelRectTransform = transform as RectTransform;

                if (isFirst == true)
                {
                    this.LoadShowcase(1, Vector3.left * panelRectTransform.rect.width, showcasePrefix);
                    this.LoadShowcase(1, Vector3.left * panelRectTransform.rect.width * 2, showcasePrefix);
                }

                if (isLast == true)
                {
                    this.LoadShowcase(4, Vector3.right * panelRectTransform.rect.width, showcasePrefix);
                    this.LoadShowcase(4, Vector3.right * panelRectTransform.rect.width * 2, showcasePrefix);
                }
            }

            // Captured by the closure so the callback compares against the version at request
            // time, not the current one.
            var version = loadVersion;
            CityTroopController.ConstuctFromBundleAsync(this.troop.id, unitBundleName, (controller) =>
            {
                // A stale result is destroyed here and never reaches troopController or OnLoaded.
                if (version != loadVersion)
                {
                    if (controller != null)
                    {
                        Destroy(controller.gameObject);
                    }
                    return;
                }

                if (controller != null)
                {
                    // Change parent to match with view
                    var controllerTransform = controller.transform;
                    controllerTransform.SnapTo(base.transform, this.troopOrigin);
                
                    // Troop is now loaded
                    this.troopController = controller;
				
                    // Perform grayscale on the unit
                    var uiMaterialRenderer = controller.GetComponent<UIMaterialRenderer>();

                    // Uses the locked argument of the Load call that made the request: locked
                    // gives full grayscale and a 0.75 overlay.
                    var grayscaleAmount = locked == true ? 1f : 0f;
                    var overlayAmount = locked == true ? 0.75f : 0f;
                
                    uiMaterialRenderer.SetGrayscaleAmount(grayscaleAmount);
                    uiMaterialRenderer.SetOverlayAmount(overlayAmount);
                
                    // Play healing animation if needed
                    if (isHealing == true)
                    {
                        // If IsHealing was set before the model arrived, the setter's
                        // PlayHealingFx returned early with no controller, so the effect starts
                        // here.
                        PlayHealingFx();
                    }

                    if (this.OnLoaded != null)
                    {
                        this.OnLoaded(this);
                    }
                }
            });
                

            // Set right after the request, before the callback, so an IsHealing change in between
            // tries to play at once and the callback plays it again once the model exists.
            isLoaded = true;

            #endregion
        }
    }

    private void LoadShowcase(int index, Vector3 offset, string assetName)
    {
        // For example "HospitalCarousel" with index 3 gives "HospitalCarousel3".
        var overrideName = string.Format("{0}{1}", assetName, index);

        var assetFilename = AssetStore.GetAssetName(AssetChannel.UI, overrideName);
        // This item is passed as the owner, the same one Unload later passes to
        // ClearQueriedAssets.
        AssetStore.Instance.GetAssetAsync<GameObject>(this, assetFilename, (prefab) =>
        {
            if (prefab != null)
            {
                var showcase = Instantiate(prefab);
                showcase.transform.SnapTo(transform, showcaseOrigin);
                // The offset is added after snapping, so it is relative to showcaseOrigin in the
                // parent's local space.
                showcase.transform.localPosition += offset;
                
                showcases.Add(showcase);
            }
        });
    }

    public void Unload()
    {
        // Purging showcases
        foreach(var showcase in showcases)
        {
            Destroy(showcase);
        }
        showcases.Clear();
        
        // Destroy troop instance
        if(troopController != null)
        {
            Destroy(troopController.gameObject);
        }
        
        // Unload resources
        AssetStore.Instance.ClearQueriedAssets(this);
        UnloadFx();
        
        // Reset flags
        isTraining = false;
        isHealing = false;
        isLoaded = false;
        // Makes any troop callback still pending discard its result.
        loadVersion++;
    }

    public bool IsLoaded
    {
        get { return isLoaded; }
    }
    
    public bool IsHealing
    {
        get { return isHealing; }
        // Setting false clears healing effects and plays a flare only when it was healing; setting
        // true from false restarts the effect if loaded; setting true again does nothing.
        set
        {
            if (value == false)
            {
                UnloadFx();
                
                // Play the flare if it was previously healing
                if (isHealing == true)
                {
                    PlayFlareFx();
                }
            }
            else if (value == true && isHealing == false)
            {
                UnloadFx();
                
                if (isLoaded == true)
                {
                    PlayHealingFx();
                }
            }
            
            isHealing = value;
        }
    }
    
    public bool IsTraining
    {
        get { return isTraining; }
        set
        {
            // Sets the animation state on every set, even when the value is unchanged; a flare
            // plays only on a true-to-false change.
            troopController.SetTrainingAnimationState(value);

            if (isTraining == true && value == false)
            {
                PlayFlareFx();
            }

            isTraining = value;
        }
    }
    
    /// <summary>
    /// Emits healing particles from the troop's skinned mesh; it does nothing without a controller
    /// or when the renderer is not a SkinnedMeshRenderer.
    /// </summary>
    public void PlayHealingFx()
    {
        if(troopController == null)
        {
            return;
        }
        
        var mesh = troopController.meshRenderer as SkinnedMeshRenderer;
        if(mesh == null)
        {
            return;
        }

        var instance = LoadFx(healingParticlesPrefab, true);
        
        var ps = instance.GetComponent<ParticleSystem>();
        
        var shape = ps.shape;
        shape.skinnedMeshRenderer = mesh;
        
        ps.Play();
	}

    public void PlayFlareFx()
    {
        LoadFx(flareParticlesPrefab, false);
    }

    /// <summary>
    /// Places a new effect at fxOrigin; only cached instances are later removed by UnloadFx.
    /// </summary>
    private GameObject LoadFx(GameObject fxPrefab, bool cache)
    {
        var instance = Instantiate(fxPrefab);
        instance.transform.SnapTo(transform, fxOrigin);
        
        if(cache == true)
        {
            fxInstances.Add(instance);
        }
        
        return instance;
    }
    
    private void UnloadFx()
    {
        foreach (var fx in fxInstances)
        {
            Destroy(fx);
        }
        fxInstances.Clear();
    }

    public enum UsageType
    {
        /// <summary>
        /// Training has no case of its own and uses the default bundle and backdrop names.
        /// </summary>
        Training,
        Hospital
    }
}
