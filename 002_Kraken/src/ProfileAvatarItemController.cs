/*
 * Renders one pooled avatar cell: its asynchronously loaded icon and a selected state. Setup
 * clears the cell's pending asset queries through OnReturnToPool before starting a new load, so a
 * cell reused from the pool does not receive a sprite meant for an earlier avatar.
 */
using UnityEngine.UI;
using UnityEngine;
using JALMELIO;
using JALMELIO.Utility;
using TMPro;

public class ProfileAvatarItemController : MonoBehaviour, IPoolableLifecycleListener {

	BasePoolableObject _poolableComponent;
	/// <summary>
	/// The component is looked up lazily on first access and cached afterwards.
	/// </summary>
	public BasePoolableObject poolableComponent {
		get {
			if (_poolableComponent == null) {
				_poolableComponent = gameObject.GetComponent<BasePoolableObject>();
			}
			return _poolableComponent;
		}
	}

	AssetStore assetStore {
		get { return AssetStore.Instance; }
	}
		
	public Image avatarIcon;
	public Image selectedIcon;
	public Material darkenedMaterial;

	AvatarCounterUnit avatarItem;
	bool selected;

	public void Setup(AvatarCounterUnit avatarItem, bool selected) {
		OnReturnToPool();
		this.selected = selected;
		this.avatarItem = avatarItem;

		assetStore.GetItemAssetAsync(this, avatarItem, (sprite) => {
			avatarIcon.sprite = sprite;
		}, "Default_Avatar");

		UpdateSelection();
	}

	void UpdateSelection () {
		selectedIcon.gameObject.SetActive(selected);
		// The selected cell is shown with the darkened material. A null material returns the image
		// to its default.
		Material newMaterial = selected ? darkenedMaterial : null;
		avatarIcon.material = newMaterial;
	}

	public void OnInitialized() {}
	public void OnGrantedFromPool() {}
	public void OnReturnToPool() {
		assetStore.ClearQueriedAssets(this);
	}
}
