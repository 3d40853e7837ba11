using JALMELIO.UI;

/// <summary>
/// Modal base of the game: back hides the modal, unless the modal refuses through WillHide.
/// </summary>
public abstract class KrakenModalController : AbstractModalController
{
    protected AssetStore assetStore
    {
        get { return AssetStore.Instance; }
    }

    public override void OnBack()
    {
        if (parentScreenController != null)
        {
            parentScreenController.HideModal(this, false);
        }
        else if (WillHide())
        {
            gameObject.SetActive(false);
        }
    }
}
