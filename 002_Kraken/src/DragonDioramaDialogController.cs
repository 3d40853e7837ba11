/*
 * An abstract dialog where the player picks heroes from a grid into a fixed set of showcase slots,
 * with each hero's attribute bonuses shown in the grid. Between OnShow and OnHide it watches the
 * hero and attribute stores. On any change, OnHerosUpdated rebuilds the shown hero list and its
 * per-attribute bonus deltas, sorts the heroes, and refreshes the grid. selectedHeros maps a hero
 * type to its slot index, and AddDragon and RemoveDragon keep it in step with heroSlots.
 * Subclasses set the biome, context, attribute types, filters and sprites through virtual hooks,
 * and the showcase camera moves with DOTween.
 */
using UnityEngine;
using System.Collections.Generic;
using JALMELIO.Observation;
using JALMELIO.UI;
using DG.Tweening;

public abstract class DragonDioramaDialogController : TableViewMarchItemControllerParentBaseController, ICollectionViewDataSource {

    [Header("Dragon Grid View")]
    public CollectionView dragonGridView;
    public ObjectPool dragonItemPool;

    [Header("Showcase")]
    public UIDragonItemController[] heroSlots;
    public Transform showcaseCamera;
    public Transform baseCameraOrigin;
    public Transform dragonCameraOrigin;
    /// <summary>
    /// Holds the running camera tween so that a new move can kill it first.
    /// </summary>
    private Sequence cameraSequence;

    /// <summary>
    /// Maps a hero type to the index in heroSlots where that hero sits.
    /// </summary>
    protected readonly Dictionary<int, int> selectedHeros = new Dictionary<int, int>();
    protected readonly List<UserHero> userHeroes = new List<UserHero>();
    /// <summary>
    /// For each shown hero type there is one entry per GetAttributeTypes item, in the same order,
    /// holding the bonus delta and whether the hero's rank grants a matching ability.
    /// </summary>
    protected readonly Dictionary<int, List<KeyValuePair<AttributeType, KeyValuePair<float, bool>>>> heroMultipliers = new Dictionary<int, List<KeyValuePair<AttributeType, KeyValuePair<float, bool>>>>();

    protected override void Awake()
    {
        base.Awake();
        dragonGridView.SetDataSource(this);
    }

    public override void OnShow()
    {
        base.OnShow();

        // Both stores call the same rebuild, and the matching RemoveObservation calls in OnHide
        // end the subscription.
        Singleton<HeroStore>.Instance.userHeroes.Observe(OnHerosUpdated);
        Singleton<AttributeStore>.Instance.attributes.Observe(OnHerosUpdated);

        MoveCameraToLocation(baseCameraOrigin.localPosition);
        OnHerosUpdated();
    }

    public override void OnHide()
    {
        Singleton<HeroStore>.Instance.userHeroes.RemoveObservation(OnHerosUpdated);
        Singleton<AttributeStore>.Instance.attributes.RemoveObservation(OnHerosUpdated);

        ClearHeroSlots();

        base.OnHide();
    }

    protected void ClearHeroSlots()
    {
        foreach (UIDragonItemController dragon in heroSlots)
        {
            dragon.userHero = null;
        }
    }

