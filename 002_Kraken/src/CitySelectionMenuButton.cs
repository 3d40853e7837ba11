/*
 * A selection-menu button that either runs a plain click callback or acts as a timer-driven
 * speedup button. Awake stores the detail text, icon and outline colours together with copies at
 * 70% alpha, and the Interactable setter swaps between the two sets. The first Setup overload uses
 * the large icon size and clears the timer driver; the second uses the small size and hands the
 * callbacks to the timer driver instead.
 */
using UnityEngine;
using UnityEngine.UI;
using JALMELIO.Observation;

public class CitySelectionMenuButton : MonoBehaviour
{
	[Header("Button")]
	public ButtonStyleController buttonStyleController;
	public ButtonStyleTimerDriver buttonStyleTimerDriver;
	public Text buttonTextView;
	public Image buttonIconView;
	[Header("Details")]
	public Text detailTextView;
	public Image detailIconView;
	public GameObject detailIconViewContainer;

	private ObserverCallback onClick;
	private static Vector2 SIZE_LARGE = new Vector2 (66, 66);
	private static Vector2 SIZE_SMALL = new Vector2 (54, 54);

	private Outline detailTextOutlineView;
	private Outline detailIconOutlineView;

	private Color detailIconInteractable;
	private Color detailIconNotInteractable;

	private Color detailTextInteractable;
	private Color detailTextNotInteractable;

	private Color detailOutlineInteractable;
	private Color detailOutlineNotInteractable;

	/// <summary>
	/// Setting it depends on Awake having fetched the outlines. The icon outline reuses the colours
	/// taken from the text outline.
	/// </summary>
	public bool Interactable{
		set{
			buttonStyleController.interactable = value;

			detailTextView.color = value ? detailTextInteractable : detailTextNotInteractable;
			detailTextOutlineView.effectColor = value ? detailOutlineInteractable : detailOutlineNotInteractable;
			detailIconView.color = value ? detailIconInteractable : detailIconNotInteractable;
			detailIconOutlineView.effectColor = value ? detailOutlineInteractable : detailOutlineNotInteractable;
		}
		get{
			return buttonStyleController.interactable;
		}
	}

	private void Awake(){
		detailTextInteractable = detailTextView.color;
		// The dimmed colours keep RGB and scale alpha. Example: an alpha of 1 becomes 0.7.
		detailTextNotInteractable = new Color (detailTextView.color.r, detailTextView.color.g, detailTextView.color.b, detailTextView.color.a * 0.7f);
		detailIconInteractable = detailIconView.color;
		detailIconNotInteractable = new Color (detailIconView.color.r, detailIconView.color.g, detailIconView.color.b, detailIconView.color.a * 0.7f);

		detailTextOutlineView = detailTextView.GetComponent<Outline> ();
		detailIconOutlineView = detailIconView.GetComponent<Outline> ();
		detailOutlineInteractable = detailTextOutlineView.effectColor;
		detailOutlineNotInteractable = new Color (detailTextOutlineView.effectColor.r, detailTextOutlineView.effectColor.g, detailTextOutlineView.effectColor.b, detailTextOutlineView.effectColor.a * 0.7f);
	}

	/// <summary>
	/// The button is interactable only when a callback is given. The detail text shows only when it
	/// is non-null, and the icon container only when a sprite is given. The timer driver is cleared
	/// and the style reset to square white.
	/// </summary>
	public void Setup(string buttonText, Sprite buttonIcon, ObserverCallback onClick = null, string detailText = null, Sprite detailIcon = null)
	{
		buttonTextView.text = buttonText;
		buttonIconView.sprite = buttonIcon;
		buttonIconView.rectTransform.sizeDelta = SIZE_LARGE;
		buttonIconView.gameObject.SetActive (true);

		this.onClick = onClick;
		this.Interactable = !(onClick == null);

		detailTextView.text = detailText;
		detailTextView.gameObject.SetActive (detailText != null);
		detailIconView.sprite = detailIcon;
		detailIconView.gameObject.SetActive(true);
		detailIconViewContainer.SetActive(detailIcon != null);
		
		this.buttonStyleTimerDriver.Setup(null, null, null, null, null, null, null, false);
		this.buttonStyleController.SetStyle (ButtonStyleEnum.BUTTON_STYLE_SQUARE_WHITE);
	}

	/// <summary>
	/// OnClick becomes a no-op here, and onFree is passed to the timer driver in two argument
	/// slots. The icon sprite and detail text keep their earlier values.
	/// </summary>
	public void Setup(AbstractTimerTracker tracker, ObserverCallback onHelp = null, ObserverCallback onSpeedup = null, ObserverCallback onFree = null)
	{
		this.onClick = null;
		this.Interactable = true;
		buttonIconView.rectTransform.sizeDelta = SIZE_SMALL;
		buttonTextView.text = "Speedup";
		detailTextView.gameObject.SetActive (true);
		
		this.buttonStyleTimerDriver.Setup(tracker, null, onHelp, onSpeedup, onFree, onFree, null, false);
	}

	public void OnClick(){
		if (onClick != null) {
			onClick();	
		}
	}
}
