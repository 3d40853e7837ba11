/*
 * Shows a popup with an item's name, description and icon while a finger that touched the item's
 * rectangle stays down, and hides it when that same finger ends or is cancelled. Setup must run
 * first, because it caches both rect transforms and the popup's resting position. While shown, the
 * popup can be reparented under popupParent, keeping its world position, and it is put back under
 * the item at its original anchored position on hide.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemWithPopupController : PoolableObject
{
	public GameObject popup;

	public Image icon;

	public Text itemName;

	public Text description;

	public Transform popupParent;

	private RectTransform rectTransform;

	private Vector2 originalPopupPos;

	private RectTransform popupRectTransform;

	/// <summary>
	/// Finger id that opened the popup, or -1 when none did; only that finger can close it.
	/// </summary>
	private int touchId;

	public void Setup(string name, string description, Sprite icon)
	{
		itemName.text = name;
		this.description.text = description;
		this.icon.sprite = icon;
		rectTransform = GetComponent<RectTransform>();
		popupRectTransform = popup.GetComponent<RectTransform>();
		originalPopupPos = new Vector2(popupRectTransform.anchoredPosition.x, popupRectTransform.anchoredPosition.y);
		touchId = -1;
		hidePopup();
	}

	public void ShowPopup()
	{
		if (!popup.activeSelf)
		{
			if (popupParent != null)
			{
				popupRectTransform.SetParent(popupParent, worldPositionStays: true);
			}
			popup.SetActive(value: true);
		}
	}

	public void hidePopup()
	{
		if (popup.activeSelf)
		{
			if (popupParent != null && popupRectTransform.parent != base.transform)
			{
				popupRectTransform.SetParent(base.transform, worldPositionStays: false);
				popupRectTransform.anchoredPosition = originalPopupPos;
			}
			popup.SetActive(value: false);
		}
	}

	private void Update()
	{
		Touch[] touches = Input.touches;
		foreach (Touch touch in touches)
		{
			HandleTouch(touch.fingerId, Camera.main.ScreenToWorldPoint(touch.position), touch.phase);
		}
	}

	private void HandleTouch(int touchFingerId, Vector3 touchPosition, TouchPhase touchPhase)
	{
		switch (touchPhase)
		{
		case TouchPhase.Began:
		{
			// Item rectangle corners are converted to world space so they can be compared with the
			// touch, which Update converts to world space through the main camera.
			Vector3 vector = base.transform.TransformPoint(rectTransform.rect.min);
			Vector3 vector2 = base.transform.TransformPoint(rectTransform.rect.max);
			if (touchPosition.x >= vector.x && touchPosition.x <= vector2.x && touchPosition.y >= vector.y && touchPosition.y <= vector2.y)
			{
				touchId = touchFingerId;
				ShowPopup();
			}
			break;
		}
		case TouchPhase.Ended:
		case TouchPhase.Canceled:
			if (touchId == touchFingerId)
			{
				touchId = -1;
				hidePopup();
			}
			break;
		}
	}
}
