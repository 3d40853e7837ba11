/*
 * Animates a speech bubble that shows one QuestInfoData at a time. SetContent records a target,
 * and CheckTargetContent compares it with what is shown. It either loads the target and starts the
 * show animation, or, if a bubble is already up, starts a hide and keeps the target for
 * afterwards. Update runs only while the component is enabled, timing everything from
 * animationStart. On show, the background scales up and then the content fades in. On hide, the
 * content fades out and the background shrinks. When a show ends, shouldHide is set, and
 * HidePrompt is scheduled unless a collect button waits for a click. So shouldHide means the next
 * animation is a hide.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpeechBubbleController : MonoBehaviour
{
    [Header("Text Size")]
    public Text textContent;
    /// <summary>
    /// Candidate widths are tried in order. The first one at which the wrapped message fits within
    /// that width becomes the preferred width.
    /// </summary>
    public int[] textWidthPresets;
    public LayoutElement textLayout;

    [Header("Animation Components")]
    public UICollider contentCollider;
    public RectTransform scaleTransform;
    public RectTransform contentTransform;
    public CanvasGroup[] contentGroups;
    public RectTransform backgroundTransform;

    [Header("Animation Curves")]
    public AnimationCurve hideCurveX;
    public AnimationCurve hideCurveY;
    public AnimationCurve hideCurveText;
    [Space]
    public ButtonStyleController collectButton;
    public RewardBurstingCollectingAnimationControllerDriver rewardBurstingDriver;
    
    [Space]
    public AnimationCurve showCurveX;
    public AnimationCurve showCurveY;
    public AnimationCurve showCurveText;
    [Space] 
    public float contentDelay = 0.15f;
    public float contentDuration = 0.05f;
    public float scaleDuration = 0.2f;
    public float contentDisplayDuration;
    
    /// <summary>
    /// Time.time at the start of the current show or hide. All interpolation fractions are measured
    /// from this value.
    /// </summary>
    private float animationStart;
    
    /// <summary>
    /// The target is what should be on screen and the current is what is loaded into the widgets.
    /// DisplayedQuestInfoData exposes the target.
    /// </summary>
    private QuestInfoData targetQuestInfoData;
    private QuestInfoData currentQuestInfoData;

    /// <summary>
    /// False means the next animation is a show. True means the bubble is up or hiding.
    /// </summary>
    private bool shouldHide;

    /// <summary>
    /// Alternates with each transition, so the appear and disappear sounds play once each.
    /// </summary>
    private bool lastAudioEventPlayedHidden = true;

    public QuestInfoData DisplayedQuestInfoData
    {
        get { return targetQuestInfoData; }
        private set { }
    }

    #region Unity

    void Awake()
    {
        // The bubble starts collapsed, transparent and with Update off until content is set.
        enabled = false;
        collectButton.gameObject.SetActive(false);
        foreach (CanvasGroup cg in contentGroups)
        {
            cg.alpha = 0;
        }

        backgroundTransform.anchorMin = Vector2.zero;
        scaleTransform.localScale = new Vector3(0, 0, 1);
    }

    void Update()
    {
        if (shouldHide)
        {
            // First element to hide is the content
            if (Time.time < animationStart + contentDuration)
            {
                // Fraction from 0 to 1 of the content fade, measured over contentDuration.
                float textInterpolator = (Time.time - animationStart) / contentDuration;

                float textFader = hideCurveText.Evaluate(textInterpolator);
                foreach (CanvasGroup cg in contentGroups)
                {
                    cg.alpha = 1 - textFader;
                }

                scaleTransform.localScale = Vector3.one;
            }
            else
            {
                foreach (CanvasGroup cg in contentGroups)
                {
                    cg.alpha = 0;
                }
            }

            // Second element to hide is the background
            float backgroundStart = animationStart + contentDuration + contentDelay - scaleDuration;
            // The background shrink ends contentDelay after the content fade. Example with the
            // defaults 0.05, 0.15 and 0.2: backgroundStart equals animationStart, the fade ends at
            // +0.05 and the shrink ends at +0.2.
            if (Time.time < backgroundStart + scaleDuration)
            {
                float backgroundInterpolator = (Time.time - backgroundStart) / scaleDuration;
                Vector2 backgroundFader = new Vector2(1 - hideCurveX.Evaluate(backgroundInterpolator), 1 - hideCurveY.Evaluate(backgroundInterpolator));

                // Each axis of contentSize is the fraction of the content rect beyond the minimum
                // text size. Example: minWidth 100 and width 400 give 0.75. anchorMin moves from 0
                // toward that value as the background fades, shrinking it toward the minimum box.
                Vector2 contentSize = new Vector2(1 - textLayout.minWidth / contentTransform.rect.width,
                    1 - textLayout.minHeight / contentTransform.rect.height);

                backgroundTransform.anchorMin = new Vector2(contentSize.x * (1 - backgroundFader.x), contentSize.y * (1 - backgroundFader.y));
                scaleTransform.localScale = new Vector3(backgroundFader.x, backgroundFader.y, 1);
                contentCollider.DelayedRefresh();
            }
            else
            {
                backgroundTransform.anchorMin = new Vector2(1 - textLayout.minWidth / contentTransform.rect.width,
                    1 - textLayout.minHeight / contentTransform.rect.height);

                scaleTransform.localScale = new Vector3(0, 0, 1);
            }

            // The hide finishes when both parts are done. Then Update stops, the next animation
            // becomes a show, and a target kept during the hide is loaded.
            if (Time.time > Mathf.Max(backgroundStart + scaleDuration, animationStart + contentDuration))
            {
                enabled = false;
                shouldHide = false;

                CheckTargetContent();
            }

            if (!lastAudioEventPlayedHidden)
            {
                AudioController.Instance.PlayInterfaceQuestHudBubbleDisappear();
                lastAudioEventPlayedHidden = true;
            }
        }
        else
        {
            // First element to appear is the background
            if (Time.time < animationStart + scaleDuration)
            {
                float backgroundInterpolator = (Time.time - animationStart) / scaleDuration;
                Vector2 backgroundFader = new Vector2(showCurveX.Evaluate(backgroundInterpolator), showCurveY.Evaluate(backgroundInterpolator));

                Vector2 contentSize = new Vector2(1 - textLayout.minWidth / contentTransform.rect.width,
                    1 - textLayout.minHeight / contentTransform.rect.height);

                backgroundTransform.anchorMin = new Vector2(contentSize.x * (1 - backgroundFader.x), contentSize.y * (1 - backgroundFader.y));
                scaleTransform.localScale = new Vector3(backgroundFader.x, backgroundFader.y, 1);
                contentCollider.DelayedRefresh();
            }
            else
            {
                backgroundTransform.anchorMin = Vector2.zero;
                scaleTransform.localScale = Vector3.one;
            }

            // Second element to appear is the content
            if (Time.time < animationStart + contentDelay + contentDuration)
            {
                // Before contentDelay has passed, this fraction is negative, so the content fade
                // starts only after the background has had that head start.
                float textInterpolator = (Time.time - animationStart - contentDelay) / contentDuration;

                float textFader = showCurveText.Evaluate(textInterpolator);
                foreach (CanvasGroup cg in contentGroups)
                {
                    cg.alpha = textFader;
                }
            }
            else
            {
                foreach (CanvasGroup cg in contentGroups)
                {
                    cg.alpha = 1;
                }
            }

            // With the defaults, the show lasts max(0.2, 0.15 + 0.05) = 0.2 seconds.
            float showDuration = Mathf.Max(scaleDuration, contentDelay + contentDuration);
            if (Time.time > animationStart + showDuration)
            {
                shouldHide = true;
                enabled = false;

                if (currentQuestInfoData == null || !currentQuestInfoData.shouldShowCollectButton)
                {
                    // Drops any earlier scheduled HidePrompt, then schedules an automatic hide
                    // after contentDisplayDuration. Messages with a collect button stay up until
                    // clicked.
                    CancelInvoke();
                    Invoke("HidePrompt", contentDisplayDuration);
                }

                // shouldHide is already true here, so if the target changed during the show, this
                // starts a hide and keeps the new target.
                CheckTargetContent();
            }

            if (lastAudioEventPlayedHidden)
            {
                AudioController.Instance.PlayInterfaceQuestHudBubbleAppear();
                lastAudioEventPlayedHidden = false;
            }
        }
    }

    public void OnDisable()
    {
        // When this holds, the bubble snaps straight to its collapsed end state instead of staying
        // part-way through a hide.
        if (enabled && shouldHide)
        {
            foreach (CanvasGroup cg in contentGroups)
            {
                cg.alpha = 0;
            }

            backgroundTransform.anchorMin = new Vector2(1 - textLayout.minWidth / contentTransform.rect.width,
                1 - textLayout.minHeight / contentTransform.rect.height);

            scaleTransform.localScale = new Vector3(0, 0, 1);
            enabled = false;
            shouldHide = false;
        }
    }

    #endregion

    /// <summary>
    /// Clears both data slots and restarts the timer with Update on. Whether this plays as a hide
    /// or a show comes from shouldHide, not from this method.
    /// </summary>
    private void HidePrompt()
    {
        collectButton.gameObject.SetActive(false);
        currentQuestInfoData = null;
        targetQuestInfoData = null;
        enabled = true;
        animationStart = Time.time;
        CancelInvoke();
    }

    #region Processing

    public bool SetContent(QuestInfoData element, bool skipAnimation = false)
    {
        // While an animation runs, only the target is recorded. The end of that animation calls
        // CheckTargetContent to pick it up.
        targetQuestInfoData = element;

        if (!enabled)
        {
            CancelInvoke();
            // With skipAnimation, the content is loaded first, so current equals target and
            // CheckTargetContent finds nothing to animate. The text is swapped in place.
            if (skipAnimation && targetQuestInfoData != null)
            {
                UpdateContent();
            }

            CheckTargetContent();
        }

        return element != null;
    }

    private void UpdateContent()
    {
        currentQuestInfoData = targetQuestInfoData;

        for (int i = 0; i < textWidthPresets.Length; i++)
        {
            // Each preset is measured by generating the text inside a box of half that size. If
            // the preferred height comes out below the preset, that preset is taken. If no preset
            // passes, preferredWidth keeps its previous value.
            if (textContent.cachedTextGenerator.GetPreferredHeight(currentQuestInfoData.msg,
                        textContent.GetGenerationSettings(new Vector2(textWidthPresets[i] / 2f, textWidthPresets[i] / 2f)))
                        < textWidthPresets[i])
            {
                textLayout.preferredWidth = (float)textWidthPresets[i];
                break;
            }
        }

        textContent.text = currentQuestInfoData.msg;

        if (currentQuestInfoData.shouldShowCollectButton)
        {
            collectButton.gameObject.SetActive(true);
            collectButton.interactable = true;
        }
        else
        {
            collectButton.gameObject.SetActive(false);
        }

        // Audio plays only once per data object, because the flag lives on the data and not on the
        // bubble.
        if (currentQuestInfoData.audioAsset != null && !currentQuestInfoData.audioAssetPlayed)
        {
            AudioController.Instance.PlayDialogueGobbledyGook(currentQuestInfoData.audioAsset, currentQuestInfoData.msg);
            currentQuestInfoData.audioAssetPlayed = true;
        }
    }

    private void CheckTargetContent()
    {
        // Nothing happens when the target is already loaded. That makes repeated calls with the
        // same element harmless.
        if (currentQuestInfoData != targetQuestInfoData)
        {
            collectButton.gameObject.SetActive(false);
            if (!shouldHide)
            {
                if (targetQuestInfoData != null)
                {
                    UpdateContent();
                    enabled = true;
                    animationStart = Time.time;
                }
                else
                {
                    // With no target while the bubble is hidden, only the current slot is cleared
                    // and no animation starts.
                    currentQuestInfoData = null;
                }
            }
            else
            {
                // HidePrompt clears the target too, so the replacement is kept aside and restored,
                // and it is shown after the hide ends.
                QuestInfoData pendingTarget = targetQuestInfoData;
                HidePrompt();
                targetQuestInfoData = pendingTarget;
            }
        }
    }

    #endregion

    #region Event Handling

    public void OnBubbleClick()
    {
        // A click hides the bubble unless its message shows a collect button. In that case the
        // button must be used instead.
        if (currentQuestInfoData != null && !currentQuestInfoData.shouldShowCollectButton)
        {
            HidePrompt();
        }
        else if (currentQuestInfoData == null)
        {
            HidePrompt();
        }
    }

    #endregion
}
