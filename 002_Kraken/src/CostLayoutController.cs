/*
 * Shows gold, food and stone costs. Every overload ends in the five-argument Setup, which writes
 * text for positive amounts and shows or hides each resource's objects. Food doubles as the
 * fallback: when gold and stone are both not positive, the food line is shown even at zero. The
 * colour overloads call Setup first and then recolour the labels through SetColor.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;

public class CostLayoutController : MonoBehaviour {
	public Text goldCostText;
	public Text foodCostText;
	public Text stoneCostText;

	public TMP_Text tmpGoldCostText;
	public TMP_Text tmpFoodCostText;
	public TMP_Text tmpStoneCostText;

	public List<GameObject> goldCostObjects;
	public List<GameObject> foodCostObjects;
	public List<GameObject> stoneCostObjects;

	public void Setup (float goldCost, float foodCost) {
		Setup (goldCost, foodCost, 0f);
	}

	public void Setup (float goldCost, float foodCost, float stoneCost) {
		Setup (goldCost, foodCost, stoneCost, true, false);
	}

	/// <summary>
	/// Amounts are cast to long, which truncates them. Example: 12.9 becomes 12.
	/// </summary>
	public void Setup (float goldCost, float foodCost, float stoneCost, bool shorten, bool isBonus) {
		if (goldCost > 0f) {
			// Text is written only for positive amounts. A hidden label keeps whatever it showed
			// before.
			SetText (ResourceType.GOLD, (long) goldCost, shorten, isBonus);
		}

		foreach (GameObject costObject in goldCostObjects) {
			costObject.SetActive (goldCost > 0f);
		}

		if (stoneCost > 0f) {
			SetText (ResourceType.STONE, (long) stoneCost, shorten, isBonus);
		}

		foreach (GameObject costObject in stoneCostObjects) {
			costObject.SetActive (stoneCost > 0f);
		}

		// Example: all three costs at 0 show a food line reading "0". Gold 100 with food 0 hides
		// the food line.
		if (foodCost > 0f || goldCost <= 0f && stoneCost <= 0f) {
			SetText (ResourceType.FOOD, (long) foodCost, shorten, isBonus);
		}

		foreach (GameObject costObject in foodCostObjects) {
			costObject.SetActive (foodCost > 0f || goldCost <= 0f && stoneCost <= 0f);
		}
	}

	/// <summary>
	/// Colours only gold and food; the stone label keeps its colour.
	/// </summary>
	public void Setup (float goldCost, float foodCost, Color goldCostColor, Color foodCostColor) {
		Setup (goldCost, foodCost);
		SetColor (ResourceType.GOLD, goldCostColor);
		SetColor (ResourceType.FOOD, foodCostColor);
	}

	public void Setup (Dictionary<ResourceType, int> resources, Color color) {
		Setup (resources, color, true, false);
	}

	public void Setup (Dictionary<ResourceType, int> resources, Color color, bool shorten, bool isBonus) {
		// The dictionary indexer throws KeyNotFoundException if any of GOLD, FOOD or STONE is
		// missing.
		Setup ((float) resources[ResourceType.GOLD], (float) resources[ResourceType.FOOD], (float) resources[ResourceType.STONE], shorten, isBonus);
		SetColor (ResourceType.GOLD, color);
		SetColor (ResourceType.FOOD, color);
		SetColor (ResourceType.STONE, color);
	}

	private void SetText (ResourceType type, long amount, bool shorten, bool isBonus) {
		Text costText = null;
		TMP_Text tmpCostText = null;

		switch (type) {
		case ResourceType.GOLD:
			costText = goldCostText;
			tmpCostText = tmpGoldCostText;
			break;
		case ResourceType.FOOD:
			costText = foodCostText;
			tmpCostText = tmpFoodCostText;
			break;
		case ResourceType.STONE:
			costText = stoneCostText;
			tmpCostText = tmpStoneCostText;
			break;
		}

		// A bonus gets a leading "+". The shorten flag is passed for both formatting options of
		// FormatDecimal.
		string formatString = isBonus ? "+{0}" : "{0}"; ;
		string costString = string.Format (formatString, KrakenUtility.FormatDecimal (amount, shorten, shorten));

		if (tmpCostText != null) {
			tmpCostText.text = costString;
		} else if (costText != null) {
			costText.text = costString;
		}
	}

	private void SetColor (ResourceType type, Color color) {
		Text costText = null;
		TMP_Text tmpCostText = null;

		switch (type) {
		case ResourceType.GOLD:
			costText = goldCostText;
			tmpCostText = tmpGoldCostText;
			break;
		case ResourceType.FOOD:
			costText = foodCostText;
			tmpCostText = tmpFoodCostText;
			break;
		case ResourceType.STONE:
			costText = stoneCostText;
			tmpCostText = tmpStoneCostText;
			break;
		}

		if (tmpCostText != null) {
			tmpCostText.color = color;
		} else if (costText != null) {
			costText.color = color;
		}
	}
}
