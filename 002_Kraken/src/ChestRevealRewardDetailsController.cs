/*
 * Drives the reward details panel shown while a chest is opened. Awake indexes the inspector's
 * particle effects by rarity and its display rules by type or by type and id. RevealReward picks a
 * rule, fills the header, and sets up either an owned-count footer or a level-progress footer,
 * storing the reward in currentReward. PlayRevealSound, PlayRevealEffects, OnRewardRevealed,
 * PlayHideSound and StopRevealEffects all read currentReward, so a reward must be revealed before
 * they run; HideReward reveals it itself when handed a different one. OnRewardRevealed animates
 * the footer between the owned amount computed with the reward's amount and the one computed with
 * zero; when the rule is neither a count nor upgrade-gated, it chains FreeUpgradeStep through the
 * progress bar's callbacks.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using JALMELIO;

public class ChestRevealRewardDetailsController : MonoBehaviour
{
    /// <summary>
    /// Pairs one rarity value with one particle system; several entries may share a rarity, and
    /// Awake groups them so that rarity fires all of them.
    /// </summary>
    [System.Serializable]
    public class RewardRarityEffect
    {
        public int rarity;
        public ParticleSystem particleSystem;
    }

    /// <summary>
    /// Says how rewards matching typeFilter, or one idFilter of that type, are shown.
    /// GetDisplayRule prefers a type-and-id match, then a type match, then defaultDisplayRule.
    /// </summary>
    [System.Serializable]
    public class RewardTypeDisplayRule
    {
        [Header("Filter Info")]
        public Reward.Type typeFilter;
        /// <summary>
        /// Zero or below registers the rule for the whole type; a positive value registers it only
        /// for that reward id.
        /// </summary>
        public int idFilter = -1;

        [Header("Header Display Rules")]
        public bool displayRarity;
        [Space]
        public string nameFormat = "{0}";
        public Color nameGradientTop = Color.white;
        public Color nameGradientBottom = Color.blue;
        [Space]
        public string amountFormat = "+{0}";

        [Header("Footer Display Rules")]
        public bool displayFooter;
        /// <summary>
        /// Three arguments are supplied: {0} the reward name, {1} the enum name of its type, {2}
        /// the level from Reward.GetCurrentLevel. A format may use any subset of them.
        /// </summary>
        public string footerFormat = "Your {0}:";
        /// <summary>
        /// RevealReward also forces the arrow on when the owned amount comes back negative, even if
        /// this is false.
        /// </summary>
        public bool displayUpgradeArrow;

        // Footer display options
        [Space]
        public bool isCount = true;

        // Non-count options
        public bool upgradeActionRequired;
    }

    #region Inspector Variables
    [Header("Header Components")]
    public Animator rewardDetailsAnimationController;
    [Space]
    public Text rarityText;
    [Space]
    public Text      titleText;
    public ColorGradient titleGradient;
    [Space]
    public Text      countText;

    [Header("Footer Components")]
    public Text footerTitleText;
    /// <summary>
    /// Length of every footer accumulation animation, and the divisor for the "ticks" audio
    /// parameter: 10 units over 2.0 gives 5.
    /// </summary>
    public float footerAnimationDuration;

    // Owned amount display
    [Space]
    public GameObject ownedAmountContainer;
    public Image      ownedAmountImage;
    public CountAccumulationAnimationController ownedAmountCount;

    // Level progress display
    [Space]
    public ProgressBarStyleController    levelContainer;
    public ProgressBarAnimationController levelProgressBar;
    public GameObject levelCompleteStripes;
    public Image      levelUpgradeArrow;

    [Space]
    public RewardRarityEffect[] rarityEffects;

    [Header("Display Rules")]
    public RewardTypeDisplayRule defaultDisplayRule;
    /// <summary>
    /// Each entry is sorted in Awake into rewardTypeRules or rewardIdRules by its idFilter.
    /// </summary>
    public RewardTypeDisplayRule[] displayRules;
    #endregion

    /// <summary>
    /// Rarity to the particle systems it plays; built once in Awake. The set keeps a system listed
    /// twice under one rarity from being played or stopped twice.
    /// </summary>
    private Dictionary<int, HashSet<ParticleSystem>>           rarityEffectMap;
    /// <summary>
    /// Type-wide rules, where idFilter &lt;= 0.
    /// </summary>
    private Dictionary<Reward.Type,RewardTypeDisplayRule>                rewardTypeRules;
    /// <summary>
    /// Per-id rules, keyed by type and then by id.
    /// </summary>
    private Dictionary<Reward.Type, Dictionary<int,RewardTypeDisplayRule>> rewardIdRules;

    /// <summary>
    /// Set by RevealReward; every later sound, effect and footer method reads it.
    /// </summary>
    private Reward  currentReward;
    /// <summary>
    /// Reset by RevealReward so that PlayRevealSound fires only once per reveal, even though
    /// HideReward also calls it.
    /// </summary>
    private bool    revealSoundPlayed;
    /// <summary>
    /// Counts the units of currentReward.amount that FreeUpgradeStep has already shown.
    /// OnRewardRevealed resets it to 0.
    /// </summary>
    private int     rewardAmountRemaining;


    private AssetStore assetStore { get { return AssetStore.Instance; } }

    /// <summary>
    /// Must run before the first RevealReward, since GetDisplayRule and the effect methods read the
    /// maps built here.
    /// </summary>
    void Awake()
    {
        rarityEffectMap = new Dictionary<int, HashSet<ParticleSystem>>();
        rewardTypeRules = new Dictionary<Reward.Type, RewardTypeDisplayRule>();
        rewardIdRules   = new Dictionary<Reward.Type, Dictionary<int, RewardTypeDisplayRule>>();

        for (int i = 0; i < rarityEffects.Length; ++i)
        {
            RewardRarityEffect rarityEffect = rarityEffects[i];

            HashSet<ParticleSystem> effectSet = null;
            // The first entry for a rarity creates its set; later entries with the same rarity
            // join it.
            if (!rarityEffectMap.TryGetValue(rarityEffect.rarity, out effectSet))
            {
                effectSet = new HashSet<ParticleSystem>();
                rarityEffectMap[rarityEffect.rarity] = effectSet;
            }

            effectSet.Add(rarityEffect.particleSystem);
        }

        for (int i = 0; i < displayRules.Length; ++i)
        {
            RewardTypeDisplayRule displayRule = displayRules[i];
            // Assignment through the indexer replaces any earlier entry, so when two rules share a
            // type, or a type and id, the later one in the array wins.
            if (displayRule.idFilter <= 0)
            {
                rewardTypeRules[displayRule.typeFilter] = displayRule;
            }
            else
            {
                // The inner per-id map is created the first time a type gets an id-specific rule.
                if (!rewardIdRules.ContainsKey(displayRule.typeFilter))
                {
                    rewardIdRules.Add(displayRule.typeFilter, new Dictionary<int, RewardTypeDisplayRule>());
                }

                rewardIdRules[displayRule.typeFilter][displayRule.idFilter] = displayRule;
            }
        }
    }

    /// <summary>
    /// With animate false the panel is only refilled, with no "visible" trigger; HideReward uses
    /// this to swap rewards before hiding.
    /// </summary>
    public void RevealReward(Reward reward, bool animate = true)
    {
        if (animate)
        {
            rewardDetailsAnimationController.SetBool("visible", true);
        }
        revealSoundPlayed = false;

        // The rule is chosen before currentReward is replaced, but it depends only on the passed
        // reward.
        RewardTypeDisplayRule displayRule = GetDisplayRule(reward);

        currentReward = reward;

        rarityText.gameObject.SetActive(displayRule.displayRarity);
        if (displayRule.displayRarity)
        {
            int rarity = Reward.GetRarity(reward.rewardType, reward.rewardId);
            // The rarity label takes its colour from the equipment asset's rarity colours and its
            // text from the item string container.
            rarityText.color = SingletonBehaviour<AssetContainerController>.Instance.equipmentAsset.GetRarityColor(rarity, true);

            rarityText.text = SingletonBehaviour<StringContainerController>.Instance.itemStringContainer.GetRarityString(rarity);
        }
        titleGradient.SetGradient(displayRule.nameGradientTop, displayRule.nameGradientBottom);
        titleText.text = string.Format(displayRule.nameFormat,Reward.GetName(reward.rewardType, reward.rewardId));

        // Marks the title's layout, mesh and material dirty so it is redrawn with the new text and
        // gradient.
        titleText.SetAllDirty();

        countText.text = string.Format(displayRule.amountFormat,KrakenUtility.FormatDecimal(reward.amount, true, false));

        // When displayFooter is true, exactly one of these two containers is shown, chosen by
        // isCount; when it is false, neither is.
        ownedAmountContainer.SetActive(displayRule.displayFooter && displayRule.isCount);
        levelContainer.gameObject.SetActive(displayRule.displayFooter && !displayRule.isCount);
        levelUpgradeArrow.gameObject.SetActive(displayRule.displayUpgradeArrow);

        footerTitleText.text = string.Format(displayRule.footerFormat, 
                                             Reward.GetName(reward.rewardType, reward.rewardId), 
                                             System.Enum.GetName(typeof(Reward.Type), reward.rewardType),
                                             Reward.GetCurrentLevel(reward.rewardType, reward.rewardId, reward.amount));
        // Both footer animators start each reveal disabled; the ForceDisplayValue calls below set
        // their shown values directly.
        levelProgressBar.enabled = false;
        ownedAmountCount.enabled = false;

        if (displayRule.isCount)
        {
            // Owned Fragment Count Setup
            ClearImage();
            // ClearImage has already released this controller's earlier asset queries and blanked
            // the sprite, so the old icon is not shown while the new one loads; the callback fills
            // in the sprite when it arrives.
            assetStore.GetRewardIconAssetAsync(
                this,
                reward.rewardType,
                reward.rewardId,
                SizeVarientSprite.Size.MEDIUM,
                (sprite) =>
                    {
                        ownedAmountImage.sprite = sprite;
                    },
                true
            );

            // This starting value is the same one OnRewardRevealed later counts up from.
            ownedAmountCount.ForceDisplayValue(Reward.GetOwnedAmount(reward.rewardType, reward.rewardId, reward.amount), "{0}");
        }
        else
        {
            // Level progress setup
            switch (Reward.GetRarity(reward.rewardType, reward.rewardId))
            {
            // Only RARE and EPIC get their own style; any other rarity value falls to the common
            // style.
            case (int)Rarity.RARE:
                levelContainer.SetStyle(ProgressBarStyleEnum.PROGRESS_BAR_STYLE_RARE, ProgressBarBackgroundEnum.PROGRESS_BAR_BACKGROUND_RARE);
                break;
            case (int)Rarity.EPIC:
                levelContainer.SetStyle(ProgressBarStyleEnum.PROGRESS_BAR_STYLE_EPIC, ProgressBarBackgroundEnum.PROGRESS_BAR_BACKGROUND_EPIC);
                break;
            default: // Set to common
                levelContainer.SetStyle(ProgressBarStyleEnum.PROGRESS_BAR_STYLE_COMMON, ProgressBarBackgroundEnum.PROGRESS_BAR_BACKGROUND_COMMON);
                break;
            }

            float rewardAmount = Reward.GetOwnedAmount(reward.rewardType, reward.rewardId, reward.amount);
            float cap          = Reward.GetOwnedCap(reward.rewardType, reward.rewardId, reward.amount);

            // The bar is scaled to the cap before the value is forced onto it.
            levelContainer.Setup(cap);

            // A negative owned amount is shown as an empty bar, and the upgrade arrow is forced on
            // whatever the rule says.
            if (rewardAmount < 0f)
            {
                rewardAmount = 0f;
                levelUpgradeArrow.gameObject.SetActive(true);
            }

            levelProgressBar.ForceDisplayValue(rewardAmount);

            // If an upgrade-gated reward is already at or over its cap, the bar shows the upgrade
            // style and stripes. Otherwise the stripes are hidden, since an earlier reveal may
            // have left them on.
            if (displayRule.upgradeActionRequired && rewardAmount >= cap)
            {
                levelContainer.SetStyle(ProgressBarStyleEnum.PROGRESS_BAR_STYLE_UPGRADE, ProgressBarBackgroundEnum.PROGRESS_BAR_BACKGROUND_UPGRADING);
                levelCompleteStripes.gameObject.SetActive(true);
            }
            else
            {
                levelCompleteStripes.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Passes the current reward's rarity as a float parameter to the one-shot. After the first
    /// call per reveal, further calls are silent.
    /// </summary>
    public void PlayRevealSound()
    {
        if (!revealSoundPlayed)
        {
            int rarity = Reward.GetRarity(currentReward.rewardType, currentReward.rewardId);
            AudioController.Instance.PlayOneshot("animation.chest.reward_name_reveal", new Dictionary<string,float>{{"rarity", (float)rarity}});
        }

        revealSoundPlayed = true;
    }

    /// <summary>
    /// Starts every particle system mapped to the current rarity, skipping those already playing; a
    /// rarity with no entries plays nothing.
    /// </summary>
    public void PlayRevealEffects()
    {
        int rarity = Reward.GetRarity(currentReward.rewardType, currentReward.rewardId);

        HashSet<ParticleSystem> effectSet;
        if (rarityEffectMap.TryGetValue(rarity, out effectSet))
        {
            foreach (ParticleSystem particleSystem in effectSet)
            {
                if (!particleSystem.isPlaying)
                {
                    particleSystem.Play();
                }
            }
        }
    }

    /// <summary>
    /// Picks one of three footer animations from the current reward's rule: count up, upgrade-gated
    /// bar fill, or stepped free-upgrade fill.
    /// </summary>
    public void OnRewardRevealed()
    {
        RewardTypeDisplayRule displayRule = GetDisplayRule(currentReward);
        if (displayRule.isCount)
        {
            // Increment the owned amount
            int startingAmount = Reward.GetOwnedAmount(currentReward.rewardType, currentReward.rewardId, currentReward.amount);
            int currentAmount = Reward.GetOwnedAmount(currentReward.rewardType, currentReward.rewardId, 0);

            // The counter rolls from startingAmount to currentAmount; its completion delegate cues
            // the looping roll sound off.
            ownedAmountCount.StartAccumulating(startingAmount, 
                                               currentAmount, 
                                               footerAnimationDuration,
                                               "{0}",
                                               delegate
                                                 {
                                                     AudioController.Instance.CueEvent("animation.chest.count_rolling", false);
                                                 });

            // The loop's "ticks" parameter is units per duration: 3 to 13 over 2.0 gives 5.
            AudioController.Instance.PlayEvent("animation.chest.count_rolling", true, new Dictionary<string,float>{{"ticks", (currentAmount-startingAmount)/footerAnimationDuration}});
        }
        else if (displayRule.upgradeActionRequired)
        {
            // Amount of owned towards upgrade increased
            int startingAmount = Reward.GetOwnedAmount(currentReward.rewardType, currentReward.rewardId, currentReward.amount);
            int currentAmount = Reward.GetOwnedAmount(currentReward.rewardType, currentReward.rewardId, 0);

            // The first delegate cues the roll loop off. The second switches the bar to the
            // upgrade style, shows the stripes and plays the filled one-shot.
            levelProgressBar.StartAccumulating(startingAmount,
                                               currentAmount,
                                               footerAnimationDuration, delegate
                                                 {
                                                     AudioController.Instance.CueEvent("animation.chest.progress_bar_rolling", false);
                                                 },
                                               delegate
                                                 {
                                                     levelContainer.SetStyle(ProgressBarStyleEnum.PROGRESS_BAR_STYLE_UPGRADE, ProgressBarBackgroundEnum.PROGRESS_BAR_BACKGROUND_UPGRADING);
                                                     levelCompleteStripes.gameObject.SetActive(true);

                                                     AudioController.Instance.PlayOneshot("animation.chest.progress_bar_filled", null);
                                                 });

            AudioController.Instance.PlayEvent("animation.chest.progress_bar_rolling", true, new Dictionary<string,float>{{"ticks", (currentAmount-startingAmount)/footerAnimationDuration}});
        }
        else // Show movement into upgradable (Or just showing any other upgradable categories with number of steps equal to reward amount)
        {
            // The consumed count starts at zero before the first step. Each step then sets the
            // loop's "ticks" through SetParameter, which is why this PlayEvent passes no
            // parameters.
            rewardAmountRemaining = 0;
            FreeUpgradeStep();
            AudioController.Instance.PlayEvent("animation.chest.progress_bar_rolling", true, null);
        }
    }

    /// <summary>
    /// Each call animates one segment of the bar, up to the cap computed for the units not yet
    /// shown, and passes itself as the bar's first callback. Segments chain this way until
    /// currentReward.amount is used up. The last call shows the cap and progress computed with zero
    /// and cues the roll loop off. The footer title is refreshed on every call.
    /// </summary>
    private void FreeUpgradeStep()
    {
        // Units left to show are the reward amount minus those already consumed.
        if (currentReward.amount - rewardAmountRemaining > 0)
        {
            int currentAmount    = Reward.GetOwnedAmount(currentReward.rewardType, currentReward.rewardId, currentReward.amount - rewardAmountRemaining);
            int cap              = Reward.GetOwnedCap(currentReward.rewardType, currentReward.rewardId, currentReward.amount - rewardAmountRemaining);

            // Each step fills at most up to the cap; for example, with 3 owned, a cap of 5 and 4
            // units left, the bar rolls from 3 to 5 and 2 units are counted as shown.
            // A negative owned amount counts as zero here too, so the target never falls below the
            // starting point and the consumed count always grows.
            int displayedAmount  = Mathf.Min(cap, Mathf.Max(0, currentAmount) + (currentReward.amount - rewardAmountRemaining));
            // The start value is clamped only after displayedAmount is computed, and that
            // computation applied the same clamp.
            if (currentAmount < 0)
            {
                currentAmount = 0;
            }

            rewardAmountRemaining += displayedAmount - currentAmount;

            // The cap is recomputed on each step from the units still unshown, so the bar is
            // rescaled before each segment animates.
            levelContainer.Setup(cap);

            levelProgressBar.StartAccumulating(currentAmount,
                                               displayedAmount,
                                               footerAnimationDuration, 
                                               FreeUpgradeStep,
                                               () => { AudioController.Instance.PlayOneshot("animation.chest.progress_bar_filled", null); });
            // "ticks" is recomputed for each segment: rolling from 3 to 5 over 1.0 gives 2.
            AudioController.Instance.SetParameter("animation.chest.progress_bar_rolling", "ticks", (displayedAmount - currentAmount)/footerAnimationDuration);
        }
        else
        {
            levelContainer.Setup(Reward.GetOwnedCap(currentReward.rewardType, currentReward.rewardId, 0));
            levelContainer.SetProgress(Reward.GetOwnedAmount(currentReward.rewardType, currentReward.rewardId, 0));
            AudioController.Instance.CueEvent("animation.chest.progress_bar_rolling", false);
        }

        RewardTypeDisplayRule displayRule = GetDisplayRule(currentReward);
        // {2} uses the level for the units not yet shown, clamped at 0, so the footer level
        // follows the steps as they run.
        footerTitleText.text = string.Format(displayRule.footerFormat, 
                                             Reward.GetName(currentReward.rewardType, currentReward.rewardId), 
                                             System.Enum.GetName(typeof(Reward.Type), currentReward.rewardType),
                                             Reward.GetCurrentLevel(currentReward.rewardType, currentReward.rewardId, Mathf.Max(0, currentReward.amount-rewardAmountRemaining)));

    }

    /// <summary>
    /// The comparison is by reference. A different Reward object is first revealed without
    /// animation, so the sound and the hide refer to it. The reveal sound plays here if it has not
    /// yet played for this reveal.
    /// </summary>
    public void HideReward(Reward rewardToHide)
    {
        if (!ReferenceEquals(rewardToHide, currentReward))
        {
            RevealReward(rewardToHide, false);
        }
        PlayRevealSound();
        rewardDetailsAnimationController.SetBool("visible", false);
    }

    /// <summary>
    /// Unlike PlayRevealSound, this has no once-only flag and plays on every call.
    /// </summary>
    public void PlayHideSound()
    {
        int rarity = Reward.GetRarity(currentReward.rewardType, currentReward.rewardId);
        AudioController.Instance.PlayOneshot("animation.chest.reward_hide", new Dictionary<string, float>{{"rarity", (float)rarity}});
    }

    /// <summary>
    /// Stop plus Clear halts emission and removes the particles already alive, for every system
    /// under the current rarity.
    /// </summary>
    public void StopRevealEffects()
    {
        int rarity = Reward.GetRarity(currentReward.rewardType, currentReward.rewardId);
        HashSet<ParticleSystem> effectSet;
        if (rarityEffectMap.TryGetValue(rarity, out effectSet))
        {
            foreach (ParticleSystem particleSystem in effectSet)
            {
                particleSystem.Stop();
                particleSystem.Clear();
            }
        }
    }

    /// <summary>
    /// Releases asset queries registered under this controller, which also covers a pending icon
    /// load from RevealReward, then blanks the sprite.
    /// </summary>
    private void ClearImage()
    {
        assetStore.ClearQueriedAssets(this);
        ownedAmountImage.sprite = null;
    }

    public void OnRewardHidden()
    {

    }

    /// <summary>
    /// Public entry for releasing the footer icon and its asset queries.
    /// </summary>
    public void Clean()
    {
        ClearImage();
    }

    /// <summary>
    /// Lookup order is type-and-id, then type, then default. With an id rule for id 3 and a
    /// type-wide rule for the same type, id 3 gets the first, id 4 the second, and any other type
    /// gets defaultDisplayRule.
    /// </summary>
    private RewardTypeDisplayRule GetDisplayRule(Reward reward)
    {
        // Check By Type and Subtype
        if (rewardIdRules.ContainsKey(reward.rewardType))
        {
            if (rewardIdRules[reward.rewardType].ContainsKey(reward.rewardId))
            {
                return rewardIdRules[reward.rewardType][reward.rewardId];
            }
        }

        // Check by Type
        if (rewardTypeRules.ContainsKey(reward.rewardType))
        {
            return rewardTypeRules[reward.rewardType];
        }

        return defaultDisplayRule;
    }
}
