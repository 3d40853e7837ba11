/*
 * Info modal whose only behaviour is closing itself when its continue button is clicked.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using JALMELIO;

public class DragonInfoModalController : KrakenModalController
{
    #region Controller Methods

    public void OnContinueButtonClicked()
    {
        // Close the modal
        KrakenScreenController.Instance.HideModal<DragonInfoModalController>();
    }

    #endregion
}
