/*
 * Animates one dragon's experience gain on a level-up card. Setup records the hero before and
 * after, finds the level ranges that hold each experience total, and draws the bar and labels at
 * the old state. After StartAnimation raises the Show flag, OnShowAnimationFinished begins a loop.
 * StartRollUpProgressBar fills one level segment, and the progress animator then calls
 * OnRollUpComplete, which moves the range up one level id and repeats until the target level is
 * filled before calling the stored callback. Each segment also restarts the "+ XP" counter, which
 * Update counts down frame by frame.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DragonLevelUpItemController : MonoBehaviour {

    public Image dragonIcon;
    public ParticleSystem dragonParticles;
    public ProgressBarStyleController progressBar;
    public ProgressBarAnimationController progressBarAnimator;
    public GameObject levelUpIndicator;
    public TMPro.TMP_Text xpAdded;
    public TMPro.TMP_Text originalLevel;
    public TMPro.TMP_Text achievedLevel;
    public Animator animator;
    public Canvas uiCanvas;

    /// <summary>
    /// Seconds for each bar segment and for each matching countdown of the XP counter, so a gain
    /// spanning several levels takes this long once per segment.
    /// </summary>
    public float progressBarRollupDurationPerLevel = 0.25f;

    private Action animationFinishedCallback;

    private int originalDragonLevelId;
    private int targetDragonLevelId;
    /// <summary>
    /// The range the bar is filling now. It starts as the original range, and OnRollUpComplete
    /// moves it up one level id per segment.
    /// </summary>
    private HeroLevelRange animatingDragonLevelRange;

    private UserHero originalUserHero;
    private UserHero newUserHero;
    private HeroLevelCurve levelCurve;

    private long xpAddedStart;
    private long xpAddedEnd;
    /// <summary>
    /// Time.time when the current counter segment began, or 0 when no counter animation is running;
    /// Update treats 0 as idle.
    /// </summary>
    private float xpAddedAnimationStarted;

    /// <summary>
    /// experienceUsed is the part of experienceGained already consumed by earlier segments, so
    /// experienceGained - experienceUsed is what the counter still shows when a segment starts.
    /// </summary>
    private long experienceGained;
    private long experienceUsed;

    private void OnDestroy() {
        // Cancels any Invoke still pending on this component, such as InternalStartAnimation.
        CancelInvoke();
    }

    public void Setup(UserHero originalUserHero, UserHero newUserHero) {
        this.originalUserHero = originalUserHero;
        this.newUserHero = newUserHero;

        // Have to do this here since the asset controller could be cleaned without the object being destroyed
        AssetStore.Instance.GetHeroListAssetAsync(this, newUserHero.HeroRank, (sprite) => {
            dragonIcon.sprite = sprite;
        }, true);

        // Can be zero. Then the first segment starts and ends at the old total, the counter runs
        // from 0 to 0, and it hides on the next frame.
        experienceGained = newUserHero.experience - originalUserHero.experience;

        levelCurve = originalUserHero.LevelCurve;

        HeroLevelRange originalLevelRange = levelCurve.GetLevelRangeForExperience(originalUserHero.experience);
        HeroLevelRange newLevelRange = levelCurve.GetLevelRangeForExperience(newUserHero.experience);

        // Levels are identified by the lower id of their range. OnRollUpComplete steps from
        // originalDragonLevelId to targetDragonLevelId by adding 1, so the stepping relies on
        // consecutive ids in levelCurve.levels.
        originalDragonLevelId = originalLevelRange.lowerId;
        targetDragonLevelId = newLevelRange.lowerId;
        animatingDragonLevelRange = originalLevelRange;

        // Before any animation, the bar is scaled to the original level's experience bounds and
        // filled to the starting total.
        progressBar.Setup(originalLevelRange.lowerLevel.experienceRequired, originalLevelRange.upperLevel.experienceRequired);
        progressBar.SetProgress(originalUserHero.experience);

        xpAdded.text = String.Format("+ {0} XP", KrakenUtility.FormatDecimal(experienceGained));

        originalLevel.text = String.Format("Lv {0}", KrakenUtility.FormatDecimal(originalUserHero.level));
        achievedLevel.text = String.Format("Lv {0}", KrakenUtility.FormatDecimal(newUserHero.level));

        xpAdded.gameObject.SetActive(true);
        levelUpIndicator.gameObject.SetActive(false);

        var particleSystemRenderer = dragonParticles.GetComponent<ParticleSystemRenderer>();
        // Puts the card's canvas on the particles' sorting layer, one order above them, so the UI
        // draws over the particle effect.
        uiCanvas.sortingLayerName = particleSystemRenderer.sortingLayerName;
        uiCanvas.sortingOrder = dragonParticles.GetComponent<ParticleSystemRenderer>().sortingOrder + 1;
    }

    private void Update() {
        // Start xp added animation
        if (xpAddedAnimationStarted != 0) {
            long xpAddedAmount;
            // Fraction of the segment that has elapsed. Counting 250 down to 200 with the default
            // 0.25 s, after 0.125 s this is 0.5 and Lerp shows 225.
            float xpAddedAnimationTime = (Time.time - xpAddedAnimationStarted) / progressBarRollupDurationPerLevel;

            // Roll up
            if (xpAddedAnimationTime >= 1.0f) {
                // Snaps to the end value and clears the start time so later frames skip the
                // animation.
                xpAddedAnimationStarted = 0;
                xpAddedAmount = xpAddedEnd;
            }
            else {
                xpAddedAmount = (long) Mathf.RoundToInt(Mathf.Lerp(xpAddedStart, xpAddedEnd, xpAddedAnimationTime));
            }

            // Remove the counter when complete
            if (xpAddedAmount > 0) {
                xpAdded.text = String.Format("+ {0} XP", KrakenUtility.FormatDecimal(xpAddedAmount));
            }
            else {
                // A value of 0 or less means all gained experience has been counted down, so the
                // counter hides and the animator's Finished flag is raised.
                xpAdded.gameObject.SetActive(false);
                animator.SetBool("Finished", true);
            }
        }
    }

    public void StartAnimation(Action animationFinishedCallback) {
        this.animationFinishedCallback = animationFinishedCallback;
        // Raises Show through Invoke with no delay instead of directly in this call; OnDestroy's
        // CancelInvoke drops it if the card is destroyed first.
        Invoke("InternalStartAnimation", 0f);
    }

    private void InternalStartAnimation() {
        animator.SetBool("Show", true);
    }

    /// <summary>
    /// Entry point of the segment loop: the first StartRollUpProgressBar call chains onward through
    /// OnRollUpComplete, and the rolling sound starts alongside it.
    /// </summary>
    public void OnShowAnimationFinished() {
        StartRollUpProgressBar();

        AudioController.Instance.PlayInterfaceHeroLevelUpProgressBarRolling();
    }

    /// <summary>
    /// Picks the segment for the current range: first goes from the old XP to the level top (or to
    /// the new XP when no level is gained), last from the level bottom to the new XP, and any
    /// between fills a whole level.
    /// </summary>
    private void StartRollUpProgressBar() {

        // Start rolling up to the next level
        if (animatingDragonLevelRange.lowerId == originalDragonLevelId) {
            // Worked example with levels at 0, 100, 250 and 450 XP, going from 50 to 300 XP. This
            // first segment runs 50 to 100 (counter 250 to 200). The middle branch fills 100 to
            // 250 (200 to 50), and the final branch runs 250 to 300 (50 to 0).
            long segmentEnd = originalDragonLevelId == targetDragonLevelId ? newUserHero.experience : animatingDragonLevelRange.upperLevel.experienceRequired;
            long xpLeftToAdd = segmentEnd - originalUserHero.experience;

            RollUpProgressBar(originalUserHero.experience, segmentEnd, animatingDragonLevelRange);
            StartXPAddedAnimation(experienceGained - experienceUsed, experienceGained - experienceUsed - xpLeftToAdd);

            // Recording the consumed amount lets the next segment's counter start exactly where
            // this one ends.
            experienceUsed += xpLeftToAdd;
        }
        // At the final level
        else if (animatingDragonLevelRange.lowerId == targetDragonLevelId) {
            long xpLeftToAdd = newUserHero.experience - animatingDragonLevelRange.lowerLevel.experienceRequired;

            RollUpProgressBar(animatingDragonLevelRange.lowerLevel.experienceRequired, newUserHero.experience, animatingDragonLevelRange);
            StartXPAddedAnimation(experienceGained - experienceUsed, experienceGained - experienceUsed - xpLeftToAdd);

            experienceUsed += xpLeftToAdd;
        }
        // Need to roll up skipping a level bar
        else {
            long xpLeftToAdd = animatingDragonLevelRange.upperLevel.experienceRequired - animatingDragonLevelRange.lowerLevel.experienceRequired;

            RollUpProgressBar(animatingDragonLevelRange.lowerLevel.experienceRequired, animatingDragonLevelRange.upperLevel.experienceRequired, animatingDragonLevelRange);
            StartXPAddedAnimation(experienceGained - experienceUsed, experienceGained - experienceUsed - xpLeftToAdd);

            experienceUsed += xpLeftToAdd;
        }
    }

    private void RollUpProgressBar(float startingValue, float endingValue, HeroLevelRange range) {
        // Rescales the bar to this range's bounds before each segment, since successive segments
        // cover different levels.
        progressBar.Setup(range.lowerLevel.experienceRequired, range.upperLevel.experienceRequired);

        // The animator reports completion through OnRollUpComplete, which drives the next segment,
        // and its other callback through OnRollUpFull.
        progressBarAnimator.StartAccumulating(startingValue, endingValue, progressBarRollupDurationPerLevel,
            new ProgressBarAnimationController.Callback(OnRollUpComplete),
            new ProgressBarAnimationController.Callback(OnRollUpFull));
    }

    private void OnRollUpComplete() {
        int currentLevelId = animatingDragonLevelRange.lowerId;
        // Builds the next range from ids next and next+1 while next does not pass the target, so
        // the last segment filled has lower id equal to targetDragonLevelId. If an id has no
        // entry, TryGetValue leaves that item null.
        int nextLevelId = currentLevelId + 1;

        // There's more levels up to level up to, roll up the progress bar again
        if (nextLevelId <= targetDragonLevelId) {
            int lowerLevelId = nextLevelId;
            int upperLevelId = nextLevelId + 1;

            levelCurve.levels.TryGetValue(lowerLevelId, out HeroLevelCurveItem newLowerLevel);
            levelCurve.levels.TryGetValue(upperLevelId, out HeroLevelCurveItem newUpperLevel);
            HeroLevelRange newRange = new HeroLevelRange(upperLevelId, newUpperLevel, lowerLevelId, newLowerLevel);
            
            animatingDragonLevelRange = newRange;

            StartRollUpProgressBar();
        }
        // Done levelling up
        else {
            // Stops the rolling sound cue and reports completion. The callback may be null, which
            // is what the level-up modal passes.
            AudioController.Instance.TriggerCueInterfaceHeroLevelUpProgressBarRolling();

            if (animationFinishedCallback != null)
                animationFinishedCallback();
        }
    }

    private void OnRollUpFull() {
        // Plays the level popup and the filled sound each time the progress animator invokes this
        // callback.
        animator.SetTrigger("LevelPopup");

        AudioController.Instance.PlayInterfaceHeroLevelUpProgressBarFilled();
    }

    private void StartXPAddedAnimation(long startValue, long endValue) {
        // A new start time restarts the counter, so Update interpolates from startValue to
        // endValue over one segment's duration.
        xpAddedStart = startValue;
        xpAddedEnd = endValue;
        xpAddedAnimationStarted = Time.time;
    }
}
