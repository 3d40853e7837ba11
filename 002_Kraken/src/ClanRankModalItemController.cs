/*
 * Draws one rank-picker row: the rank name, with " (Current)" added for the current rank, the
 * icon, the text colour, and which check mark or lock icon is visible. The text colour takes the
 * first case that matches: selected, then current, then locked, then plain white. The poolable
 * component is looked up once and cached. The pool lifecycle callbacks do nothing.
 */
using UnityEngine;
using Tacticsoft;
using UnityEngine.UI;
using TMPro;

public class ClanRankModalItemController : MonoBehaviour, IPoolableLifecycleListener {

    public TextMeshProUGUI rankName;
    public Image rankIcon;
	public GameObject checkMarkContainer;
    public Image newSelectionCheckMark;
    public Image currentSelectionCheckMark;
    public Image lockedIcon;

	public TMP_ColorGradient onSelectedColorGradient;

    private BasePoolableObject _poolableComponent;
    public BasePoolableObject poolableComponent {
        get {
            // The component lookup runs only on the first access; after that the cached reference
            // is returned.
            if(_poolableComponent == null) {
                _poolableComponent = gameObject.GetComponent<BasePoolableObject>();
            }
            return _poolableComponent;
        }
    }

    private Role role;

	public void Setup(Role role, RoleInfo roleInfo, bool current, bool selected, bool locked) {

        this.role = role;

        rankName.text = roleInfo.name + (current ? " (Current)" : string.Empty);
		rankIcon.sprite = roleInfo.icon;
        
        // A row that is both selected and current takes the gradient. Its current check mark is
        // also hidden further down.
        if (selected)
        {
            rankName.color = Color.white; // We MUST explicitly set this, becuase preset style adopts it
            rankName.colorGradientPreset = onSelectedColorGradient;
        }
        else if(current)
        {
            rankName.color = SingletonBehaviour<AssetContainerController>.Instance.colorAsset.textCurrentRank;
            // The gradient preset is cleared on every non-selected path, so a gradient from an
            // earlier Setup call is not kept.
            rankName.colorGradientPreset = null;

        }
        else if(locked)
        {
            rankName.color = SingletonBehaviour<AssetContainerController>.Instance.colorAsset.textOther;
            rankName.colorGradientPreset = null;
        }
        else
        {
            rankName.color = Color.white;
            rankName.colorGradientPreset = null;
        }

        // Example: if not current and locked, the check container hides and the lock icon shows.
        // If current and locked, the container shows and the lock hides.
        checkMarkContainer.gameObject.SetActive(current || !locked);
        lockedIcon.gameObject.SetActive(!current && locked);
        newSelectionCheckMark.gameObject.SetActive(selected);
        currentSelectionCheckMark.gameObject.SetActive(current && !selected);
    }

	#region IPoolableLifecycleListener

	public void OnInitialized() {
        
	}

	public void OnGrantedFromPool() {
        
	}

    public void OnReturnToPool() {

    }

	#endregion

}
