/*
 * Shows one hero as a tile in a selectable grid, with its icon, its level, a buff marker and a
 * capped row of bonus entries taken from a pool. Setup first clears whatever an earlier use left
 * behind by calling OnReturnToPool, then requests the icon asynchronously and builds the bonus
 * entries. Last, it sets selected. Selection both darkens the tile and, while a tutorial runs,
 * adds or removes a hero-selection trigger that carries the tile's hero type. The bonusItems list
 * and the cached trigger are the state shared by Setup, UpdateSelection, OnReturnToPool and
 * OnDestroy.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DragonGridItemController : MonoBehaviour, IPoolableLifecycleListener
{
    public Image dragonIcon;
    public Image buffIcon;
    public TMP_Text levelText;
    public GameObject selectedIcon;
    public Material darkenedMaterial;

    public Transform bonusesContainer;
    public ObjectPool bonusItemPool;
    /// <summary>
    /// Upper bound on the bonus entries built by Setup; further bonuses in the list are skipped,
    /// and zero shows none.
    /// </summary>
    public int maxBonusItemDisplayCount;

    public TutorialUIItem tutorialItem;
    private IntTutorialTrigger _heroTrigger;
    /// <summary>
    /// Built on first access with parameter -1. OnReturnToPool drops the cached trigger, so the
    /// next access after that builds a fresh one.
    /// </summary>
    protected IntTutorialTrigger heroTrigger
    {
        get
        {
            if (_heroTrigger == null)
            {
                _heroTrigger = new IntTutorialTrigger();
                _heroTrigger.triggerType = TutorialTrigger.TriggerType.HERO_SELECTION_TRIGGER;
                _heroTrigger.intParameter = -1;
            }
            return _heroTrigger;
        }
    }

    private List<BonusIconValueDisplayItemController> bonusItems = new List<BonusIconValueDisplayItemController>();

    private bool _selected = false;
    /// <summary>
    /// The setter runs UpdateSelection every time, even when the value is unchanged, so visuals and
    /// trigger registration are always reapplied.
    /// </summary>
    public bool selected
    {
        get { return _selected; }
        set
        {
            _selected = value;
            UpdateSelection();
        }
    }

    private BasePoolableObject _poolableComponent;
    public BasePoolableObject poolableComponent
    {
        get
        {
            if (_poolableComponent == null)
            {
                _poolableComponent = gameObject.GetComponent<BasePoolableObject>();
            }
            return _poolableComponent;
        }
    }

    private AssetStore assetStore { get { return AssetStore.Instance; } }

    public void Setup(UserHero userHero, bool selected, List<BonusData> bonuses)
    {
        // Destroys bonus entries from a previous Setup, so a reused tile does not pile them up. It
        // also drops the trigger, so the heroTrigger access below builds a new one.
        OnReturnToPool();

        if (TutorialController.RunningInstance != null)
        {
            heroTrigger.intParameter = userHero.heroType;
        }

        // Indexed first by hero type, then by rank. When the rank entry is null, the fallback
        // below asks for the rank 1 icon of the same hero type.
        HeroRank heroRank = Singleton<TechTreeStore>.Instance.techTree.heroRanks[userHero.heroType][userHero.heroRank];
        if (heroRank != null)
        {
            assetStore.GetHeroListAssetAsync(this, heroRank, (Sprite sprite) =>
            {
                dragonIcon.sprite = sprite;
            }, true);
        }
        else
        {
            assetStore.GetHeroListAssetAsync(this, userHero.heroType, 1, (Sprite sprite) =>
            {
                dragonIcon.sprite = sprite;
            }, true);
        }

        levelText.text = string.Format("Lv {0}", userHero.level);

        buffIcon.gameObject.SetActive(false);
        // With 5 bonuses and a cap of 3, only the first three are shown. The buff icon lights only
        // if one of those three is buffed.
        for (int i = 0; i < bonuses.Count && i < maxBonusItemDisplayCount; i++)
        {
            BonusData data = bonuses[i];
            if (data.isBuffed)
            {
                buffIcon.gameObject.SetActive(true);
            }
            BonusIconValueDisplayItemController bonusObject = bonusItemPool.GetObject<BonusIconValueDisplayItemController>();
            bonusObject.Setup(data.bonusIcon, data.bonusValue, data.isBuffed);
            // Passing false keeps the entry's local layout values instead of preserving its world
            // position.
            bonusObject.transform.SetParent(bonusesContainer, false);

            bonusItems.Add(bonusObject);
        }

        if (TutorialController.RunningInstance != null && tutorialItem != null)
        {
            tutorialItem.SetTutorialItemName(string.Format("DragonGridItemController-{0}", userHero.heroType));
        }

        // Assigned last, so UpdateSelection also tints the bonus entries just created.
        this.selected = selected;
    }

    private void UpdateSelection()
    {
        // Only a selected tile registers its trigger. Deselecting removes it but keeps the cached
        // trigger, so the next selection registers it again with this tile's hero type.
        if (TutorialController.RunningInstance != null)
        {
            if (selected)
            {
                TutorialController.Instance.AddTrigger(heroTrigger);
            }
            else if (_heroTrigger != null)
            {
                TutorialController.Instance.RemoveTrigger(_heroTrigger, true);
            }
        }

        // A null material returns the images to their default UI material.
        Material material = selected ? darkenedMaterial : null;
        Color color = selected ? Color.grey : Color.white;
        selectedIcon.SetActive(selected);

        dragonIcon.material = material;
        buffIcon.material = material;
        levelText.color = color;

        foreach (BonusIconValueDisplayItemController item in bonusItems)
        {
            item.bonusIcon.material = material;
            item.bonusText.color = color;
        }
    }

    public void OnInitialized() { }

    public void OnGrantedFromPool() { }

    public void OnReturnToPool()
    {
        foreach (BonusIconValueDisplayItemController child in bonusItems)
        {
            // Each entry added by Setup is disposed through its own Destroy before the list is
            // emptied.
            child.Destroy();
        }
        bonusItems.Clear();
        if (TutorialController.RunningInstance != null)
        {
            if (_heroTrigger != null)
            {
                TutorialController.Instance.RemoveTrigger(_heroTrigger, true);
                _heroTrigger = null;
            }
        }

        // Setup passes this tile as owner of its icon request, and this clears the queries made
        // under that owner.
        assetStore.ClearQueriedAssets(this);
    }

    /// <summary>
    /// Covers a tile that is destroyed without going back to the pool, so the trigger it registered
    /// does not stay with the tutorial.
    /// </summary>
    private void OnDestroy()
    {
        if (TutorialController.RunningInstance != null)
        {
            if (_heroTrigger != null)
            {
                TutorialController.Instance.RemoveTrigger(_heroTrigger, true);
                _heroTrigger = null;
            }
        }
    }
}
