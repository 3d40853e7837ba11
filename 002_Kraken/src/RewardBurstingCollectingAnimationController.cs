/*
 * Plays the reward-collect effect. PlayAnimation moves this view to the burst point, orders the
 * rewards and starts one coroutine per reward. Each coroutine takes icons and an amount label from
 * the pools that match the reward, scatters them to random points inside a burst area, flies them
 * to the matching top HUD element and returns them to their pools. Resources and jewels go at
 * once, and other rewards follow one interval apart. The reward picked to finish also lowers the
 * optional blocking layer and fires the finish callback.
 */
using JALMELIO.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0649

public class RewardBurstingCollectingAnimationController : AbstractViewController
{
    public delegate void AnimationFinishedCallback();

    [Header("Bursting Resource Icon Pools")]
    public ObjectPool goldIconPool;
    public ObjectPool foodIconPool;
    public ObjectPool oreIconPool;
    public ObjectPool jewelIconPool;
    public ObjectPool genericRewardIconPool;

    [Header("Bursting Resource Amount Text Pools")]
    public ObjectPool goldAmountTextPool;
    public ObjectPool foodAmountTextPool;
    public ObjectPool oreAmountTextPool;
    public ObjectPool jewelAmountTextPool;

    [Header("Bursting Resource Icon Burst Area")]
    public RectTransform goldBurstArea;
    public RectTransform foodBurstArea;
    public RectTransform oreBurstArea;
    public RectTransform jewelBurstArea;
    public RectTransform genericRewardBurstArea;

    [Header("Bursting Resource Animation Parameters")]
    public float resourceBurstDuration;
    public float resourceMoveDuration;
    public Vector3 resourceBurstTargetScale;
    public AnimationCurve resourceBurstCurve;
    public AnimationCurve resourceBurstScaleCurve;
    public AnimationCurve resourceMoveCurve;
    
    /// <summary>
    /// Icon count grows with the logarithm of the amount in this base: an amount of 100 with base 4
    /// gives ceil(3.32) = 4 icons.
    /// </summary>
    public int amountToResourceIconLogBase = 4;

    /// <summary>
    /// A negative value leaves the icon count uncapped; zero or more caps it.
    /// </summary>
    public int maxResourceIconCount = -1;

    public float rewardsOtherThanResourceBurstingInterval = 0.5f;

    [Header("UI")]
    public GameObject blockingLayer;
    /// <summary>
    /// Counts blocking animations still running, so overlapping calls keep the layer up until the
    /// last of them ends.
    /// </summary>
    private int blockingLayerCount;

    private Transform topHUDGoldTransform;
    private Transform topHUDFoodTransform;
    private Transform topHUDOreTransform;
    private Transform topHUDJewelTransform;
    private Transform topHUDProfileAvatarTransform;

    private RectTransform canvasRect;

    protected override void Start()
    {
        base.Start();

        // Targets are cached from the screen controller's top HUD, so it must exist when Start
        // runs. Rewards other than resources and jewels fly to the profile button.
        TopHudController topHudController = KrakenScreenController.Instance.topHud;
        topHUDGoldTransform = topHudController.goldMeter.icon.transform;
        topHUDFoodTransform = topHudController.foodMeter.icon.transform;
        topHUDOreTransform = topHudController.stoneMeter.icon.transform;
        topHUDJewelTransform = topHudController.jewelMeter.icon.transform;
        topHUDProfileAvatarTransform = topHudController.profileButton.transform;

        canvasRect = GetComponentInParent<Canvas>().GetComponent<RectTransform>();
    }

    public void PlayAnimation(IList<Reward> rewards, Vector3 burstingPosition, bool isWorldPosition)
    {
        PlayAnimation(rewards, burstingPosition, isWorldPosition, false, null);
    }

