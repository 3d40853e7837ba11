/*
 * Generic two-button modal filled positionally by Setup: title, description, an optional icon
 * sprite, continue and cancel callbacks, then two optional label overrides. Each button hides the
 * modal first and then calls its callback, if one was given.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using JALMELIO;

public class ConfirmationModalController : KrakenModalController
{
    #region Inspector Variables
    public TMP_Text title;
    public TMP_Text description;
    public Image icon;
    public TMP_Text continueButtonLabel;
    public TMP_Text cancelButtonLabel;
    #endregion

    #region Controller Variables
    private Action continueCallback;
    private Action cancelCallback;

    public string defaultContinueLabel = "Continue";
    public string defaultCancelLabel = "Cancel";
    #endregion

    #region BaseKrakenModalController Methods Override

    public override void Setup(params object[] args) 
    {
        title.text = (string)args[0];
        description.text = (string)args[1];

        icon.sprite = (Sprite)args[2];
        // Passing a null sprite hides the icon object.
        icon.gameObject.SetActive(icon.sprite != null);

        continueCallback = (Action)args[3];
        cancelCallback = (Action)args[4];

        // A label argument that is missing, null or empty falls back to the inspector default;
        // args 0 to 4 must always be present.
        continueButtonLabel.text = (args.Length > 5 && !string.IsNullOrEmpty((string)args[5])) ? (string)args[5] : defaultContinueLabel;
        cancelButtonLabel.text = (args.Length > 6 && !string.IsNullOrEmpty((string)args[6])) ? (string)args[6] : defaultCancelLabel;
    }

    #endregion

    #region Controller Methods

    public void OnCancelButtonClicked()
    {
        KrakenScreenController.Instance.HideModal<ConfirmationModalController>();
        if(cancelCallback != null)
            cancelCallback();
    }

    public void OnContinueButtonClicked()
    {
        KrakenScreenController.Instance.HideModal<ConfirmationModalController>();
        if(continueCallback != null)
            continueCallback();
    }

    #endregion
}
