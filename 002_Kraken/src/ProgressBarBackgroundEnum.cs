/// <summary>
/// Background of a styled progress bar; NONE keeps the current one.
/// </summary>
public enum ProgressBarBackgroundEnum
{
    PROGRESS_BAR_BACKGROUND_NONE,
    PROGRESS_BAR_BACKGROUND_DARK,
    PROGRESS_BAR_BACKGROUND_COMMON,
    PROGRESS_BAR_BACKGROUND_RARE,
    PROGRESS_BAR_BACKGROUND_EPIC,
    PROGRESS_BAR_BACKGROUND_UPGRADING,
}
