/*
 * Displays a building level on a sign with normal, upgradable and locked backgrounds, and tints
 * all of them and the text together.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelSignController : MonoBehaviour
{
	[Header("Subcomponents")]
	public Text countText;
	public Image upgradeBackground, lockedBackground, normalBackground;

	bool internalLocked = false;

	public void Awake()
	{
		upgradeBackground.gameObject.SetActive(false);
		normalBackground.gameObject.SetActive(true);
	}

	public void SetLevel(int level)
	{
		countText.text = level.ToString();
	}

	public void SetUpgradable(bool upgradable, bool canAfford)
	{
		// While locked, upgrade changes are ignored, so the locked look stays until
		// SetLocked(false).
		if (!internalLocked)
		{
			upgradeBackground.gameObject.SetActive(upgradable);
			normalBackground.gameObject.SetActive(!upgradable);
			countText.gameObject.SetActive(true);
		}
	}

	public void SetLocked(bool locked)
	{
		lockedBackground.gameObject.SetActive(locked);
		// Unlocking turns on both upgrade and normal backgrounds; a later SetUpgradable call
		// leaves only one of them visible.
		upgradeBackground.gameObject.SetActive(!locked);
		normalBackground.gameObject.SetActive(!locked);
		countText.gameObject.SetActive(!locked);

		internalLocked = locked;
	}

	public void SetColor(Color color)
	{
		lockedBackground.color = color;
		upgradeBackground.color = color;
		normalBackground.color = color;
		countText.color = color;
	}
}