    protected void OnHerosUpdated()
    {
        // The list and the bonus table are rebuilt from scratch on every call.
        userHeroes.Clear();
        heroMultipliers.Clear();

        foreach(UserHero userHero in Singleton<HeroStore>.Instance.userHeroes.Values)
        {
            if (CanShowUserHero(userHero))
            {
                userHeroes.Add(userHero);
                int heroBiome = HeroService.GetHeroBiome(userHero.heroType);

                heroMultipliers[userHero.heroType] = new List<KeyValuePair<AttributeType, KeyValuePair<float, bool>>>();
                foreach (var type in GetAttributeTypes())
                {
                    AttributeContext context = GetContext(type);

                    // The bonus is the difference between a query that includes this hero and one
                    // that includes no hero. For example, 0.35 with the hero and 0.20 without
                    // gives a delta of 0.15.
                    float currAttributeValue = GetAttributeBonus(type, context, heroBiome, new List<int>(1) { userHero.heroType });

                    float baseAttributeValue = GetAttributeBonus(type, context, heroBiome, new List<int>());

                    float attributeDifference = currAttributeValue - baseAttributeValue;

                    bool grantsAbility = false;
                    // A hero without a rank never counts as granting an ability.
                    if (userHero.HeroRank != null)
                    {
                        grantsAbility = userHero.HeroRank.HasMatchingAbility(
                            type,
                            context,
                            AttributeModifier.ALL,
                            AttributeTarget.TROOPS,
                            new IndexedAttributeTarget[] {
                                new IndexedAttributeTarget() { target = AttributeTarget.PER_BIOME, index = GetBiome() },
                                new IndexedAttributeTarget() { target = AttributeTarget.PER_HERO_BIOME, index = heroBiome }
                            }
                        );
                    }

                    heroMultipliers[userHero.heroType].Add(new KeyValuePair<AttributeType, KeyValuePair<float, bool>>(type, new KeyValuePair<float, bool>(attributeDifference, grantsAbility)));
                }

                // A selected hero that is still shown gets its slot refreshed with the new
                // UserHero object.
                if (selectedHeros.ContainsKey(userHero.heroType))
                {
                    OnHeroUpdated(userHero);
                }
            }
            else
            {
                // A selected hero that the filter now hides is dropped from the selection and from
                // its slot.
                if (selectedHeros.ContainsKey(userHero.heroType))
                {
                    int index = selectedHeros[userHero.heroType];
                    selectedHeros.Remove(userHero.heroType);
                    heroSlots[index].userHero = null;
                }
            }
        }

        // Descending by delta, attribute by attribute in list order. Ties return 0, so the order
        // of equal heroes is not stable.
        userHeroes.Sort((UserHero a, UserHero b) => {
            int comparison;
            
            // Only as many attributes as the shorter list holds are compared. For example, a =
            // [0.1, 0.3] and b = [0.1, 0.2] tie on the first, then -(0.3.CompareTo(0.2)) = -1 puts
            // a first.
            for(int i = 0; i < heroMultipliers[a.heroType].Count && i < heroMultipliers[b.heroType].Count; i++)
            {
                var aas = heroMultipliers[a.heroType][i];
                float val = aas.Value.Key;
                comparison = -val.CompareTo(heroMultipliers[b.heroType][i].Value.Key);
                if (comparison != 0) return comparison;
            }

            return 0;
        });

        // After sorting come the subclass hook, then the grid refresh if it is allowed, then the
        // selection update.
        OnHeroOptionsChanged();

        if (CanUpdateDragonGridView())
        {
            dragonGridView.OnDataSetChanged();
        }

        OnDragonSelectionUpdate();
    }

    private float GetAttributeBonus(AttributeType attributeType, AttributeContext context, int heroBiome, List<int> heroTypes)
    {
        AttributeStore attributeStore = Singleton<AttributeStore>.Instance;
        IndexedAttributeTarget[] indexedTargets = new IndexedAttributeTarget[] {
            new IndexedAttributeTarget() { target = AttributeTarget.PER_BIOME, index = GetBiome() },
            new IndexedAttributeTarget() { target = AttributeTarget.PER_HERO_BIOME, index = heroBiome }
        };
        // The base value comes from the subclass hook, and both the level biome and the hero's own
        // biome are passed as indexed targets.
        return attributeStore.Query(attributeType, GetMultiplierBase(attributeType), context, AttributeTarget.TROOPS, AttributeModifier.ALL, heroTypes, indexedTargets, true);
    }

    protected void FocusOnDragons()
    {
        MoveCameraToLocation(dragonCameraOrigin.localPosition);
    }

    /// <summary>
    /// With animated false, the running tween is only stopped and the camera stays where it is.
    /// </summary>
    protected void MoveCameraToLocation(Vector3 location, bool animated = true)
    {
        if (cameraSequence != null)
        {
            cameraSequence.Kill();
            cameraSequence = null;
        }

        if (animated)
        {
            Sequence sequence = DOTween.Sequence();
            // The camera moves over 1.5 seconds with sine easing on both ends.
            sequence.Append(showcaseCamera.DOLocalMove(location, 1.5f).SetEase(Ease.InOutSine));
            sequence.Play();
            cameraSequence = sequence;
        }
    }

    protected virtual void OnHeroOptionsChanged()
    {
    }

    /// <summary>
    /// The hero type must already be in selectedHeros, or the dictionary lookup throws.
    /// </summary>
    protected virtual void OnHeroUpdated(UserHero updatedHero)
    {
        int index = selectedHeros[updatedHero.heroType];
        heroSlots[index].userHero = updatedHero;
    }

    /// <summary>
    /// Default hooks: biome 0, UNKNOWN context, ATTACK_MULTIPLIER as the only attribute, a base of
    /// 0, no sprite, and every hero shown and selectable.
    /// </summary>
    protected virtual int GetBiome()
    {
        return 0;
    }

