using System;
using UnityEngine;
using JALMELIO.Utility;

/// <summary>
/// Component that is pre-populated with a collection of PoolableObjects that are reused as needed
/// to reduce instantiation/destruction costs.
/// </summary>
public class AssetPool : BaseObjectPool
{
  /// <summary>
  /// The channel and name are resolved together into the path of the asset that fills the pool.
  /// </summary>
  public AssetChannel assetChannel;
  public string assetName;

  protected override void OnAwake()
  {
    string assetPath = AssetStore.GetAssetName(assetChannel, assetName);

    // The assignment inside the condition only runs when the path is non-empty, so poolableObject
    // is left untouched when there is no path.
    if (string.IsNullOrEmpty(assetPath)
      || (poolableObject = AssetStore.Instance.GetAsset<BasePoolableObject>(this, assetPath)) == null)
    {
      // Poolable object wasn't given to us by asset store.
      // Stop trying to grow, as depleting this pool SHOULD NOT result in failures.
      grows = false;
      // base.OnAwake() is skipped on failure, so the pool is left empty.
      Logging.LogError("Object Pool: Poolable object not found at path {0} (Try adding the BasePoolableObject component to object.)", assetPath);
      return;
    }

    base.OnAwake();
  }

  protected override void OnDestroy()
  {
    // Releases the assets queried under this pool as owner, so the store stops holding them for a
    // pool that is gone.
    AssetStore.Instance.ClearQueriedAssets(this);
    base.OnDestroy();
  }
}
