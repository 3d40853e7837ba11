/*
 * On each enable, sizes and places this RectTransform to cover the whole current realm map,
 * anchored at the camera controller's offset.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class RealmContentFitter : MonoBehaviour
{
    void OnEnable()
    {
        RectTransform rt = this.transform as RectTransform;

        RealmCameraController rcc = SingletonBehaviour<RealmController>.Instance.cameraController;
        RealmMap currentMap = Singleton<RealmStore>.Instance.currentWorldMap;

        // The map's tile counts are scaled by TILE_SIZE to get world units.
        Vector2 mapSize = new Vector2(currentMap.width*RealmLayoutTileController.TILE_SIZE, currentMap.height*RealmLayoutTileController.TILE_SIZE);
        
        // A bottom-left pivot makes the position the map's corner, so the rect grows from there.
        rt.pivot = Vector2.zero;
        rt.position = rcc.offset;
        rt.sizeDelta = mapSize;
    }
}
