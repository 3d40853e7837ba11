using JALMELIO.UI;

/// <summary>
/// Menu base of the game: back takes the menu off its screen's stack.
/// </summary>
public abstract class KrakenMenuController : AbstractMenuController
{
    public override void OnBack()
    {
        if (parentScreenController != null)
        {
            parentScreenController.HideMenu(this);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}