    public void PlayAnimation(IList<Reward> rewards, Vector3 burstingPosition, bool isWorldPosition, bool blocking, AnimationFinishedCallback animationFinishedCallback)
    {
        // An empty list fires the callback at once and never touches the blocking layer.
        if (rewards.Count == 0) {
            if (animationFinishedCallback != null) {
                animationFinishedCallback();
            }
            return;
        }

        if (isWorldPosition)
        {
            RectTransform rectTransform = (RectTransform)transform;
            Vector2 screenPosition = Camera.main.WorldToViewportPoint(burstingPosition);
            // Maps the viewport point (0..1 on each axis) to an offset from the canvas centre. On
            // a 1920×1080 canvas, viewport (0.75, 0.25) gives (480, −270).
            Vector2 canvasPosition = new Vector2(screenPosition.x * canvasRect.sizeDelta.x - (canvasRect.sizeDelta.x * 0.5f), screenPosition.y * canvasRect.sizeDelta.y - (canvasRect.sizeDelta.y * 0.5f));
            rectTransform.anchoredPosition = canvasPosition;
        }
        else
        {
            // A screen-space point is used as the position directly.
            transform.position = burstingPosition;
        }

        float delay = 0f;

        Reward lastBurstRewards = null;
        // This pass picks the reward that carries the callback: the last reward other than a
        // resource or jewel, as those burst at once and the others after them. The first resource
        // or jewel adds one interval to the delay.
        foreach (Reward reward in rewards)
        {
            if (reward.rewardType == Reward.Type.RESOURCE || reward.rewardType == Reward.Type.JEWEL)
            {
                if (delay == 0f)
                {
                    delay += rewardsOtherThanResourceBurstingInterval;
                }
                continue;
            }

            lastBurstRewards = reward;
        }

        // When the list holds only resources and jewels, the first reward carries the callback and
        // the blocking release.
        Reward lastRewardToReturn = lastBurstRewards != null? lastBurstRewards: rewards[0];

        // The counter is raised before the coroutines start, so it is already up when one of them
        // ends at once and lowers it.
        if (blocking)
        {
            blockingLayer.SetActive(true);
            blockingLayerCount++;
        }

        foreach (Reward reward in rewards)
        {
            // The match is by reference against the one reward chosen above.
            if (reward == lastRewardToReturn)
            {
                StartCoroutine(AnimateLastCollectReward(reward.rewardType, reward.rewardId, reward.amount, delay, blocking, animationFinishedCallback));   
            }
            else
            {
                StartCoroutine(AnimateCollectReward(reward.rewardType, reward.rewardId, reward.amount, delay));
            }

            // Trace with rewards [gold, item A, item B] and an interval of 0.5. The first pass set
            // delay to 0.5. Gold starts with 0.5 but its branch never waits, A starts at 0.5, B at
            // 1.0, and B carries the callback.
            if (reward.rewardType != Reward.Type.RESOURCE && reward.rewardType != Reward.Type.JEWEL)
            {
                delay += rewardsOtherThanResourceBurstingInterval;
            }
        }
    }

    private IEnumerator AnimateLastCollectReward(Reward.Type rewardType, int rewardId, int amount, float delay, bool wasBlocking, AnimationFinishedCallback animationFinishedCallback)
    {
        // Yielding the inner coroutine makes the release and the callback wait until this reward's
        // icons have reached the HUD and been returned, or until the inner coroutine stops early.
        yield return AnimateCollectReward(rewardType, rewardId, amount, delay);

        if (wasBlocking)
        {
            blockingLayerCount--;
            // The layer hides only when no other blocking call is still running.
            if (blockingLayerCount == 0)
            {
                blockingLayer.SetActive(false);
            }
        }

        if (animationFinishedCallback != null)
        {
            animationFinishedCallback();
        }
    }

