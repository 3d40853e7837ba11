/// <summary>
/// Gives the screen controller in use, whichever scene holds it: the splash screen while logging
/// in, the main screen in game.
/// </summary>
public static class ActiveKrakenScreenController
{
    public static BaseKrakenScreenController Instance
    {
        get
        {
            if (KrakenScreenController.Instance != null)
            {
                return KrakenScreenController.Instance;
            }
            return BaseKrakenScreenController.ActiveScreen;
        }
    }
}
