/*
 * Singleton that holds the UI, equipment and color asset containers so other code can reach them
 * through one instance.
 */
using UnityEngine;

public class AssetContainerController : SingletonBehaviour<AssetContainerController>
{
  public UIAssetContainer uiAsset;
  public EquipmentAssetContainer equipmentAsset;
  public ColorAssetContainer colorAsset;
}
