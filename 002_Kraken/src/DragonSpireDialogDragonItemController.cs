/*
 * Displays one dragon slot of the spire dialog: a dragon model or an egg, showcase backdrops
 * behind it, and a pillage sign while the hero is away. Setup always stores the dialog controller
 * and the hatch flag. While the item is visible, Setup swaps in the new hero and position and
 * reloads only the parts that changed. While it is hidden, Setup only records them, and
 * SetVisibility loads the assets when the item is shown and destroys them when it is hidden. Every
 * asset loads asynchronously, and each loader captures a generation counter that the matching
 * Destroy method increments. A callback that arrives after its group was torn down therefore
 * destroys the late instance instead of attaching it. Hatch, eat and celebrate requests are
 * forwarded to the loaded egg or dragon, and hatch completion is reported back to the dialog
 * controller.
 */
using System;
using System.Collections.Generic;
using JALMELIO;
using JALMELIO.Extension;
using JALMELIO.UI;
using JALMELIO.Utility;
using DG.Tweening;
using UnityEngine;
using Logger = JALMELIO.Utility.Logging;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class DragonSpireDialogDragonItemController : PoolableObject {
	/// <summary>
	/// Showcase backdrop assets are numbered 1 to this value, and item indexes cycle through them.
	/// </summary>
	private const int NUM_SHOWCASE_ASSETS = 4;

	[Header("Components")]
	public Transform dragonLocation;
	public Transform eggLocation;
	public Transform showcaseLocation;
	public Transform pillageSignLocation;

	protected AssetStore assetStore { get { return AssetStore.Instance; } }

	public int UserHeroTypeId {
		get { return userHero != null ? userHero.heroType : 0; }
	}

	private DragonSpireDialogController controller;
	private UserHero userHero;
	private int index = 0;
	private int total = 1;
	private UIDragonController uiDragonController;
	private bool visible = false;
	private bool justHatched = false;

	private GameObject hatchAnimationGameObject;
	private GameObject pillageSign;
	private readonly List<GameObject> showcases = new List<GameObject>();
	/// <summary>
	/// Each counter is incremented by its Destroy method, and async callbacks compare the value
	/// they captured against it to discard loads that are now stale.
	/// </summary>
	private int showcaseGeneration = 0;
	private int dragonGeneration = 0;
	private int pillageSignGeneration = 0;

	/// <summary>
	/// controller and justHatched are assigned before SetupAssets runs, so a dragon reload
	/// triggered here already sees the new hatch flag.
	/// </summary>
	public void Setup(int index, int total, UserHero userHero, DragonSpireDialogController controller, bool justHatched) {
		this.controller = controller;
		this.justHatched = justHatched;

		if (visible) {
			SetupAssets(userHero, index, total);
		}
		else {
			this.userHero = userHero;
			this.index = index;
			this.total = total;
		}
	}

	/// <summary>
	/// Acts only when visibility actually changes, so repeating the current value neither reloads
	/// nor destroys anything.
	/// </summary>
	public void SetVisibility(bool visible) {
		if (visible && !this.visible) {
			SetupUserHero();
			SetupShowcase();
			SetupPillageSign();
		}
		else
		if (!visible && this.visible) {
			DestroyDragonObjects();
			DestroyShowcaseObjects();
			DestroyPillageSignObject();
		}

		this.visible = visible;
	}

	public bool IsVisible() {
		return visible;
	}

	/// <summary>
	/// Before any field is overwritten, the old and new state are compared. The showcase reloads
	/// when the index changes or the item gains or loses last position. For example, index 2 of
	/// total 3 is last, but index 2 of total 4 is not, so the right-edge extra must go. First
	/// position depends only on the index, so an index comparison covers it. The dragon reloads
	/// when there was no hero, when the active flag flipped, or when both are active but the
	/// displayed asset differs.
	/// </summary>
	private void SetupAssets(UserHero newUserHero, int newIndex, int newTotal) {
		// Check if we need to re-setup the showcase
		bool needsNewShowcase = (newIndex != index || (newIndex == (newTotal - 1)) != (index == (total - 1)));

		// Check if we need to re-load the dragon
		bool needsNewDragon = (userHero == null || newUserHero.active != userHero.active ||
		                      (newUserHero.active && userHero.active && newUserHero.HeroRank.displayedAsset.CompareTo(userHero.HeroRank.displayedAsset) != 0));

		// Check if we need to display pillage sign
		bool awayStateChanged = (userHero == null || newUserHero.IsAway() != userHero.IsAway());

		// The fields must be updated before the setup calls below, because those calls read
		// userHero, index and total.
		userHero = newUserHero;
		index = newIndex;
		total = newTotal;

		if (needsNewShowcase) {
			SetupShowcase();
		}

		if (awayStateChanged) {
			SetupPillageSign();
		}

		if (needsNewDragon) {
			SetupUserHero();
		} else {
			// The same model is kept, but the unlocked flag may have changed, so the grayscale and
			// overlay are reapplied.
			SetLockedState();
		}
	}

	/// <summary>
	/// The main backdrop cycles by index: index 0 uses asset 1 and index 5 uses asset 2. Edge items
	/// also get an extra backdrop one item-width outside themselves. The first item adds asset 1 on
	/// the left and the last adds asset 4 on the right. With total 1 the single item gets both.
	/// </summary>
	private void SetupShowcase() {
		DestroyShowcaseObjects();

		// Always load in the first one
		LoadShowcase((index % NUM_SHOWCASE_ASSETS) + 1, Vector3.zero);

		// If this is an edge item, load in extras on the appropriate side
		bool isFirst = (index == 0);
		bool isLast = (index == total - 1);
		if (isFirst || isLast) {
			// The offset width is read from the item's RectTransform, so the item must be laid out
			// as UI.
			var rectTransform = transform as RectTransform;

			if (isFirst) {
				LoadShowcase(1, Vector3.left * rectTransform.rect.width);
			}

			if (isLast) {
				LoadShowcase(NUM_SHOWCASE_ASSETS, Vector3.right * rectTransform.rect.width);
			}
		}
	}

	private void LoadShowcase(int id, Vector3 offset) {
		var assetName = string.Format("DragonspireCarousel{0}", id);
		var fullAssetName = AssetStore.GetAssetName(AssetChannel.UI, assetName);
		// The generation is captured at request time. If DestroyShowcaseObjects ran before the
		// load finished, the instance is destroyed rather than added, so torn-down backdrops do
		// not reappear.
		var generation = showcaseGeneration;
		AssetStore.Instance.GetManagedAssetAsync(fullAssetName, (instance) => {
			if (instance != null && generation != showcaseGeneration) {
				Object.Destroy(instance);
				return;
			}
			if (instance != null) {
				instance.transform.SnapTo(transform, showcaseLocation);
				// The offset is applied after snapping, so it shifts the backdrop relative to
				// showcaseLocation.
				instance.transform.localPosition += offset;
				showcases.Add(instance);
			}
		});
	}

	private void DestroyShowcaseObjects() {
		// Incrementing first makes every load still pending from an earlier request discard its
		// result.
		showcaseGeneration++;
		foreach (var item in showcases) {
			Object.Destroy(item);
		}

		showcases.Clear();
	}

		private void SetupPillageSign() {
			DestroyPillageSignObject();
			// The old sign is always removed first, and a new one is requested only while the hero
			// is away.
			if (userHero.IsAway()) {
				var generation = pillageSignGeneration;
				assetStore.GetManagedAssetAsync(
					AssetStore.GetAssetName(AssetChannel.UI, "DragonspirePillageSign"),
					(sign) => {
						if (sign != null && generation != pillageSignGeneration) {
							Object.Destroy(sign);
							return;
						}
						OnPillageSignLoaded(sign);
					});
			}
		}

		/// <summary>
		/// A null result also clears pillageSign, so the field never keeps a reference to a
		/// destroyed sign.
		/// </summary>
		private void OnPillageSignLoaded(GameObject sign) {
			pillageSign = sign;
			if (sign != null) 
			{
				sign.transform.SnapTo(transform, pillageSignLocation);
			}
		}

		private void DestroyPillageSignObject() {
			pillageSignGeneration++;
			if (pillageSign != null) {
				Object.Destroy(pillageSign);
				pillageSign = null;
			}
		}

	/// <summary>
	/// Active heroes load the UI variant of their rank's displayed asset. Other heroes load the
	/// Shard variant of the rank-1 asset for their hero type, which is shown as the egg. Both
	/// callbacks destroy results whose captured generation is stale.
	/// </summary>
	public void SetupUserHero() {
		DestroyDragonObjects();
			
		if (userHero == null) {
			return;
		}

		var generation = dragonGeneration;
		if (userHero.active) { // Show Dragon
			assetStore.GetManagedAssetAsync<UIDragonController>(
				AssetStore.GetAssetName(AssetChannel.Dragon, userHero.HeroRank.displayedAsset, "UI"),
				(dragon) => {
					if (generation != dragonGeneration) {
						if (dragon != null) {
							Object.Destroy(dragon.gameObject);
						}
						return;
					}
					OnDragonAssetLoaded(dragon);
				});
		}
		else { // Show Egg
			assetStore.GetManagedAssetAsync(
				AssetStore.GetAssetName(AssetChannel.Dragon, GetDragonEggDisplayedAsset(userHero.heroType), "Shard"),
				(egg) => {
					if (generation != dragonGeneration) {
						if (egg != null) {
							Object.Destroy(egg);
						}
						return;
					}
					OnEggAssetLoaded(egg);
				});
		}
	}

	/// <summary>
	/// Uses rank 1 for the hero type. If that rank is missing, the player is prompted to restart
	/// and null is returned as the asset name.
	/// </summary>
	private string GetDragonEggDisplayedAsset(int heroType) {
		HeroRank heroRank = HeroRank.GetHeroRank(heroType, 1);
		if (heroRank == null) {
			// contingency
			KrakenUtility.PromptToRestartGame(string.Format("missing_hero_rank_{0}_{1}", heroType, 1), "We are missing some info about this dragon. Please restart the game!", "Whoops!");
			return null;
		}

		return heroRank.displayedAsset;
	}

	public void OnEggAssetLoaded(GameObject egg) {
		if (egg != null)
		{
			hatchAnimationGameObject = egg;
			hatchAnimationGameObject.transform.SnapTo(transform, eggLocation);
			SetLockedState();
		}
	}

	public void OnDragonAssetLoaded(UIDragonController dragon) {
		if (dragon != null) {
			uiDragonController = dragon;
			uiDragonController.transform.SnapTo(transform, dragonLocation);

			// If we were just setup to animate a hatch, now is the time
			uiDragonController.animationController.hatch = uiDragonController.animationController.hatch || justHatched;

			SetLockedState();
		}
	}

	private void DestroyDragonObjects() {
		// This invalidates pending dragon and egg loads before the current instances are
		// destroyed.
		dragonGeneration++;
		if (uiDragonController != null) {
			Object.Destroy(uiDragonController.gameObject);
			uiDragonController = null;
		}

		if (hatchAnimationGameObject != null) {
			Object.Destroy(hatchAnimationGameObject);
			hatchAnimationGameObject = null;
		}
	}

	private void SetLockedState() {
		// A missing hero counts as unlocked, so nothing is grayed out.
		var unlocked = userHero == null || userHero.unlocked;

		// Hatch Animation
		if(hatchAnimationGameObject != null) {
			// The egg's renderer is searched in its children, while the dragon's renderer is
			// expected on its root object.
			UIMaterialRenderer uiRenderer = hatchAnimationGameObject.GetComponentInChildren<UIMaterialRenderer>();
			ApplyLockMaterialSettings(uiRenderer, unlocked);
		}

		// Idle/Other Animation
		if(uiDragonController != null) {
			UIMaterialRenderer uiRenderer = uiDragonController.GetComponent<UIMaterialRenderer>();
			ApplyLockMaterialSettings(uiRenderer, unlocked);
		}
	}
	
	private void ApplyLockMaterialSettings(UIMaterialRenderer uirenderer, bool unlocked) {
		if(uirenderer != null) {
			// Locked items get full grayscale with a 0.9 overlay, and unlocked items get 0 for
			// both.
			float targetGrayscale = (unlocked ? 0 : 1);
			float targetOverlay = (unlocked ? 0f : 0.9f);

			uirenderer.SetGrayscaleAmount(targetGrayscale);
			uirenderer.SetOverlayAmount(targetOverlay);
		}
	}

	/// <summary>
	/// Without a loaded egg, the completion path runs at once so the dialog controller is still
	/// notified. Otherwise the egg's animation controller receives the completion callback, and
	/// setting the Animator's playHatch flag starts the animation.
	/// </summary>
	public void HatchDragon() {
		if(hatchAnimationGameObject == null) {
			Logger.LogError("Missing hatch animation object. No hatch animation to play.");
			OnDragonHatchAnimationComplete();
			return;
		}

		DragonHatchAnimationController animationController = hatchAnimationGameObject.GetComponentInChildren<DragonHatchAnimationController>();
		animationController.Setup(OnDragonHatchAnimationComplete);

		// Fire off behaviour
		Animator animator = hatchAnimationGameObject.GetComponentInChildren<Animator>();
		animator.SetBool("playHatch", true);
	}

	public void OnDragonHatchAnimationComplete() {
		// Removes the egg and any dragon and invalidates pending loads before the dialog
		// controller is notified.
		DestroyDragonObjects();
		controller.OnDragonHatchAnimationComplete();
	}

	/// <summary>
	/// The flag is set to the given value, so the caller is responsible for turning eating off
	/// again. It has an effect only once the dragon asset has loaded.
	/// </summary>
	public void Eat(bool eat) {
		if (uiDragonController != null) {
			uiDragonController.animationController.eat = eat;
		}
		else {
			Logger.LogError("Missing Dragon UI Animation");
		}
	}

	public void Celebrate() {
		if (uiDragonController != null) {
			// Only ever sets celebrate to true, and nothing in this class resets it.
			uiDragonController.animationController.celebrate = true;
		}
		else {
			Logger.LogError("Missing Dragon UI Animation");
		}
	}
		
	/// <summary>
	/// Marking the item hidden makes the next SetVisibility(true) reload everything. Destroying the
	/// dragon and showcase objects also invalidates their pending loads.
	/// </summary>
	public void OnReturnedToPool() {
		visible = false;
		controller = null;
		DestroyDragonObjects();
		DestroyShowcaseObjects();
	}
}
