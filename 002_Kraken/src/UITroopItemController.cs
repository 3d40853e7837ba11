using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Troop slot of the march setup: shows the icon of the troop kind put in the slot, or nothing.
/// </summary>
public class UITroopItemController : MonoBehaviour
{
    public Image icon;

    private ShaderSwapMap shaderSwapMap;
    private Troop _troop;

    public Troop troop
    {
        get { return _troop; }
        set
        {
            if (_troop == value)
            {
                return;
            }
            _troop = value;
            AssetStore.Instance.ClearQueriedAssets(this);
            if (icon != null)
            {
                icon.sprite = null;
                icon.gameObject.SetActive(_troop != null);
            }
            if (_troop != null)
            {
                AssetStore.Instance.GetTroopIconAssetAsync(this, _troop.id, 1, OnIconLoaded);
            }
        }
    }

    /// <summary>
    /// The shader swaps applied to the troop model shown in the slot.
    /// </summary>
    public void Setup(ShaderSwapMap shaderSwapMap)
    {
        this.shaderSwapMap = shaderSwapMap;
        troop = null;
        if (icon != null)
        {
            icon.gameObject.SetActive(false);
        }
    }

    private void OnIconLoaded(Sprite sprite)
    {
        if (icon != null && _troop != null)
        {
            icon.sprite = sprite;
        }
    }

    private void OnDestroy()
    {
        if (AssetStore.Instance != null)
        {
            AssetStore.Instance.ClearQueriedAssets(this);
        }
    }
}
