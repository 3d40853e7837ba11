/*
 * Shows the wall bubble only while no land is selected, following the city layout's selection
 * events. A tap animates the bubble, opens the city defence dialog and returns true.
 */
using UnityEngine;

using Kraken.AnimationExtentions;
using UnityEngine.UI;

public class WallContextBubble : MonoBehaviour, IClickListener
{
    public Image background;

	void Start()
	{
        SingletonBehaviour<CityLayoutController>.Instance.ObserveLandSelections(OnLandSelected);
	}

	void OnLandSelected(int selectedLandId)
	{
		// Any negative id shows the bubble; an id of zero or more hides it.
		gameObject.SetActive(selectedLandId < 0);
	}

    public bool OnClick()
    {
        background.transform.AnimateTap();
        KrakenScreenController.Instance.ShowDialog<CityDefenceDialogController>();
        return true;
    }
}
