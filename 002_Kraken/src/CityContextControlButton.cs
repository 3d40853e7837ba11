/*
 * Drives one square button in the city context menu: Setup fills in its label and icon, stores the
 * click callback and, while a tutorial runs, registers the button with the tutorial system under a
 * name built from its label. OnClick plays the interface sound and then runs the stored callback.
 */
using UnityEngine;
using JALMELIO.Observation;
using UnityEngine.UI;

public class CityContextControlButton : MonoBehaviour
{
	// -------------------------------------------------- //
	// Variables
	// -------------------------------------------------- //
	[Header("Button")]
	public ButtonStyleController buttonStyleController;
	public TMPro.TextMeshProUGUI buttonTextView;
	public Image buttonIconView;
	[Space]
	public TutorialUIItem tutorialUIItem;

	private ObserverCallback onClick;

	private static Vector2 SIZE_LARGE = new Vector2(66, 66);

	private static Vector2 SIZE_SMALL = new Vector2(54, 54);

	/// <summary>
	/// Has no state of its own; it reads and writes the style controller's flag.
	/// </summary>
	public bool Interactable
	{
		get
		{
			return buttonStyleController.interactable;
		}
		set
		{
			buttonStyleController.interactable = value;
		}
	}
	// -------------------------------------------------- //
	// Setup
	// -------------------------------------------------- //
	public void Setup(string buttonText, Sprite buttonIcon, ObserverCallback onClick)
	{
		buttonTextView.text = buttonText;
		buttonIconView.sprite = buttonIcon;
		buttonIconView.rectTransform.sizeDelta = SIZE_LARGE;
		buttonIconView.gameObject.SetActive(true);
		this.onClick = onClick;

		// A button set up without a callback is shown as not interactable.
		Interactable = onClick != null;

		buttonStyleController.SetStyle(ButtonStyleEnum.BUTTON_STYLE_SQUARE_WHITE);

		// The tutorial name is only updated while a tutorial is running, so for a label "Build"
		// the item is registered as "CityContextControlButton-Build"; otherwise the item keeps
		// whatever name it had.
		if (TutorialController.RunningInstance != null && tutorialUIItem != null)
		{
			tutorialUIItem.SetTutorialItemName(string.Format("CityContextControlButton-{0}", buttonText));
		}
	}

	// -------------------------------------------------- //
	// MonoBehaviour Functions
	// -------------------------------------------------- //
	public void OnClick()
	{
		// The sound plays on every click, before the callback check.
		AudioController.Instance.PlayInterfaceCityContextGenericButton();

		if (onClick != null)
		{
			onClick();
		}
	}
}
