/*
 * Shows or hides this object's click area by switching its BoxCollider2D and Image together. Awake
 * turns off the UICollider's Interactable flag and starts the area hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class HudClosingAreaController : MonoBehaviour
{
	private BoxCollider2D boxCollider;

	private Image image;

	private Button button;

	private void Awake()
	{
		GetComponent<UICollider>().Interactable = false;
		boxCollider = GetComponent<BoxCollider2D>();
		image = GetComponent<Image>();
		StopUsing();
	}

	public void Use()
	{
		boxCollider.enabled = true;
		image.enabled = true;
	}

	public void StopUsing()
	{
		boxCollider.enabled = false;
		image.enabled = false;
	}
}
