/*
 * Actor subclass for a troop model. Static helpers turn a troop id into an asset name through the
 * tech tree and load it from the troop asset channel. Instance methods fire one-shot combat
 * callbacks, set up materials for the UI projection camera, and drive the combat and training
 * animations.
 */
using System;
using UnityEngine;

public class CityTroopController : Actor
{
    private const string FIGHTING_ANIMATION_TRIGGER = "fighting";
    private const string LOSS_ANIMATION_TRIGGER = "loss";
    private const string WIN_ANIMATION_TRIGGER = "win";
    private const string TRAINING_ANIMATION_TRIGGER = "training";

    public Action onCombatSuccess;
    public Action onCombatFailure;

    /// <summary>
    /// The callback is cleared after firing, so each assignment runs at most once; a null callback
    /// is skipped.
    /// </summary>
    public void CallCombatSuccessCB()
    {
        callAction(onCombatSuccess);
        onCombatSuccess = null;
    }

    public void CallCombatFailureCB()
    {
        callAction(onCombatFailure);
        onCombatFailure = null;
    }

    private static void callAction(Action callback)
    {
        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// Reads the stats stored under key 1 and falls back to "TroopGoblin" if either lookup fails;
    /// displayedAsset itself may be empty.
    /// </summary>
    public static string GetDisplayedAsset(int troopId)
    {
        Troop troop = null;
        TroopStats troopStats = null;
        var assetName = "TroopGoblin";

        if (Singleton<TechTreeStore>.Instance.techTree.troops.TryGetValue(troopId, out troop) &&
            troop.stats.TryGetValue(1, out troopStats))
        {
            assetName = troopStats.displayedAsset;
        }
        return assetName;
    }

    public static void ConstuctFromBundleAsync(int troopId, Action<CityTroopController> callback)
    {
        var assetName = GetDisplayedAsset(troopId);

        // A null or empty name calls back with null right away, without loading anything.
        if (string.IsNullOrEmpty(assetName))
        {
            // failed to find asset, return null
            callback(null);
        }
        else
        {
            ConstructFromBundleAsync(AssetChannel.Troop, assetName, callback);
        }
    }

    // prefix can be null/empty to ignore.
    public static void ConstuctFromBundleAsync(int troopId, string prefix, Action<CityTroopController> callback)
    {
        var assetName = GetDisplayedAsset(troopId);

        if (string.IsNullOrEmpty(assetName))
        {
            // failed to find asset, return null
            callback(null);
        }
        else
        {
            // A prefix is appended after an underscore, so asset A with prefix B loads key "A_B".
            string assetKey = string.IsNullOrEmpty(prefix) ? assetName : string.Format("{0}_{1}", assetName, prefix);
            ConstructFromBundleAsync(AssetChannel.Troop, assetKey, callback);
        }
    }

    // All troop assets can use this method to setup their materials and 
    // their projection matrix and ambient color can match with battle scene UI camera.
    public void SetupMaterialForUICamera(Vector3 projectionTarget, Color ambientLight)
    {
        // Renderer.materials gives each renderer its own material instances, so shared materials
        // are left unchanged.
        var renderers = GetComponentsInChildren<Renderer>();

        for (int rendererIndex = 0; rendererIndex < renderers.Length; ++rendererIndex)
        {
            SingletonBehaviour<UIProjectionCameraController>.Instance.SetupProjectionMatrixForMaterials(
                renderers[rendererIndex].materials,
                projectionTarget,
                ambientLight);
        }
    }

    public void TriggerCombatAnimation()
    {
        SetAnimationTrigger(FIGHTING_ANIMATION_TRIGGER);
    }

    public void TriggerVictoryAnimation()
    {
        SetAnimationTrigger(WIN_ANIMATION_TRIGGER, 0.3f);
    }

    public void TriggerDefeatAnimation()
    {
        // Each troop draws its own value in [0, 0.25), unlike the fixed 0.3 used for victory.
        SetAnimationTrigger(LOSS_ANIMATION_TRIGGER, UnityEngine.Random.Range(0f, 0.25f));
    }

    public void SetTrainingAnimationState(bool state)
    {
        // Training is an animator bool, so it stays on until this is called with false.
        animator.SetBool(TRAINING_ANIMATION_TRIGGER, state);
    }
}