    protected virtual AttributeContext GetContext(AttributeType attributeType = AttributeType.UNKNOWN)
    {
        return AttributeContext.UNKNOWN;
    }

    protected virtual IList<AttributeType> GetAttributeTypes()
    {
        return new List<AttributeType>() { AttributeType.ATTACK_MULTIPLIER };
    }

    protected virtual float GetMultiplierBase(AttributeType attributeType)
    {
        return 0f;
    }

    protected virtual Sprite GetMultiplierSprite(AttributeType attributeType)
    {
        return null;
    }

    protected virtual bool CanShowUserHero(UserHero userHero)
    {
        return true;
    }

    protected virtual bool CanUpdateDragonGridView()
    {
        return true;
    }

    protected virtual bool CanSelectDragon(UserHero userHero)
    {
        return true;
    }

    protected virtual void OnDragonSelectionUpdate()
    {
    }

    public int GetItemCount()
    {
        return userHeroes.Count;
    }

    public string GetReuseIdentifier(int index)
    {
        return "DragonGridItem";
    }

    /// <summary>
    /// Each grid cell gets one BonusData per stored attribute entry, in table order, together with
    /// whether its hero is selected.
    /// </summary>
    public BasePoolableObject GetItemAt(int index)
    {
        string reuseIdentifier = GetReuseIdentifier(index);
        GameObject gameObject = dragonGridView.GetItemInstance(index, reuseIdentifier);
        DragonGridItemController dragonGridItemController = gameObject.GetComponent<DragonGridItemController>();
        if (dragonGridItemController != null)
        {
            UserHero userHero = userHeroes[index];
            bool selected = selectedHeros.ContainsKey(userHero.heroType);

            List<BonusData> bonusData = new List<BonusData>();
            foreach(var bdata in heroMultipliers[userHero.heroType])
            {
                AttributeType type = bdata.Key;
                var data = bdata.Value;

                float attributeDifference = data.Key;
                bool grantsAbility = data.Value;

                bonusData.Add(new BonusData(GetMultiplierSprite(type), attributeDifference, grantsAbility));
            }

            dragonGridItemController.Setup(userHero, selected, bonusData);
        }
        else
        {
            JALMELIO.Utility.Logging.LogError("{0}: grid view returned null item for reuseIdentifier {1}", JALMELIO.Utility.Logging.GetLogPrefix(this), reuseIdentifier);
        }
        return dragonGridItemController.poolableComponent;
    }

    /// <summary>
    /// A click toggles the selection. Adding is subject to CanSelectDragon, while removing is
    /// always allowed; the cell is then set up again and its selected flag updated.
    /// </summary>
    public virtual void OnItemSelected(int index)
    {
        UserHero userHero = userHeroes[index];
        bool shouldAdd = !selectedHeros.ContainsKey(userHero.heroType);
        if (shouldAdd && !CanSelectDragon(userHero))
        {
            return;
        }

        if (shouldAdd)
        {
            AddDragon(userHero);
        }
        else
        {
            RemoveDragon(userHero);
        }

        DragonGridItemController dragonGridItemController = GetItemAt(index).GetComponent<DragonGridItemController>();
        dragonGridItemController.selected = shouldAdd;
        PlaySelectedStateSoundEffect(shouldAdd);
    }

    protected void AddDragon(UserHero userHero)
    {
        // A hero is added only while slots are free and it is not already selected. It takes the
        // first slot that reports available; for example, with slot 0 taken it goes into slot 1.
        if (selectedHeros.Count < heroSlots.Length && !selectedHeros.ContainsKey(userHero.heroType))
        {
            for (int index = 0; index < heroSlots.Length; index++)
            {
                UIDragonItemController slot = heroSlots[index];
                if (slot.available)
                {
                    slot.userHero = userHero;
                    selectedHeros[userHero.heroType] = index;
                    OnDragonSelectionUpdate();
                    break;
                }
            }
        }
    }

    protected void RemoveDragon(UserHero userHero)
    {
        // Removing a hero that is not selected does nothing, and the selection hook is not called.
        if (selectedHeros.ContainsKey(userHero.heroType))
        {
            int index = selectedHeros[userHero.heroType];
            UIDragonItemController heroSlot = heroSlots[index];
            heroSlot.userHero = null;
            selectedHeros.Remove(userHero.heroType);
            OnDragonSelectionUpdate();
        }
    }

    private void PlaySelectedStateSoundEffect(bool selected)
    {
        if (selected)
        {
            AudioController.Instance.PlayInterfaceSetupMarchSelectHero();
        }
        else
        {
            AudioController.Instance.PlayInterfaceSetupMarchDeselectHero();
        }
    }
}
