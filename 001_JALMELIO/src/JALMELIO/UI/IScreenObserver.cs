namespace JALMELIO.UI
{
    /// <summary>
    /// Told when a screen controller starts, so stores can react to the screen (splash, main...)
    /// that the game has just entered.
    /// </summary>
    public interface IScreenObserver
    {
        void OnScreenStarted(BaseScreenController screen);
    }
}
