using JALMELIO.UI;
using UnityEngine;

/// <summary>
/// Dialog base of the game: the back key, the back button and the close button all take the dialog
/// off its screen's stack.
/// </summary>
public abstract class KrakenDialogController : AbstractDialogController
{
    /// <summary>
    /// The dialog's back button, which a flow may hide when going back makes no sense.
    /// </summary>
    public GameObject dialogBackButton;

    protected AssetStore assetStore
    {
        get { return AssetStore.Instance; }
    }

    public override void OnBack()
    {
        OnBackButtonClicked();
    }

    public virtual void OnBackButtonClicked()
    {
        Close();
    }

    public virtual void OnCloseButtonClicked()
    {
        Close();
    }

    protected void Close()
    {
        if (parentScreenController != null)
        {
            parentScreenController.HideDialog(this);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}