    private IEnumerator AnimateCollectReward(Reward.Type rewardType, int rewardId, int amount, float delay)
    {
        // An amount of 0 spawns no icons and an amount of 1 spawns one. Larger amounts use the log
        // rule, e.g. 16 with base 4 gives 2. For resources and jewels, a count of 0 ends the
        // coroutine at the check below.
        int numOfResourceIconToSpawn = amount <= 1? amount : (int)Mathf.Ceil(Mathf.Log((float)amount, amountToResourceIconLogBase));
        if (maxResourceIconCount >= 0)
        {
            numOfResourceIconToSpawn = Mathf.Min(numOfResourceIconToSpawn, maxResourceIconCount);
        }
        IList<PoolableObject> iconObjects = new List<PoolableObject>();

        Transform targetPositionTransform = null;
        RectTransform targetBurstArea = null;
        TextMeshProUGUI targetAmountText = null;
        if (rewardType == Reward.Type.RESOURCE)
        {
            // For a resource, rewardId holds the ResourceType value. Types other than gold, food
            // and stone leave the targets null, so the check below ends the coroutine.
            ResourceType resourceType = (ResourceType)rewardId;
            if (resourceType == ResourceType.GOLD)
            {
                for (int i = 0; i < numOfResourceIconToSpawn; i++)
                {
                    iconObjects.Add(goldIconPool.GetObject<PoolableObject>());
                }
                targetPositionTransform = topHUDGoldTransform;
                targetBurstArea = goldBurstArea;
                targetAmountText = goldAmountTextPool.GetObject<TextMeshProUGUI>();
            }
            else if (resourceType == ResourceType.FOOD)
            {
                for (int i = 0; i < numOfResourceIconToSpawn; i++)
                {
                    iconObjects.Add(foodIconPool.GetObject<PoolableObject>());
                }
                targetPositionTransform = topHUDFoodTransform;
                targetBurstArea = foodBurstArea;
                targetAmountText = foodAmountTextPool.GetObject<TextMeshProUGUI>();
            }
            else if (resourceType == ResourceType.STONE)
            {
                for (int i = 0; i < numOfResourceIconToSpawn; i++)
                {
                    iconObjects.Add(oreIconPool.GetObject<PoolableObject>());
                }
                targetPositionTransform = topHUDOreTransform;
                targetBurstArea = oreBurstArea;
                targetAmountText = oreAmountTextPool.GetObject<TextMeshProUGUI>();
            }
        }
        else if (rewardType == Reward.Type.JEWEL)
        {
            for (int i = 0; i < numOfResourceIconToSpawn; i++)
            {
                iconObjects.Add(jewelIconPool.GetObject<PoolableObject>());
            }
            targetPositionTransform = topHUDJewelTransform;
            targetBurstArea = jewelBurstArea;
            targetAmountText = jewelAmountTextPool.GetObject<TextMeshProUGUI>();
        }
        else
        {
            // Only this branch waits for delay; resource and jewel bursts start on the first
            // frame.
            yield return new WaitForSeconds(delay);

            PoolableObject iconObject = genericRewardIconPool.GetObject<PoolableObject>();
            iconObjects.Add(iconObject);
            Image iconImage = iconObject.GetComponent<Image>();
            // The sprite arrives through the callback, so the icon may start moving before its
            // image is set.
            AssetStore.Instance.GetRewardIconAssetAsync(this, rewardType, rewardId, SizeVarientSprite.Size.SMALL, delegate(Sprite rewardSprite) {
                iconImage.sprite = rewardSprite;
            }, true);

            targetPositionTransform = topHUDProfileAvatarTransform;
            targetBurstArea = genericRewardBurstArea;
            // A label from the jewel text pool gives the later steps something to move. It is
            // hidden because generic rewards show no amount.
            targetAmountText = jewelAmountTextPool.GetObject<TextMeshProUGUI>();
            targetAmountText.gameObject.SetActive(false);
        }

        // Catches unknown resource types and a zero icon count, ending the coroutine before
        // anything moves.
        if (iconObjects.Count == 0 || targetPositionTransform == null || targetBurstArea == null || targetAmountText == null)
        {
            yield break;
        }

        targetAmountText.text = KrakenUtility.FormatDecimal((long)amount, true, true);
        Vector3 amountTextStartPosition = targetAmountText.transform.position;
        Vector3 amountTextStartScale = targetAmountText.transform.localScale;

        // Every icon starts from where the first one sits, which is the position the cleanup below
        // resets pooled objects to.
        Vector3 startPosition = iconObjects[0].transform.position;
        Vector3 startScale = iconObjects[0].transform.localScale;

        IList<Vector3> randomTargetPositions = new List<Vector3>();
        Vector3[] poolRectCorners = new Vector3[4];
        targetBurstArea.GetWorldCorners(poolRectCorners);
        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so these
        // differences are the area's world width and height.
        float width = poolRectCorners[3].x - poolRectCorners[0].x;
        float height = poolRectCorners[1].y - poolRectCorners[0].y;
        for (int i = 0; i < iconObjects.Count; i++)
        {
            float randomXwithinPoolRect = UnityEngine.Random.Range(0f, width);
            float randomYwithinPoolRect = UnityEngine.Random.Range(0f, height);
            randomTargetPositions.Add(new Vector3(poolRectCorners[0].x + randomXwithinPoolRect, poolRectCorners[0].y + randomYwithinPoolRect, startPosition.z));
        }

        Vector3 targetBurstAreaPosition = targetBurstArea.transform.position;

        float burstStartTime = Time.time;
        float timePassedRatio;
        while (true)
        {
            // The ratio runs from 0 upward and may pass 1 on the last frame. LerpUnclamped lets
            // the curve's value at that point set the final pose before the break.
            timePassedRatio = (Time.time - burstStartTime)/ resourceBurstDuration;

            for (int i = 0; i < iconObjects.Count; i++)
            {
                iconObjects[i].transform.position = Vector3.LerpUnclamped(startPosition, randomTargetPositions[i], resourceBurstCurve.Evaluate(timePassedRatio));
                iconObjects[i].transform.localScale = Vector3.LerpUnclamped(startScale, resourceBurstTargetScale, resourceBurstScaleCurve.Evaluate(timePassedRatio));
            }

            targetAmountText.transform.position = Vector3.LerpUnclamped(amountTextStartPosition, targetBurstAreaPosition, resourceBurstCurve.Evaluate(timePassedRatio));
            targetAmountText.transform.localScale = Vector3.LerpUnclamped(amountTextStartScale, resourceBurstTargetScale, resourceBurstScaleCurve.Evaluate(timePassedRatio));

            if (timePassedRatio >= 1)
            {
                break;
            }

            // Yielding 0 resumes the coroutine on the next frame.
            yield return 0;
        }

        // The move phase starts from wherever each icon ended the burst, which is the random
        // target it reached.
        IList<Vector3> currentStartPositions = new List<Vector3>();
        for (int i = 0; i < iconObjects.Count; i++)
        {
            currentStartPositions.Add(iconObjects[i].transform.position);
        }

        Vector3 amountTextCurrentStartPosition = targetAmountText.transform.position;

        float moveStartTime = Time.time;
        while (true)
        {
            timePassedRatio = (Time.time - moveStartTime) / resourceMoveDuration;

            for (int i = 0; i < iconObjects.Count; i++)
            {
                // The target position is read every frame, so the icons follow the HUD element if
                // it moves.
                iconObjects[i].transform.position = Vector3.LerpUnclamped(currentStartPositions[i], targetPositionTransform.position, resourceMoveCurve.Evaluate(timePassedRatio));
            }

            targetAmountText.transform.position = Vector3.LerpUnclamped(amountTextCurrentStartPosition, targetPositionTransform.position, resourceMoveCurve.Evaluate(timePassedRatio));

            if (timePassedRatio >= 1)
            {
                break;
            }

            yield return 0;
        }

        // Positions and scales are reset before objects go back to their pools, because the next
        // run reads the first icon's position and scale as its start values.
        foreach (PoolableObject iconObject in iconObjects)
        {
            ((RectTransform)iconObject.transform).anchoredPosition = Vector3.zero;
            iconObject.transform.localScale = Vector3.one;
            iconObject.Destroy();
        }

        ((RectTransform)targetAmountText.transform).anchoredPosition = Vector3.zero;
        targetAmountText.transform.localScale = Vector3.one;
        targetAmountText.GetComponent<PoolableObject>().Destroy();
    }
}
