/*
 * Runs a modal that opens a chest and reveals its rewards one at a time. Setup stores the chest
 * name and reward packet, sorts the rewards and queues them. OnShow mutes the matching toast
 * categories, switches the music and requests the chest prefab; when the prefab arrives,
 * ChestPrefabCallback spawns the chest under chestPlacement. Each RevealChestReward call starts
 * the chest opening, asks the chest to emit the next reward, or, once the queue is empty, shrinks
 * the last item and closes the modal. EmitNewChestReward moves the next reward into a pooled item
 * and flies it in while retiring the previous one, and OnHide undoes what OnShow set up.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class ChestRevealModalController : KrakenModalController
{
	/// <summary>
	/// Inspector pair naming one toast category to suppress while a reward of the given type is in
	/// the chest; Awake folds these pairs into rewardToastDisables.
	/// </summary>
	[System.Serializable]
	public class RewardToToastRelation {
		[SerializeField]
		public Reward.Type rewardType;
		
		[SerializeField]
		public ToastType toastType;
	}
	
	[Header("Controls")]
    public List<RewardToToastRelation> rewardToastDisableRelations = new List<RewardToToastRelation>();
	
	/// <summary>
	/// Rewards still to be shown, in display order; filled by Setup, drained by EmitNewChestReward
	/// and emptied by OnHide.
	/// </summary>
	private Queue<Reward> rewardQueue;
	private string displayContainerName;
    private RewardCollectingPacket displayPacket;
	
    [Header("Components")]
    public ObjectPool rewardAnimationPool;
    public ChestRevealRewardDetailsController rewardDetailsReveal;
    
    [Space]
    public GameObject itemsRemainingContainer;
    public Text itemsRemainingText;
    
    [Space]
    public RectTransform chestPlacement;

    public RectTransform itemStartPosition;
    public RectTransform itemEndPosition;
    public Vector3 itemHorizontalOffset;

    [Header("Reveal Animation")]
    public AnimationCurve itemAnimationCurveX;
    public AnimationCurve itemAnimationCurveY;
    public AnimationCurve itemAnimationCurveScale;
    
    [Space]
    public float revealDuration;
    public float nameRevealTime;

    [Header("Hide Animation")]
    public AnimationCurve hideAnimationCurveScale;
    
    [Space]
    public float hideDuration;
    public float nameHideTime;
	
	
	/// <summary>
	/// Reward type to its display rank, taken from the shared RewardDisplayOrder asset and read
	/// only by the sort in Setup.
	/// </summary>
	private Dictionary<Reward.Type, int> rewardSortValue;
	/// <summary>
	/// Several relations for one reward type merge into one set here, and a repeated toast type for
	/// the same reward type collapses in the HashSet.
	/// </summary>
	private Dictionary<Reward.Type, HashSet<ToastType>> rewardToastDisables;
	
	protected override void Awake() {
		base.Awake();
		rewardQueue = new Queue<Reward>();
		
		rewardSortValue = SingletonScriptableObject<RewardDisplayOrder>.Instance.sortOrderByType;
		rewardToastDisables = new Dictionary<Reward.Type, HashSet<ToastType>>();
		
		foreach (var pair in rewardToastDisableRelations) {
			HashSet<ToastType> disabledToasts = null;
			
			if (!rewardToastDisables.TryGetValue(pair.rewardType, out disabledToasts)) {
				disabledToasts = new HashSet<ToastType>();
				rewardToastDisables[pair.rewardType] = disabledToasts;
			}
			
			disabledToasts.Add(pair.toastType);
		}
	}

    /// <summary>
    /// Expects args[0] to be the chest container name (anything that is not a string gives null)
    /// and args[1] to be a RewardCollectingPacket; the cast throws for any other type. The packet's
    /// list is sorted in place, so the packet itself ends up in display order.
    /// </summary>
    public override void Setup(params object[] args) {
		displayContainerName = args[0] as string;
		displayPacket = (RewardCollectingPacket) args[1];
		
		// Rewards are ordered by display rank, and ties are broken in turn. Two equipment rewards
		// compare by their tech tree entry's type, a step skipped if either ID is missing. Then
		// come rarity and finally reward ID. Example: two rewards with equal rank that are not
		// both equipment, with rarities 3 and 1, end up as 1 then 3.
		displayPacket.collectedRewards.Sort((Reward r1, Reward r2) => {
			int sortOrder1 = int.MaxValue, sortOrder2 = int.MaxValue;
			rewardSortValue.TryGetValue(r1.rewardType, out sortOrder1);
			rewardSortValue.TryGetValue(r2.rewardType, out sortOrder2);
			
			int result = sortOrder1.CompareTo(sortOrder2);
			
			// The arbitrary int ordering in the enum does not translate directly into categories. The sorting 
			// by category also requires sub ordering. We will make an assumption that any nonspecified 
			// ordering within reward types does not matter. So for now I am going to put equipment here until
			// a more clearly defined scheme can be made. A current old version is also ordered this way as well.
			if (result == 0 && 
				r1.rewardType == Reward.Type.EQUIPMENT && 
				r2.rewardType == Reward.Type.EQUIPMENT &&
				Singleton<TechTreeStore>.Instance.techTree.equipment.TryGetValue(r1.rewardId, out var exp1) &&
				Singleton<TechTreeStore>.Instance.techTree.equipment.TryGetValue(r2.rewardId, out var exp2))
			{
				result = exp1.type.CompareTo(exp2.type);
			}
			
			if (result == 0) {
				result = Reward.GetRarity(r1.rewardType, r1.rewardId).CompareTo(Reward.GetRarity(r2.rewardType, r2.rewardId));
			}
			
			// Order by ID is just a fallback for the other sort values.
			if (result == 0) {
				result = r1.rewardId.CompareTo(r2.rewardId);
			}
			
			return result;
		});

		// Clearing first keeps rewards from an earlier Setup out of this run.
		rewardQueue.Clear();
        
		foreach (Reward reward in displayPacket.collectedRewards) {
			rewardQueue.Enqueue(reward);
		}
	}
    
    /// <summary>
    /// Null until the async prefab callback spawns the chest, and null again after OnHide.
    /// </summary>
    private ChestRevealAnimationHooks chestController;
    /// <summary>
    /// pendingChestOpen is set in OnShow and cleared once the chest starts opening.
    /// pendingChestReward blocks new emit requests while one is in flight, and EmitNewChestReward
    /// clears it.
    /// </summary>
    private bool pendingChestOpen;
    private bool pendingChestReward;

    /// <summary>
    /// Advances the reveal by one step per call. The first call after the chest has loaded starts
    /// the opening animation and hands it EmitNewChestReward for the first reward. Later calls ask
    /// the chest for the next reward unless one is already pending. Because OnShow sets
    /// pendingChestReward, calls made before the chest loads do nothing while rewards remain.
    /// </summary>
    public void RevealChestReward() {
		if (pendingChestOpen && rewardQueue.Count > 0 && chestController != null) {
			chestController.StartChestRevealAnimation(EmitNewChestReward);
			pendingChestOpen = false;
		} else if (rewardQueue.Count > 0) {
            if (!pendingChestReward) {
                pendingChestReward = true;
                // pendingChestReward only turns false inside EmitNewChestReward, which follows the
                // chest opening, so the chest exists whenever this line is reached.
                chestController.EmitNewReward();
    
                // The request sound gets the rarity of the reward about to come out; Peek reads it
                // without removing it from the queue.
                int rarity = Reward.GetRarity(rewardQueue.Peek().rewardType, rewardQueue.Peek().rewardId);
                AudioController.Instance.PlayOneshot("animation.chest.reward_request", new Dictionary<string, float>() { { "rarity", rarity } });
            }
		} else {
            // Queue is empty: the displayed item is retired, and the modal closes hideDuration
            // seconds later, when the shrink finishes.
            if (oldRewardItem != null) {
                oldRewardItem.Destroy();
                oldRewardItem = null;
            }

            if (newRewardItem != null) {
                oldRewardItem = newRewardItem;
                newRewardItem = null;

                // The end point is taken from itemEndPosition's space into this modal's local
                // space, so the hide starts from the resting spot at end scale.
                oldRewardItem.SnapPosition(transform.InverseTransformPoint(itemEndPosition.TransformPoint(itemEndPosition.anchoredPosition3D)), itemEndPosition.localScale);

                oldRewardItem.AddTimedCallback(() => {
                    if (KrakenScreenController.Instance != null) {
                        KrakenScreenController.Instance.HideModal<ChestRevealModalController>();
                    }
                }, hideDuration);
                rewardDetailsReveal.HideReward(oldRewardItem.Reward);

                oldRewardItem.Animate(
                    transform.InverseTransformPoint(itemEndPosition.TransformPoint(itemEndPosition.anchoredPosition3D)),
                    Vector3.zero,
                    hideDuration,
                    null,
                    null,
                    null,
                    hideAnimationCurveScale,
                    false);
            } else if (KrakenScreenController.Instance != null) {
                KrakenScreenController.Instance.HideModal<ChestRevealModalController>();
            }
		}
	}
	
	private SkinnedMeshRenderer[] skinnedMeshRenderers;
	
	/// <summary>
	/// A prefab that arrives after OnHide is ignored, because displayPacket is then null, and so is
	/// any arrival once a chest already exists. The chest takes chestPlacement's scale before it is
	/// parented with its world position kept, and is then centred on the placement.
	/// </summary>
	private void ChestPrefabCallback(GameObject chestPrefab) {
		if (displayPacket == null || chestController != null) {
			return;
		}
		GameObject chestObject = GameObject.Instantiate(chestPrefab);
        chestController = chestObject.GetComponent<ChestRevealAnimationHooks>();        
        chestController.transform.localScale = chestPlacement.localScale;
        chestController.transform.SetParent(chestPlacement, true);
        chestController.transform.localPosition = Vector3.zero;
		
		skinnedMeshRenderers = chestObject.GetComponentsInChildren<SkinnedMeshRenderer>();
		
		foreach (SkinnedMeshRenderer skinnedMeshRenderer in skinnedMeshRenderers) {
			// Each skinned mesh's materials get the UI projection setup, tinted white and based on
			// this modal's world position.
			SingletonBehaviour<UIProjectionCameraController>.Instance.SetupProjectionMatrixForMaterials(skinnedMeshRenderer.materials, this.gameObject.transform.position, Color.white);
		}
	}

	/// <summary>
	/// Must follow Setup, since it reads displayPacket and the queue that Setup filled.
	/// </summary>
	public override void OnShow() {
		base.OnShow();
		
		if (KrakenScreenController.Instance != null) {
			// disableSources makes each reward type's toast set apply once, however many rewards
			// share that type.
			HashSet<Reward.Type> disableSources = new HashSet<Reward.Type>();
			
			foreach (Reward reward in displayPacket.collectedRewards) {
				HashSet<ToastType> disabledToasts = null;
												
				if (!disableSources.Contains(reward.rewardType) && rewardToastDisables.TryGetValue(reward.rewardType, out disabledToasts)) {					
					foreach (ToastType toast in disabledToasts) {
						KrakenScreenController.Instance.toastOverlay.DisableCategory(toast);
					}
					
					disableSources.Add(reward.rewardType);
				}
			}
			
			KrakenScreenController.Instance.toastOverlay.SetPaused(true);
		}
		
		SingletonBehaviour<BackgroundAudioSequenceController>.Instance.StopBackgroundAudio();
		AudioController.Instance.PlayEvent("animation.chest.music");
		
        // Set so that RevealChestReward ignores emit requests until the chest has loaded and its
        // opening delivers the first reward.
        pendingChestReward = true;
        itemsRemainingContainer.SetActive(rewardQueue.Count > 0);
        itemsRemainingText.text = string.Format("{0}", rewardQueue.Count);

        // The chest loads asynchronously. pendingChestOpen lets the first RevealChestReward after
        // it arrives start the opening.
        AssetStore.Instance.GetChestPrefabAsync(this, displayContainerName, ChestPrefabCallback);
        pendingChestOpen = true;
	}
    
    /// <summary>
    /// Reverses OnShow: toasts resume, the same categories are re-enabled under the same
    /// once-per-type rule, and background audio returns.
    /// </summary>
    public override void OnHide() {
        base.OnHide();

		if (KrakenScreenController.Instance != null) {
			KrakenScreenController.Instance.toastOverlay.SetPaused(false);
			HashSet<Reward.Type> enableSources = new HashSet<Reward.Type>();
												
			if (displayPacket.collectedRewards != null) {
				foreach (Reward reward in displayPacket.collectedRewards) {
					HashSet<ToastType> disabledToasts = null;
												
					if (!enableSources.Contains(reward.rewardType) && rewardToastDisables.TryGetValue(reward.rewardType, out disabledToasts)) {					
						foreach (ToastType toast in disabledToasts) {
							KrakenScreenController.Instance.toastOverlay.EnableCategory(toast);
						}
						
						enableSources.Add(reward.rewardType);
					}
				}
			}
		}
		
		SingletonBehaviour<BackgroundAudioSequenceController>.Instance.ResumeBackgroundAudio();
		AudioController.Instance.StopEvent("animation.chest.music");

        rewardDetailsReveal.Clean();

        // With the packet nulled, a chest prefab that arrives after hiding is ignored by
        // ChestPrefabCallback.
        displayContainerName = null;
        displayPacket = null;

		if (chestController != null) {
			chestController.StartChestRevealAnimation(null);
			GameObject.Destroy(chestController.gameObject);
			chestController = null;
		}
		
		rewardQueue.Clear();
		
        if (oldRewardItem != null) {
            oldRewardItem.Destroy();
            oldRewardItem = null;
        }

        if (newRewardItem != null) {
            newRewardItem.Destroy();
            newRewardItem = null;
        }
    }
	
    /// <summary>
    /// oldRewardItem is the item shrinking away and newRewardItem the one on display. Each step
    /// destroys the old one, demotes the new one and takes a fresh one from the pool.
    /// </summary>
    private ChestRevealRewardController oldRewardItem;
    private ChestRevealRewardController newRewardItem;

    /// <summary>
    /// Shows the next queued reward. Dequeue throws on an empty queue, so callers reach this only
    /// while rewards remain. Clearing pendingChestReward lets the next RevealChestReward request
    /// another reward.
    /// </summary>
    public void EmitNewChestReward() {
        pendingChestReward = false;

        if (oldRewardItem != null) {
            oldRewardItem.Destroy();
            oldRewardItem = null;
        }

        if (newRewardItem != null) {
            oldRewardItem = newRewardItem;
            newRewardItem = null;

            // This hide point adds the end transform's offsetMin and offsetMax to its anchored
            // position, unlike the final hide in RevealChestReward.
            oldRewardItem.SnapPosition(transform.InverseTransformPoint(itemEndPosition.TransformPoint(itemEndPosition.anchoredPosition3D + (Vector3)itemEndPosition.offsetMin + (Vector3)itemEndPosition.offsetMax)), itemEndPosition.localScale);
            oldRewardItem.AddTimedCallback(() => {
				rewardDetailsReveal.HideReward(oldRewardItem.Reward);
			}, nameHideTime);
			
            oldRewardItem.Animate(
                transform.InverseTransformPoint(itemEndPosition.TransformPoint(itemEndPosition.anchoredPosition3D + (Vector3)itemEndPosition.offsetMin + (Vector3)itemEndPosition.offsetMax)),
                Vector3.zero,
                hideDuration,
                null,
                null,
                null,
                hideAnimationCurveScale,
                false);
        }

        newRewardItem = rewardAnimationPool.GetObject<ChestRevealRewardController>();	
        newRewardItem.Reward = rewardQueue.Dequeue();

        itemsRemainingContainer.SetActive(rewardQueue.Count > 0);
        itemsRemainingText.text = string.Format("{0}", rewardQueue.Count);
          
        // The new item starts at itemStartPosition with zero scale and grows to the end scale over
        // revealDuration. Its details appear nameRevealTime seconds into that span.
        newRewardItem.SnapPosition(transform.InverseTransformPoint(itemStartPosition.position), Vector3.zero);	
        
        newRewardItem.AddTimedCallback(() => {
			rewardDetailsReveal.RevealReward(newRewardItem.Reward,true);
		}, nameRevealTime);
		
		// The item lands itemHorizontalOffset away from itemEndPosition, with the X and Y curves
		// shaping its path and the sparkle effect playing.
		newRewardItem.Animate(
			transform.InverseTransformPoint(itemEndPosition.position) + itemHorizontalOffset,
			itemEndPosition.localScale,
			revealDuration,
			itemAnimationCurveX,
			itemAnimationCurveY,
			null,
			itemAnimationCurveScale,
			true);
        
        int rarity = Reward.GetRarity(newRewardItem.Reward.rewardType, newRewardItem.Reward.rewardId);
        AudioController.Instance.PlayOneshot("animation.chest.reward_reveal", new Dictionary<string, float>() { { "rarity", rarity } });
	}
}
