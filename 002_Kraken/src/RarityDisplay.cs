/*
 * Fills its transform with one rarity legend item per configured rarity color when it wakes.
 */
using UnityEngine;
using UnityEngine.UI;

public class RarityDisplay : MonoBehaviour
{
    public GameObject rarityDisplayPrefab;

    void Awake()
    {
        // Rarities are numbered from 1, so five configured colors give items for rarities 1 to 5.
        for (int i = 1; i <= SingletonBehaviour<AssetContainerController>.Instance.equipmentAsset.rarityColors.Length; i++)
        {
            GameObject rarityDisplayObj = Instantiate(rarityDisplayPrefab, transform, false) as GameObject;

            RarityDisplayItem rarityDisplayItem = rarityDisplayObj.GetComponent<RarityDisplayItem>();
            rarityDisplayItem.Setup(i);
        }
    }
}
