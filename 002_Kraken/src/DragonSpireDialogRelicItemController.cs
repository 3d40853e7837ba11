/*
 * Builds and displays one relic slot of a dragon. DragonRelic looks up the relic item for a slot
 * and classifies it into a state. The state depends on whether the slot is filled, how many relics
 * are owned, whether one can be crafted and whether the hero's level meets the slot requirement.
 * The item controller maps each state to action UI configured in the inspector and picks a
 * material or a darkened tint for the icon. On click it opens the relic modal with the relic and
 * itself.
 */
using System;
using System.Collections.Generic;
using JALMELIO.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DragonRelic {
	public enum State {
		UNOWNED = 1,
		CRAFTABLE = 2,
		CRAFTABLE_REQ_NOT_MET = 3,
		OWNED = 4,
		UNEQUIPABLE = 5,
		EQUIPPED = 6,
	}

	public UserHero userHero;
	public HeroTierRelicSlot slot;
	public State state;

	public RelicCounterUnit relicCounterUnit;

	public DragonRelic(UserHero userHero, HeroTierRelicSlot slot) {
		this.userHero = userHero;
		this.slot = slot;

		CounterUnit baseItem = null;

		// TryGetValue leaves baseItem null for an unknown id, and the cast gives null for items
		// that are not relics, so relicCounterUnit may be null.
		TechTreeStore.Instance.techTree.items.TryGetValue(slot.relicId, out baseItem);
		relicCounterUnit = baseItem as RelicCounterUnit;

		int ownedCount = ItemStore.Instance.GetOwnedCount(slot.relicId);

		// Determine State
		if (userHero.IsRelicSlotFilled(slot.slotId)) {
			state = State.EQUIPPED;
		}
		else if (ownedCount <= 0) {
			// Not owned check for craftable
			if (ItemStore.Instance.IsCraftable(slot.relicId)) {
				state = RequirementsMet() ? State.CRAFTABLE : State.CRAFTABLE_REQ_NOT_MET;
			}
			else {
				state = State.UNOWNED;
			}
		}
		else if (!RequirementsMet()) {	// Restricted by level
			state = State.UNEQUIPABLE;
		}
		else {	// Owned and not equipped
			state = State.OWNED;
		}
	}

	public bool RequirementsMet() {
		// The comparison is inclusive, so a level equal to the requirement passes.
		return userHero.level >= slot.levelRequired;
	}
}

[Serializable]
public class DragonRelicActionUIProperties {
	public DragonRelic.State state;
	public Sprite actionIcon;
	public string actionText;
	public Color actionTextTopGradientColor;
	public Color actionTextBottomGradientColor;
}

public class DragonSpireDialogRelicItemController : PoolableObject {
	[Header("Child Components")]
	public Image relicIcon;
	public Text starCountText;
	public Image starBackground;
	public Image starIcon;
	public GameObject actionUI;
	public Image actionIcon;
	public Text actionText;

	[Header("Parameters")]
	public Color darkenColor;
	public Material ownedMaterial;
	public Material unownedMaterial;

	public DragonRelicActionUIProperties[] relicActionProperties;

	private DragonRelic relic;
	private Dictionary<DragonRelic.State, DragonRelicActionUIProperties> relicActionUIProperties = new Dictionary<DragonRelic.State, DragonRelicActionUIProperties>();

	/// <summary>
	/// Builds the state lookup from the inspector array. Two entries for the same state make Add
	/// throw, and a state with no entry hides the action UI.
	/// </summary>
	private void Awake() {
		relicActionUIProperties.Clear();
		foreach (var config in relicActionProperties) {
			relicActionUIProperties.Add(config.state, config);
		}
	}

	public void Setup(UserHero userHero, int slotId, HeroTierRelicSlot slot) {
		base.Setup();
		// Clean resets the material, tint, icon and action UI left from the previous use of this
		// pooled item before the new relic is built.
		Clean();

		relic = new DragonRelic(userHero, slot);

		// Set Item Count
		if (starCountText != null) {
			// The star count is left blank when the relic item was not found.
			starCountText.text = relic.relicCounterUnit != null ? relic.relicCounterUnit.stars.ToString() : string.Empty;
		}

		// Fetch Icon
		AssetStore.Instance.GetItemAssetAsync(gameObject, relic.relicCounterUnit, (itemIcon) => {
			relicIcon.sprite = itemIcon;
		}, true);

		SetActionUI(relic.state);

		// Unowned and craftable states use the unowned material. Owned and unequipable relics keep
		// the default material but are tinted with darkenColor. Equipped relics keep the white
		// tint that Clean set.
		switch (relic.state) {
			case DragonRelic.State.UNOWNED:
			case DragonRelic.State.CRAFTABLE:
			case DragonRelic.State.CRAFTABLE_REQ_NOT_MET:
				SetMaterial(unownedMaterial);
				break;
			case DragonRelic.State.UNEQUIPABLE:
				relicIcon.color = darkenColor;
				break;
			case DragonRelic.State.OWNED:
				relicIcon.color = darkenColor;
				break;
			case DragonRelic.State.EQUIPPED:
				break;
		}
	}

	private void SetActionUI(DragonRelic.State state) {
		DragonRelicActionUIProperties properties;
		// A state with no configured properties hides the whole action UI.
		if (!relicActionUIProperties.TryGetValue(state, out properties)) {
			actionUI.SetActive(false);
			return;
		}

		actionIcon.sprite = properties.actionIcon;

		// Go through Action UI elements and set them

		// Fine to enable this texts on the same conditions as actionText
		actionUI.SetActive(true);

		if (actionText != null) {
			actionText.text = properties.actionText;
			// The action text object must carry a ColorGradient for the gradient colours to be
			// applied.
			ColorGradient colorGradient = actionText.gameObject.GetComponent<ColorGradient>();
			colorGradient.topColor = properties.actionTextTopGradientColor;
			colorGradient.bottomColor = properties.actionTextBottomGradientColor;
		}
	}

	private void SetMaterial(Material newMaterial) {
		relicIcon.material = newMaterial;

		if (starCountText != null) {
			starCountText.material = newMaterial;
		}

		if (starBackground != null) {
			starBackground.material = newMaterial;
		}

		if (starIcon != null) {
			starIcon.material = newMaterial;
		}
	}

	public void Clean() {
		AssetStore.Instance.ClearQueriedAssets(gameObject);
		relic = null;
		relicIcon.sprite = null;
		// Setting a null material makes the UI graphics fall back to their default material.
		SetMaterial(null);
		relicIcon.color = Color.white;
		actionUI.SetActive(false);
	}

	public void OnClick() {
		// Passes the current relic, which is null after Clean until Setup runs again.
		KrakenScreenController.Instance.ShowModal<DragonRelicModalController>(relic, this);
	}
}
