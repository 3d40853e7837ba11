/*
 * Shows a notification message with optional OK and Go-to actions and a grid of reward icons.
 * Setup takes the message, two UnityActions and a list of UnlockItem rewards. It deletes the
 * previous reward clones while keeping the template itemImageController. It then clones the
 * template into two columns sized to fit the container. Button listeners are replaced on every
 * call. A null action hides the parent object of its button.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using JALMELIO;
using JALMELIO.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JsonNet = Newtonsoft.Json.JsonConvert;

public class NotificationModalController : KrakenModalController {
	public Text messageText;
	public Button gotoButton;
	public Button okButton;
	public ItemImageController itemImageController;
	public Sprite jewel;
	public GameObject ItemImageContainer;
	public GameObject body;

	[SerializeField] float ITEM_IMAGE_SCALE_FACTOR = 0.8f;


	/// <summary>
	/// The arguments are positional: message, OK action, Go-to action, and reward list. The list is
	/// read for its Count, so it must be non-null.
	/// </summary>
	public override void Setup(params object[] args) {

		string message = (string) args[0];
		UnityEngine.Events.UnityAction unityOkAction = (UnityEngine.Events.UnityAction) args[1];
		UnityEngine.Events.UnityAction unityGotoAction = (UnityEngine.Events.UnityAction) args[2];
		List<UnlockItem> reward = (List<UnlockItem>) args[3];

		ItemImageContainer.gameObject.SetActive(false);
		// Children are searched including inactive ones, so old clones are found even while the
		// container is hidden. The template itself is never destroyed.
		foreach (ItemImageController oldImage in ItemImageContainer.GetComponentsInChildren<ItemImageController>(true)) {
			if (oldImage != itemImageController) Destroy(oldImage.gameObject);
		}

		if (reward.Count == 0) {
			messageText.alignment = TextAnchor.MiddleCenter;
		}
		else {
			messageText.alignment = TextAnchor.MiddleLeft;

			ItemImageContainer.gameObject.SetActive(true);
			// display gift's items
			RectTransform parentContainer = (RectTransform)ItemImageContainer.transform;
			float standardWidth = parentContainer.rect.width;
			float standardHeight = parentContainer.rect.height;
			int totalItem = (int)reward.Count;
			bool isEven = (totalItem / 2) * 2 == totalItem;
			// The left column holds the larger half of the rewards and the right column the rest.
			// For example, 3 rewards give 2 on the left and 1 on the right, and 4 rewards give 2
			// and 2.
			var numberVetticalItem = isEven ? totalItem / 2 : (totalItem + 1) / 2 ;
			var numberHorizontalItem = totalItem / 2 ;


			// Cells split the container height between the left-column rows. Even counts shrink
			// them by the scale factor, and cells are capped at three quarters of the width. For
			// example, a height of 100 with 4 rewards gives 50 × 0.8 = 40.
			var cellSize = standardHeight / numberVetticalItem;
			cellSize = isEven ? cellSize * ITEM_IMAGE_SCALE_FACTOR : cellSize;

			if (cellSize > standardWidth * 3 / 4)
			{
				cellSize = standardWidth * 3 / 4;   //maximumn Image size for 1 column
			}
			RectTransform itemImageTransform = (RectTransform)itemImageController.transform;
			// Clones are scaled relative to the template's height, so each clone fills one cell.
			float scale = cellSize / itemImageTransform.rect.height;
			Vector2 scaleVector = new Vector2 (scale, scale);
			for (int i = 0; i < numberVetticalItem; i++)
			{
				// The left column runs from the top down at x = -width/4. For a height of 100 and
				// a cell of 50, the rows sit at y = 25 and y = -25. A single reward is centred
				// instead.
				Vector2 posVector = new Vector2(-standardWidth / 4, standardHeight/2 - cellSize * (0.5f + i));
				if (totalItem == 1)  posVector = new Vector2(0, 0);  //special case
				ItemImageController itemImage = (ItemImageController)UnityEngine.Object.Instantiate(itemImageController, posVector, Quaternion.identity);
				itemImage.transform.SetParent (ItemImageContainer.transform, false);
				itemImage.transform.localPosition = posVector;
				itemImage.transform.localScale = scaleVector;

				Sprite type = reward[i].unlockType == UnlockType.ITEM ? null : jewel;  // null for item
				itemImage.setup (true, "x"+ reward[i].amount.ToString(), type, 40);  
				itemImage.gameObject.SetActive(true);
			}
			for (int i = 0; i < numberHorizontalItem; i++)
			{
				
				float shift = isEven ? 0 : cellSize / 2;    // shift down for one element case
				// The right column runs from the bottom up at x = width/4 and takes the rewards
				// after the left column's. For 3 rewards with a cell of 50, the half-cell shift
				// places the single item at y = -50 + 25 + 25 = 0.
				Vector2 posVector = new Vector2(standardWidth/4, -standardHeight/2 + cellSize * (0.5f + i)+ shift);
				ItemImageController itemImage = (ItemImageController)UnityEngine.Object.Instantiate(itemImageController, posVector, Quaternion.identity);
				itemImage.transform.SetParent (ItemImageContainer.transform, false);
				itemImage.transform.localPosition = posVector;
				itemImage.transform.localScale = scaleVector;

				Sprite type = reward[i+ numberVetticalItem].unlockType == UnlockType.ITEM ? null : jewel;  // null for the item
				itemImage.setup (false, "x"+ reward[i+ numberVetticalItem].amount.ToString(), type, 40);  
				itemImage.gameObject.SetActive(true);
			}
		}

		this.messageText.text = message;
		this.gotoButton.onClick.RemoveAllListeners();
		this.okButton.onClick.RemoveAllListeners();

		if (unityOkAction != null) {
			this.okButton.transform.parent.gameObject.SetActive(true);
			this.okButton.onClick.AddListener(unityOkAction);
		} else {
			this.okButton.transform.parent.gameObject.SetActive(false);
		}

		if (unityGotoAction != null) {
			this.gotoButton.transform.parent.gameObject.SetActive(true);
			this.gotoButton.onClick.AddListener(unityGotoAction);
		} else {
			this.gotoButton.transform.parent.gameObject.SetActive(false);
		}
	}
}
