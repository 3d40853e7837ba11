/*
 * Shows one food type in the dragon feeding dialog, with a slider that picks how many to use, from
 * 0 up to the owned count. The XP per item comes from the attribute store with the hero's indexed
 * targets applied, and the slider count times that value is the selected XP. Each slider change
 * refreshes the count and XP labels and reports the food, the count and the per-item XP to the
 * optional callback given to Setup.
 */
using System;
using JALMELIO;
using JALMELIO.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DragonSpireDialogFoodItemController : PoolableObject, JALMELIO.UI.ISliderMenuActionSource {

	public int SelectedFoodXp {
		// The slider value is truncated before multiplying, so 3.7 with a base of 50 gives 150.
		get { return (int)sliderMenu.currentValue * xpBaseValue; }
	}

	public Image foodIcon;
	public TextMeshProUGUI foodName;
	public TextMeshProUGUI foodCountText;
	public TextMeshProUGUI foodXp;
	public TextMeshProUGUI selectedXp;
	public CustomSliderView sliderMenu;

	private DragonFoodCounterUnit dragonFood;
	private Action<DragonFoodCounterUnit, int, int> onSliderValueChangedCallback;

	private int ownedFoodCount;
	private int xpBaseValue;

	public void Setup(DragonFoodCounterUnit dragonFood, IndexedAttributeTarget[] indexedTargets, Action<DragonFoodCounterUnit, int, int> onSliderValueChangedCallback = null) {
		Clean();

		this.dragonFood = dragonFood;
		this.onSliderValueChangedCallback = onSliderValueChangedCallback;

		ownedFoodCount = ItemStore.Instance.GetOwnedCount(dragonFood.id);

		sliderMenu.SetActionSource(this);
		sliderMenu.minValue = 0;
		// The maximum is the owned count, so with none owned the slider range is 0 to 0.
		sliderMenu.maxValue = ownedFoodCount;
		sliderMenu.currentValue = 0;

		foodName.text = dragonFood.name;
		UpdateXpBaseValue(indexedTargets);

		AssetStore.Instance.GetItemAssetAsync(gameObject, dragonFood.id, (sprite) => {
			if (sprite != null) {
				foodIcon.sprite = sprite;
			}
		}, true);

		// Need to explicitly update things in case the slider is already sitting on 0
		OnSliderValueChanged(sliderMenu.currentValue);
	}

	public void Clean() {
		AssetStore.Instance.ClearQueriedAssets(this);
	}

	#region ISliderMenuActionSource
	public void OnSliderValueChanged(float value) {
		// Reads the slider's own value rather than the parameter and truncates it to an int.
		int sliderValue = (int)sliderMenu.currentValue;
		foodCountText.text = string.Format("({0}/{1})", sliderValue, ownedFoodCount);

		UpdateSelectedXpText();

		if (onSliderValueChangedCallback != null) {
			onSliderValueChangedCallback(dragonFood, sliderValue, xpBaseValue);
		}
	}
	#endregion

	/// <summary>
	/// Recomputes the per-item XP and the selected-XP label without invoking the callback.
	/// </summary>
	public void OnHeroXpBonusUpdated(IndexedAttributeTarget[] indexedTargets) {
		UpdateXpBaseValue(indexedTargets);
		UpdateSelectedXpText();
	}

	private void UpdateXpBaseValue(IndexedAttributeTarget[] indexedTargets) {
		// Passes the food's base value through HERO_EXPERIENCE modifiers for the given targets,
		// then truncates the result to an int.
		xpBaseValue = (int)AttributeStore.Instance.Query(AttributeType.HERO_EXPERIENCE, dragonFood.value, AttributeContext.NONE, AttributeTarget.GENERAL, AttributeModifier.ALL, null, indexedTargets);
		foodXp.text = xpBaseValue.ToString();
	}

	private void UpdateSelectedXpText() {
		selectedXp.text = string.Format("{0} XP", SelectedFoodXp);
	}
}
