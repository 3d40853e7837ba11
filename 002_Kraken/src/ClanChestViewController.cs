/*
 * Shows one clan chest as a reusable table cell. Setup picks the matching style and stores the
 * data, then SetupInfo sorts the rewards, fills in the name, status text and button, and starts an
 * asynchronous chest prefab request. When the prefab arrives, ChestPrefabCallback instantiates it
 * under chestTransform, caches its animator, glow and skinned renderers, and sets their
 * projection. DisplayChestAndRewards then runs once per Setup, from the callback or from OnEnable,
 * whichever sees an active animator. It either plays the reveal animation and emits rewards one by
 * one on timed coroutines, or freezes the opened pose and lays the rewards out, while Update eases
 * the reward strip's scroll position.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ClanChestViewController : Tacticsoft.TableViewCell {
	/// <summary>
	/// Seconds in one day (86400). A chest with this many seconds left or fewer, and not yet
	/// expired, is labelled "Expiring soon!".
	/// </summary>
	const int CHEST_EXPIRE_NOTIFY_TIME = 60 * 60 * 24; // 1 day
	/// <summary>
	/// Update stops easing the scroll once it is closer than this to the target normalized
	/// position.
	/// </summary>
	const float SCROLLRECT_LERP_EPSILON = 0.001f;

	public enum StyleEnum {
		DEFAULT,
		BLUE
	}
	/// <summary>
	/// Visual settings for one StyleEnum value; Setup copies the first entry whose style matches
	/// into the private style field.
	/// </summary>
	[System.Serializable] public struct ClanChestViewStyle {
		public StyleEnum style;
		public Sprite backgroundSprite;
		public Color thanksNameColor;
		public Color expireTimeColor;
		public Color separatorColor;
	}
	
	[Header("Chest Details")]
	public Image background;
	public Image separator;
	public Transform chestTransform;
	public TextMeshProUGUI chestName;
	public TextMeshProUGUI chestThanks;
    public ButtonStyleController chestButton;
	public TextMeshProUGUI chestButtonText;
	public Image chestStarIcon;
    
    [Header("Rewards")]
    public Transform chestRewardContent;
    public GameObject chestRewardPrefab;

    public float emitRewardWaitTime;
    public float bounceBackWaitTime;	
	public float scrollSpeed;
	public ScrollRectEx scrollRect;
    /// <summary>
    /// Each type's index in this list is its sort rank, so earlier types are shown first; types not
    /// listed rank after every listed one.
    /// </summary>
    [SerializeField] public List<Reward.Type> rewardDisplayPriority;
	
	[Header("Style")]
	public ClanChestViewStyle[] styles;
	/// <summary>
	/// If no entry in styles matches, this keeps its earlier value: the default struct on a fresh
	/// cell, or the previous style on a reused one.
	/// </summary>
	ClanChestViewStyle style;

    // data.
    IClanChestViewDelegate viewDelegate;
    UserClanChest userClanChest;
    
    List<RewardGenericUIController> rewardControllers = new List<RewardGenericUIController>();
    /// <summary>
    /// Filled from rewardDisplayPriority by SortRewards; entries are overwritten on each call, not
    /// cleared.
    /// </summary>
    Dictionary<Reward.Type, int> rewardSortValue = new Dictionary<Reward.Type, int>();

    GameObject chestInstance;
    bool isMonsterChest;
    bool rewardCollected;
    bool chestOpenAnimation;
    /// <summary>
    /// Makes DisplayChestAndRewards do its work only once per Setup; Setup resets it to false.
    /// </summary>
    bool chestAnimationStateUpdated;
    ChestRevealAnimationHooks chestController;
    Animator animator;
    ParticleSystem chestGlow;
    SkinnedMeshRenderer[] skinnedMeshRenderers;
    List<Reward> sortedRewards;

    float updatedHorizontalNormalizedPosition;
    /// <summary>
    /// Set by RewardsScrollTo and cleared by UpdateScrollHorizentalNormalizedPosition once the
    /// scroll is within SCROLLRECT_LERP_EPSILON of the target.
    /// </summary>
    bool needUpdateSrollRectHorizontalPosition;

    float targetPositionX;
    /// <summary>
    /// The chest's X is captured once and reused, so later calls keep the first X unless
    /// overridePosition asks for a fresh one.
    /// </summary>
    bool targetPositionUpdated;

    /// <summary>
    /// Resets the animation guard before SetupInfo so a reused cell can display its new chest.
    /// SetupInfo must run last because it reads the stored chest and style.
    /// </summary>
    public void Setup(IClanChestViewDelegate viewDelegate, UserClanChest userClanChest, bool isMonsterChest = false,
                      bool chestOpenAnimation = false, GameObject scrollRectParent = null, StyleEnum style = StyleEnum.DEFAULT) {
        this.viewDelegate = viewDelegate;
        this.userClanChest = userClanChest;
        this.isMonsterChest = isMonsterChest;
        this.chestOpenAnimation = chestOpenAnimation;
        chestAnimationStateUpdated = false;

        var scrollRectEx = GetComponentInChildren<ScrollRectEx>();
        scrollRectEx.parentScrollRectGameObject = scrollRectParent;

		foreach(var s in styles) {
			if(style == s.style) {
				this.style = s;
				break;
			}
		}

		SetupInfo();
    }

    public void CollectClanChest() {
        viewDelegate.CollectChest(userClanChest);
    }

    /// <summary>
    /// Builds a position from the cached X, a Y of 0 and the chest's current Z. It passes that
    /// position to UIProjectionCameraController for every material of each cached skinned renderer.
    /// </summary>
    void UpdateProjectionMatrixForChestPrefabs (bool overridePosition = false) {
        if (chestTransform == null) {
            return;
        }

        if (!targetPositionUpdated || overridePosition) {
            targetPositionX = chestTransform.position.x;
            targetPositionUpdated = true;
        }

        Vector3 newPosition = new Vector3(targetPositionX, 0, chestTransform.position.z);
        if (skinnedMeshRenderers != null) {
            foreach (SkinnedMeshRenderer renderer in skinnedMeshRenderers) {
                if (renderer != null && renderer.materials != null) {
                    SingletonBehaviour<UIProjectionCameraController>.Instance.SetupProjectionMatrixForMaterials(renderer.materials, newPosition, Color.white);
                }
            }
        }
    }

    /// <summary>
    /// Clears any earlier chest first so repeated callbacks do not stack instances. The scale is
    /// copied before parenting with world position kept, and the instance is then centred on
    /// chestTransform. The prefab must carry ChestRevealAnimationHooks.
    /// </summary>
    void ChestPrefabCallback(GameObject chestPrefab) {
        ClearChestPrefab();
        chestInstance = Instantiate(chestPrefab);
        chestInstance.transform.localScale = chestTransform.localScale;
        chestInstance.transform.SetParent(chestTransform, true);
        chestInstance.transform.localPosition = Vector3.zero;

        chestController = chestInstance.GetComponent<ChestRevealAnimationHooks>();
        animator = chestController.animator;
        chestGlow = chestController.instancedGlowParticle;
        skinnedMeshRenderers = chestInstance.GetComponentsInChildren<SkinnedMeshRenderer>();

        UpdateProjectionMatrixForChestPrefabs();

        // If the script is active, means it needs to update. If not, it will wait for OnEnabled to called.
        if (animator.isActiveAndEnabled) {
            DisplayChestAndRewards();
        }
    }

    // Called by the UGUI system when the view coordinates change.
    protected void OnRectTransformDimensionsChange() {
        // Passes true so the cached X is re-read after a layout change.
        UpdateProjectionMatrixForChestPrefabs(true);
    }

    void Update() {
        if (!needUpdateSrollRectHorizontalPosition) {
            return;
        }

        UpdateScrollHorizentalNormalizedPosition();
    }

    void UpdateScrollHorizentalNormalizedPosition() {
        // Eases by a factor of scrollSpeed * deltaTime each frame: with scrollSpeed 5 at 60 fps,
        // about 8% of the remaining gap closes per frame. A factor of 1 or more reaches the target
        // at once.
        scrollRect.horizontalNormalizedPosition = Mathf.Lerp(scrollRect.horizontalNormalizedPosition, updatedHorizontalNormalizedPosition, scrollSpeed * Time.deltaTime);
        if (Mathf.Abs(scrollRect.horizontalNormalizedPosition - updatedHorizontalNormalizedPosition) < SCROLLRECT_LERP_EPSILON) {
            needUpdateSrollRectHorizontalPosition = false;
        }
    }

    void RewardsScrollToLeft() {
        RewardsScrollTo(0);
    }

    void RewardsScrollToRight() {
        RewardsScrollTo(1);
    }

    /// <summary>
    /// 0 is the left end of the reward strip and 1 the right end; Update does the actual movement.
    /// </summary>
    void RewardsScrollTo(float normalizedPosition) {
        needUpdateSrollRectHorizontalPosition = true;
        updatedHorizontalNormalizedPosition = normalizedPosition;
    }

    /// <summary>
    /// Reward i waits i * emitRewardWaitTime; with a wait of 0.2 s, reward 3 appears at 0.6 s. It
    /// is parented into the strip only now, and the strip scrolls right so the newest reward is in
    /// view. The count checks skip a controller if the list was cleared or shortened during the
    /// wait.
    /// </summary>
    IEnumerator EmitChestRewards(int index) {
        yield return new WaitForSeconds(index * emitRewardWaitTime);

        if (rewardControllers.Count > index) {
            rewardControllers[index].gameObject.transform.SetParent(chestRewardContent, false);
        }
        RewardsScrollToRight();
        if (rewardControllers.Count > index) {
            rewardControllers[index].Emit();
        }
    }

    /// <summary>
    /// Called with the reward count, so the glow stops one wait step after the last reward, whose
    /// index is count - 1.
    /// </summary>
    IEnumerator FadeOutParticleEffects(int index) {
        yield return new WaitForSeconds(index * emitRewardWaitTime);
        if(chestGlow)
            chestGlow.Stop();
    }
    
    /// <summary>
    /// Waits one step past the last reward plus bounceBackWaitTime, then eases the strip back to
    /// the first reward.
    /// </summary>
    IEnumerator ScrollBackToFirstReward(int index) {
        yield return new WaitForSeconds(index * emitRewardWaitTime + bounceBackWaitTime);
        RewardsScrollToLeft();
    }

    public void UpdateChestAnimationStateEmit() {
        UpdateChestAnimationState(true);
    }

    /// <summary>
    /// Depends on sortedRewards from SortRewards. With emit, instances stay unparented until
    /// EmitChestRewards places them; without it, they go straight into chestRewardContent.
    /// </summary>
    public void UpdateChestAnimationState(bool emit) {
        this.chestThanks.enabled = false;
        this.chestName.enabled = false;
        ClearRewardPrefabs();

        for (int i = 0; i < sortedRewards.Count; ++i) {
            var instance = Object.Instantiate(chestRewardPrefab);
            var rewardController = instance.GetComponent<RewardGenericUIController>();
            rewardControllers.Add(rewardController);
            rewardControllers[i].SetUp(sortedRewards[i], true, emit, null);

            if (emit) {
                StartCoroutine(EmitChestRewards(i));
            } else {
                instance.transform.SetParent(chestRewardContent, false);
            }
        }

        if (emit) {
            StartCoroutine(FadeOutParticleEffects(sortedRewards.Count));
            // The scroll back is started only when there are more than three rewards.
            if (sortedRewards.Count > 3) {
                StartCoroutine(ScrollBackToFirstReward(sortedRewards.Count));
            }
        }
    }

    /// <summary>
    /// With an opening animation, the reveal plays and its callback emits the rewards. With an
    /// already collected chest, the animator is frozen at the end of "chest_opening" (time 1, speed
    /// 0) and the rewards are shown without emission. Otherwise nothing beyond the chest itself is
    /// shown.
    /// </summary>
    void DisplayChestAndRewards() {
        if (chestAnimationStateUpdated) {
            return;
        }
        chestAnimationStateUpdated = true;

        RewardsScrollToLeft();

        // Need to display oepn chest deaprture or just opted chest.
        if (chestOpenAnimation) {
            ClearRewardPrefabs();
            chestController.StartChestRevealAnimation(UpdateChestAnimationStateEmit);
        } else if (rewardCollected) {
            animator.speed = 0;
            animator.Play("chest_opening", 0, 1.0f);
            UpdateChestAnimationState(false);
        }
    }

    void OnEnable() {
        // animator is set only in ChestPrefabCallback, so before the prefab arrives this does
        // nothing and the callback takes over.
        if (animator) {
            DisplayChestAndRewards();
        }
    }

    /// <summary>
    /// Compares by priority rank first, then equipment type from the tech tree when both are
    /// equipment and both ids are found, then rarity, then rewardId. For example, with priority [A,
    /// B], A ranks 0 and B ranks 1, and all other types tie at int.MaxValue and fall through to
    /// rarity and id.
    /// </summary>
    void SortRewards() {
        for (int i = 0; i < rewardDisplayPriority.Count; ++i) {
            rewardSortValue[rewardDisplayPriority[i]] = i;
        }

        sortedRewards = new List<Reward>(userClanChest.rewards);
        sortedRewards.Sort(delegate(Reward r1, Reward r2) {
            int rewardType1 = int.MaxValue;
            int rewardType2 = int.MaxValue;

            if (!rewardSortValue.TryGetValue(r1.rewardType, out rewardType1)) {
                rewardType1 = int.MaxValue;
            }
            if (!rewardSortValue.TryGetValue(r2.rewardType, out rewardType2)) {
                rewardType2 = int.MaxValue;
            }

            int compare = rewardType1.CompareTo(rewardType2);
            if (compare == 0 && r1.rewardType == Reward.Type.EQUIPMENT && r2.rewardType == Reward.Type.EQUIPMENT) {
                ExperienceUnit e1, e2;
                var techTreeStore = TechTreeStore.Instance;
                if (techTreeStore.techTree.equipment.TryGetValue(r1.rewardId, out e1) && techTreeStore.techTree.equipment.TryGetValue(r2.rewardId, out e2)) {
                    compare = e1.type.CompareTo(e2.type);
                }
            }

            if (compare == 0) {
                compare = Reward.GetRarity(r1.rewardType, r1.rewardId).CompareTo(Reward.GetRarity(r2.rewardType, r2.rewardId));
            }

            if (compare == 0) {
                compare = r1.rewardId.CompareTo(r2.rewardId);
            }
            return compare;
        });
    }

    void SetupInfo () {
        // Drops assets queried under this cell before requesting a new chest prefab below.
        AssetStore.Instance.ClearQueriedAssets(this);

        if (chestThanks) {
            chestThanks.enabled = true;
        }
        if (chestName) {
            chestName.enabled = true;
        }
        background.sprite = style.backgroundSprite;
        separator.color = style.separatorColor;

        SortRewards();
        var clanChest = userClanChest.ClanChest;
        if (clanChest != null) {
            rewardCollected = userClanChest.collected;
            // Expired means fewer than zero seconds remain, so 5 seconds past the date is expired.
            // With no expiredDate, the expression uses 86401, which is positive, so the chest is
            // never expired.
            bool chestExpired =  ( userClanChest.expiredDate == null ? ((int) CHEST_EXPIRE_NOTIFY_TIME + 1) : ((int) TimeSyncStore.Instance.TimeRemained(userClanChest.expiredDate.Value).TotalSeconds) )< 0;
            // Either expiry or collection switches the button to its "Clear" state below.
            bool collected = chestExpired || rewardCollected;

            AssetStore.Instance.GetChestPrefabAsync(this, clanChest.displayedAsset, ChestPrefabCallback);
            if (chestName != null) {
                chestName.text = clanChest.name;
            }
            if (chestThanks != null) {
	            // Applies when 0 to 86400 seconds remain; for example, 3600 seconds left shows
	            // "Expiring soon!".
	            if (chestExpired == false && userClanChest.expiredDate != null && (int) TimeSyncStore.Instance.TimeRemained(userClanChest.expiredDate.Value).TotalSeconds <= CHEST_EXPIRE_NOTIFY_TIME) { //1 day : 86400  , a hour : 3600
		            chestThanks.text = "Expiring soon!";
		            chestThanks.color = style.expireTimeColor;
	            } else if (chestExpired == true) {
		            chestThanks.text = "Chest has expired";
		            chestThanks.color = style.expireTimeColor;
		            // Greys the "_Color" of every material on the skinned renderers cached when
		            // this runs.
		            if (skinnedMeshRenderers != null) {
			            foreach (SkinnedMeshRenderer renderer in skinnedMeshRenderers) {
				            if (renderer != null && renderer.materials != null) {
					            foreach (Material material in renderer.materials) {
						            if (material != null) {
							            material.SetColor("_Color", Color.grey);
						            }
					            }
				            }
			            }
		            }
	            } else {
		            string thanksUsername = UserStore.Instance.gameUser.username;
		            // World PvE chests show the current user with a star when thanksUsername is
		            // empty or equal to that user; otherwise the named user is shown without a
		            // star.
		            if (userClanChest.ClanChest.DropsFromWorldPve) {
			            if(string.IsNullOrEmpty(userClanChest.thanksUsername) || userClanChest.thanksUsername.Equals(thanksUsername)) {
				            chestThanks.text = thanksUsername;
				            this.chestStarIcon.enabled = true;
			            } else {
				            chestThanks.text = userClanChest.thanksUsername;
                            this.chestStarIcon.enabled = false;
                        }
                    }
                    else {
			            chestThanks.text = userClanChest.thanksUsername;
                        this.chestStarIcon.enabled = false;
                    }
		            chestThanks.color = style.thanksNameColor;
	            }
            }
            if (chestButton != null) {
                chestButton.SetStyle(collected ? ButtonStyleEnum.BLUE_RIGHT_ARROW : ButtonStyleEnum.PRIMARY_RIGHT_ARROW);
                chestButtonText.text = collected ? "Clear" : "Open!";
            }
        } else {
            // With no ClanChest, the default prefab and a placeholder name are shown, and the
            // thanks line is hidden.
            AssetStore.Instance.GetDefaultChestPrefab(this, ChestPrefabCallback);
            if (chestName != null) {
                chestName.text = "Unknown Chest";
            }
			if (chestThanks != null) {
	            chestThanks.gameObject.SetActive(false);
			}
        }
    }

    /// <summary>
    /// Cancels pending asset queries and destroys the chest and reward instances before the base
    /// class stores the cell for reuse.
    /// </summary>
    public override void StoreForReuse() {
        AssetStore.Instance.ClearQueriedAssets(this);
        ClearChestPrefab();
        ClearRewardPrefabs();
        base.StoreForReuse();
    }

    void ClearChestPrefab() {
        foreach (Transform child in this.chestTransform) {
			// Deactivated first because Destroy only takes effect at the end of the frame, so the
			// child would otherwise stay visible until then.
			child.gameObject.SetActive(false);
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Reward instances still waiting to be emitted are not yet under chestRewardContent, so only
    /// the Clear calls reach them.
    /// </summary>
    void ClearRewardPrefabs() {
        foreach (var rewardController in rewardControllers) {
            rewardController.Clear();
        }
        rewardControllers.Clear();

        foreach (Transform child in this.chestRewardContent) {

			child.gameObject.SetActive(false);
            Destroy(child.gameObject);
        }
    }
}
