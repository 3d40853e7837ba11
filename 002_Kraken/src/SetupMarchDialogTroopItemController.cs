/*
 * A table row in march setup for one troop type. It shows the troop icon, one stat (load or
 * attack) styled as buffed or plain, and a slider for how many troops to send. The slider is
 * bounded by the troop count in the city and by the parent's remaining march capacity. Each slider
 * change goes to the parent through UpdateSelectedTroop, and while a tutorial runs it adds or
 * removes a max-selection trigger. StoreForReuse releases tutorial bindings, the trigger and
 * queried assets before the cell is reused.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Tacticsoft;
using JALMELIO.UI;

public class SetupMarchDialogTroopItemController : TableViewCell, ISliderMenuActionSource
{
    [Header("Troop Display")]
    public Image troopIcon;
    public Image buffIcon;
    public Image statIcon;
    public TMP_Text nameCountText;
    public TMP_Text statText;

    [Header("Attribute Icons")]
    public Sprite attackIcon;
    public Sprite loadIcon;

    [Header("Slider")]
    public CustomSliderView sliderMenu;

    [Header("Tutorial")]
    public TutorialUIItem tutorialItem;
    public TutorialUIItem tutorialSlider;
    public TutorialUIItem tutorialPlus;
    public TutorialUIItem tutorialMinus;

    private SetupMarchDialogController parent;
    private Troop troop;
    /// <summary>
    /// Set only during Setup, so values placed by code are not reported to the parent as user
    /// input.
    /// </summary>
    private bool forcedUpdated;

    private ulong remainingMarchCap
    {
        get
        {
            return parent.GetRemainingMarchCap(troop);
        }
    }

    private IntTutorialTrigger _troopTrigger;
    /// <summary>
    /// Created on first read with the id of the current troop; StoreForReuse clears it so a reused
    /// cell builds a new trigger for its new troop.
    /// </summary>
    protected TutorialTrigger troopTrigger
    {
        get
        {
            if(_troopTrigger == null)
            {
                _troopTrigger = new IntTutorialTrigger();
                _troopTrigger.triggerType = TutorialTrigger.TriggerType.TROOP_SELECTION_MAX_TRIGGER;
                _troopTrigger.intParameter = troop.id;
            }
            return _troopTrigger;
        }
    }

    private AssetStore assetStore
    {
        get
        {
            return AssetStore.Instance;
        }
    }

    private ColorAssetContainer colorAsset
    {
        get
        {
            return SingletonBehaviour<AssetContainerController>.Instance.colorAsset;
        }
    }

    public override void StoreForReuse()
    {
        if (TutorialController.RunningInstance != null)
        {
            SingletonBehaviour<TutorialController>.Instance.RemoveTrigger(troopTrigger);
            tutorialItem.Clean();
            tutorialSlider.Clean();
            tutorialPlus.Clean();
            tutorialMinus.Clean();
        }

        _troopTrigger = null;
        AssetStore.Instance.ClearQueriedAssets(this);
        base.StoreForReuse();
    }

    public void Setup(SetupMarchDialogController parent, Troop troop, ulong count, AttributeType attribute, AttributeContext context, int biome)
    {
        this.parent = parent;
        this.troop = troop;
        sliderMenu.SetActionSource(this);

        assetStore.GetTroopIconAssetAsync(this, troop.id, 1, (Sprite sprite) =>
        {
            // The icon loads asynchronously, so the callback checks that this cell still exists
            // and still shows the same troop before it sets the sprite.
            if (this && troop.id == this.troop.id) troopIcon.sprite = sprite;
        });
        FontMaterialAssetContainer fontAssets = assetStore.GetFontMaterials(this);

        TroopStats troopStats = TroopService.GetTroopStats(troop);
        // LOAD uses the load icon, and every other attribute uses the attack icon.
        statIcon.sprite = (attribute == AttributeType.LOAD) ? loadIcon : attackIcon;
        if (troopStats.HasAbility(attribute, context, biome))
        {
            buffIcon.gameObject.SetActive(true);
            statText.fontMaterial = fontAssets.titleOutlineBuffed;
            statText.colorGradientPreset = colorAsset.rewardOwned;
        }
        else
        {
            buffIcon.gameObject.SetActive(false);
            statText.fontMaterial = fontAssets.titleOutline;
            statText.colorGradientPreset = colorAsset.goldGradient;
        }
        float attribute_value = TroopService.GetTroopAttributeSingle(troop, attribute, 1f, context, null, biome);
        statText.text = KrakenUtility.FormatDouble(attribute_value, true, true);

        ulong troopInventory = Singleton<TroopStore>.Instance.GetCityTroopCount(troop.id);
        if (TutorialController.RunningInstance != null && tutorialItem != null)
        {
            tutorialItem.SetTutorialItemName(string.Format("SetupMarchDialogTroopItemController-{0}", troop.id));
            tutorialSlider.SetTutorialItemName(string.Format("SetupMarchDialogTroopItemController-{0}-Slider", troop.id));
            tutorialPlus.SetTutorialItemName(string.Format("SetupMarchDialogTroopItemController-{0}-PlusBtn", troop.id));
            tutorialMinus.SetTutorialItemName(string.Format("SetupMarchDialogTroopItemController-{0}-MinusBtn", troop.id));
        }

        // The order matters: the maximum comes from inventory, then the current value from count,
        // then the capacity clamp, then the change handler runs with user reporting off.
        forcedUpdated = true;

        sliderMenu.minValue = 0f;
        sliderMenu.maxValue = troopInventory;
        sliderMenu.currentValue = count;
        OnRemainingMarchCapUpdated();

        OnSliderValueChanged(sliderMenu.currentValue);
        
        forcedUpdated = false;
    }

    /// <summary>
    /// The current value is clamped to the capacity, the plus button is capped, and the slider is
    /// disabled when inventory or capacity is zero. For example, a current value of 500 with a
    /// capacity of 300 becomes 300.
    /// </summary>
    public void OnRemainingMarchCapUpdated()
    {
        if(sliderMenu.currentValue > remainingMarchCap)
        {
            sliderMenu.currentValue = remainingMarchCap;
        }
        sliderMenu.increaseButtonCap = remainingMarchCap;
        sliderMenu.sliderInteractable = sliderMenu.maxValue > 0f && remainingMarchCap != 0;
    }

    public void OnSliderValueChanged(float value)
    {
        // The value is clamped again here because the slider can be moved past the capacity.
        if (sliderMenu.currentValue > remainingMarchCap)
        {
            sliderMenu.currentValue = remainingMarchCap;
        }

        if (TutorialController.RunningInstance != null)
        {
            // The tutorial trigger is active only while the selection sits at the capacity or at
            // the full inventory.
            if (sliderMenu.currentValue == remainingMarchCap || sliderMenu.currentValue == sliderMenu.maxValue) 
            {
                SingletonBehaviour<TutorialController>.Instance.AddTrigger(troopTrigger);
            }
            else
            {
                SingletonBehaviour<TutorialController>.Instance.RemoveTrigger(troopTrigger);
            }
        }

        // The text shows "name (selected/total)", with the city total drawn two sizes smaller.
        nameCountText.text = string.Format(
            "{0} ({1}<size=-2>/{2}</size>)", troop.name, sliderMenu.currentValue, Singleton<TroopStore>.Instance.GetCityTroopCount(troop.id)
        );

        if (!forcedUpdated)
        {
            parent.OnUserTroopInput();
        }

        // The parent always receives the clamped count, even during Setup.
        parent.UpdateSelectedTroop(troop, (ulong)sliderMenu.currentValue);
    }

    public void OnDestroy()
    {
        if (TutorialController.RunningInstance != null)
        {
            SingletonBehaviour<TutorialController>.Instance.RemoveTrigger(troopTrigger);
        }
    }
}
