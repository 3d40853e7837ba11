/*
 * Fills one pooled hero card in a battle report. With stats shown, it loads three sprites
 * asynchronously and sets the name, level, tier, rank, the gained XP and two progress bars over
 * the current level span. With stats hidden, it darkens the icon and swaps the unlocked container
 * for the locked one. Asset requests are made under this item and cleared when it goes back to the
 * pool.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BattleReportDialogDragonItemController : PoolableObject
{
    [SerializeField] public bool expandText = false;
    public Image dragonIcon;
    public Image tierIcon;
    public Image rankIcon;
    public TMP_Text name;
    public TMP_Text level;
    public TMP_Text tier;
    public TMP_Text rank;
    public TMP_Text experienceText;
    public ProgressBarStyleController experienceBeforeBar;
    public ProgressBarStyleController experienceAfterBar;
    public GameObject unlockedContainer;
    public GameObject lockedContainer;
    public Material darkenedMaterial;

    /// <summary>
    /// Shorthand for the shared AssetStore instance.
    /// </summary>
    private AssetStore assetStore { get { return AssetStore.Instance; }}

    /// <summary>
    /// Calls base.Setup first, then fills the card according to showStats.
    /// </summary>
    public void Setup(CombatHero combatHero, bool showStats = true) {
        base.Setup();

        if(showStats) {
            SetupDragon(combatHero);
            // Clears the material because a pooled card may have been darkened on an earlier use.
            dragonIcon.material = null;
        }
        else {
            // Only the material changes here; SetupDragon is skipped, so no sprites or texts are
            // set.
            dragonIcon.material = darkenedMaterial;
        }

        // Both containers are optional and are toggled opposite to each other.
        if(unlockedContainer != null) unlockedContainer.SetActive(showStats);
        if(lockedContainer != null) lockedContainer.SetActive(!showStats);
    }

    private void SetupDragon(CombatHero combatHero) {
        HeroTier heroTier = HeroService.GetHeroTier(combatHero.heroType, combatHero.heroTier);

        // Sprites arrive in callbacks whenever their loads finish. Requests are registered under
        // this item so ReturnToPool can clear them.
        assetStore.GetHeroListAssetAsync(this, combatHero.heroType, combatHero.heroRank, (sprite) => {
            dragonIcon.sprite = sprite;
        });
        assetStore.GetHeroTierAssetAsync(this, combatHero.heroTier, (sprite) => {
            tierIcon.sprite = sprite;
        });
        assetStore.GetHeroRankAssetAsync(this, combatHero.heroType, (sprite) => {
            rankIcon.sprite = sprite;
        });

        // An unknown tier gives an empty name but still shows level, tier and rank.
        name.text = heroTier != null ? heroTier.name : string.Empty;
        level.text = string.Format("{0}", combatHero.level);
        // expandText switches between labelled values like "Tier 3" and bare numbers like "3".
        if(expandText) {
            tier.text = string.Format("Tier {0}", combatHero.heroTier);
            rank.text = string.Format("Rank {0}", combatHero.heroRank);
        }
        else {
            tier.text = string.Format("{0}", combatHero.heroTier);
            rank.text = string.Format("{0}", combatHero.heroRank);
        }

        if(experienceText != null) {
            // XP gained is after minus before, e.g. 1200 before and 1500 after shows "+300 XP".
            long diff = (combatHero.experienceAfter - combatHero.experienceBefore);
            experienceText.text = string.Format("+{0} XP", diff);
        }

        // Both bars are set up together with the same maximum; if either is missing, neither is
        // touched.
        if(experienceBeforeBar != null && experienceAfterBar != null) {
            float beforeValue = 0;
            float afterValue = 0;
            float maxValue = 0;

            // Bars are measured inside the level that experienceBefore falls in. For example,
            // lower 1000, upper 2000, before 1200 and after 2500 give before 200, after
            // min(2500,2000)-1000 = 1000 and max 1000, so the after bar is full. With no tier or
            // no lower level, all three stay 0.
            if(heroTier != null) {
                HeroLevelRange heroLevelRange = GetHeroLevelRange(heroTier, combatHero.experienceBefore);
                if(heroLevelRange.lowerLevel != null) {
                    beforeValue = combatHero.experienceBefore - heroLevelRange.lowerLevel.experienceRequired;
                    afterValue = Mathf.Min(combatHero.experienceAfter, heroLevelRange.upperLevel.experienceRequired) - heroLevelRange.lowerLevel.experienceRequired;
                    maxValue = heroLevelRange.upperLevel.experienceRequired - heroLevelRange.lowerLevel.experienceRequired;
                }
            }

            experienceBeforeBar.Setup(maxValue);
            experienceBeforeBar.SetProgress(beforeValue);
            experienceAfterBar.Setup(maxValue);
            experienceAfterBar.SetProgress(afterValue);
        }
    }

    protected override bool ReturnToPool() {
        // Releases asset requests made under this item before the base class returns it.
        assetStore.ClearQueriedAssets(this);

        return base.ReturnToPool();
    }



    /// <summary>
    /// Looks up the tier's level curve in the tech tree by levelCurveId. A missing or null curve
    /// gives HeroLevelRange.Empty(); otherwise the curve supplies the range for the given
    /// experience.
    /// </summary>
    private HeroLevelRange GetHeroLevelRange(HeroTier heroTier, long experience) {
        HeroLevelCurve heroLevelCurve = null;
        if(!Singleton<TechTreeStore>.Instance.techTree.heroLevelCurves.TryGetValue(heroTier.levelCurveId, out heroLevelCurve) || heroLevelCurve == null) {
            return HeroLevelRange.Empty();
        }

        return heroLevelCurve.GetLevelRangeForExperience(experience);
    }
}
