/*
 * Pooled UI item that shows one reward's icon and tweens its anchored position and scale. The
 * Reward setter loads the icon asynchronously. Animate records the current transform as the start
 * and enables the component, and Update then advances the tween each frame until it reaches the
 * end and disables itself. A single timed callback, set with AddTimedCallback before Animate,
 * fires once partway through, and Destroy stops everything and clears the item before calling the
 * base Destroy.
 */
using System;
using JALMELIO.Utility;

using UnityEngine;
using UnityEngine.UI;

public class ChestRevealRewardController : PoolableObject
{
    private Reward _reward;

    /// <summary>
    /// Assigning the same reward does nothing. A different reward clears this item's queried assets
    /// before the large icon for it is requested, and null blanks the icon.
    /// </summary>
    public Reward Reward {
        get { return _reward; }
        set {
            if (_reward != value) {
                _reward = value;

                assetStore.ClearQueriedAssets(this);

                if (value != null) {
                    assetStore.GetRewardIconAssetAsync(this, _reward.rewardType, _reward.rewardId, SizeVarientSprite.Size.LARGE, (Sprite sprite) => {
                        rewardIcon.sprite = sprite;
                    }, true);
                } else {
                    rewardIcon.sprite = null;
                }
            }
        }
    }

    protected AssetStore assetStore {
        get { return AssetStore.Instance; }
    }

    [Header("Components")]
    public Image rewardIcon;
    public ParticleSystem sparkleMagicSystem;

    private RectTransform rectTransform;

    /// <summary>
    /// Disabled at creation so that Update runs only while a tween is active.
    /// </summary>
    protected override void Init(BaseObjectPool parent) {
        base.Init(parent);
        rectTransform = transform as RectTransform;
        enabled = false;
    }

    public void SnapPosition(Vector3 targetPosition, Vector3 targetScale) {
        rectTransform.anchoredPosition3D = targetPosition;
        rectTransform.localScale = targetScale;
    }

    private bool animating;

    private float duration;
    private float tweenStartTime;

    private Vector3 tweenStartPosition;
    private Vector3 tweenEndPosition;
    private Vector3 tweenStartScale;
    private Vector3 tweenEndScale;

    private AnimationCurve tweenCurveX;
    private AnimationCurve tweenCurveY;
    private AnimationCurve tweenCurveZ;
    private AnimationCurve tweenCurveScale;

    private bool timedCallbackTriggered;
    private System.Action timedCallback;
    private float timedCallbackTime;

    /// <summary>
    /// Only one callback is kept, and a later call replaces it. The default time of -1 makes it
    /// fire on the first animation step. It must be set before Animate, which checks whether a
    /// callback exists.
    /// </summary>
    public void AddTimedCallback(System.Action callback, float callbackTime = -1) {
        this.timedCallback = callback;
        this.timedCallbackTime = callbackTime;
    }

    /// <summary>
    /// The tween starts from wherever the item currently is. Any missing curve defaults to linear 0
    /// to 1, so passing only a scale curve moves the position in a straight line. The first step
    /// runs immediately.
    /// </summary>
    public void Animate(Vector3 endPosition, Vector3 endScale, float duration, AnimationCurve tweenCurveX = null, AnimationCurve tweenCurveY = null,
        AnimationCurve tweenCurveZ = null, AnimationCurve tweenCurveScale = null, bool sparkleMagic = false) {
        timedCallbackTriggered = timedCallback == null;

        tweenStartTime = Time.time;

        tweenStartPosition = rectTransform.anchoredPosition3D;
        tweenEndPosition = endPosition;
        tweenStartScale = rectTransform.localScale;
        tweenEndScale = endScale;

        this.duration = duration;

        if (sparkleMagic && sparkleMagicSystem != null) {
            sparkleMagicSystem.Play();
        }

        this.tweenCurveX = tweenCurveX != null ? tweenCurveX : AnimationCurve.Linear(0, 0, 1, 1);
        this.tweenCurveY = tweenCurveY != null ? tweenCurveY : AnimationCurve.Linear(0, 0, 1, 1);
        this.tweenCurveZ = tweenCurveZ != null ? tweenCurveZ : AnimationCurve.Linear(0, 0, 1, 1);
        this.tweenCurveScale = tweenCurveScale != null ? tweenCurveScale : AnimationCurve.Linear(0, 0, 1, 1);

        animating = true;

        EvaluateAnimationStep();
    }

    /// <summary>
    /// The tween fraction t is elapsed time over duration; for example, duration 0.5 with 0.2
    /// elapsed gives t = 0.4. Position uses LerpUnclamped, so curve values outside 0..1 overshoot
    /// the path, while Vector3.Lerp clamps the scale.
    /// </summary>
    private void EvaluateAnimationStep() {
        float time = (Time.time - tweenStartTime) / duration;

        // At or past the end, the curves are read at exactly 1, so the final pose does not depend
        // on how late the frame came.
        if (time >= 1.0f) {
            if (sparkleMagicSystem != null) {
                sparkleMagicSystem.Stop();
            }

            rectTransform.anchoredPosition3D = new Vector3(
                Mathf.LerpUnclamped(tweenStartPosition.x, tweenEndPosition.x, tweenCurveX.Evaluate(1.0f)),
                Mathf.LerpUnclamped(tweenStartPosition.y, tweenEndPosition.y, tweenCurveY.Evaluate(1.0f)),
                Mathf.LerpUnclamped(tweenStartPosition.z, tweenEndPosition.z, tweenCurveZ.Evaluate(1.0f)));

            rectTransform.localScale = Vector3.Lerp(tweenStartScale, tweenEndScale, tweenCurveScale.Evaluate(1.0f));

            animating = false;
        } else {
            rectTransform.anchoredPosition3D = new Vector3(
                Mathf.LerpUnclamped(tweenStartPosition.x, tweenEndPosition.x, tweenCurveX.Evaluate(time)),
                Mathf.LerpUnclamped(tweenStartPosition.y, tweenEndPosition.y, tweenCurveY.Evaluate(time)),
                Mathf.LerpUnclamped(tweenStartPosition.z, tweenEndPosition.z, tweenCurveZ.Evaluate(time)));

            rectTransform.localScale = Vector3.Lerp(tweenStartScale, tweenEndScale, tweenCurveScale.Evaluate(time));
        }

        // Callback time is compared in the same normalised units: callbackTime 0.2 with duration
        // 0.5 fires once t reaches 0.4. It fires at most once per Animate.
        if (!timedCallbackTriggered && (timedCallbackTime / duration) <= time) {
            timedCallback();
            timedCallbackTriggered = true;
        }

        // Disabling the component stops the Update calls once the tween is done.
        enabled = animating;
    }

    void Update () {
        EvaluateAnimationStep();
    }
    
    /// <summary>
    /// _reward is reset directly, not through the setter, so the next Reward assignment after reuse
    /// always counts as a change and loads the icon.
    /// </summary>
    public override bool Destroy() {
        Logging.Log("{0}: Destroy", Logging.GetLogPrefix(this));

        timedCallback = null;

        tweenCurveX = null;
        tweenCurveY = null;
        tweenCurveScale = null;

        animating = false;
        enabled = false;

        if (sparkleMagicSystem != null) {
            sparkleMagicSystem.Clear();
        }

        assetStore.ClearQueriedAssets(this);
        rewardIcon.sprite = null;
        _reward = null;
        return base.Destroy();
    }    
}
