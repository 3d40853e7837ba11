using JALMELIO.UI;

/// <summary>
/// Popup base of the game: back hides the popup.
/// </summary>
public abstract class KrakenPopupController : AbstractPopupController
{
    public override void OnBack()
    {
        if (parentScreenController != null)
        {
            parentScreenController.HidePopup(this);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}
