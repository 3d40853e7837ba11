/// <summary>
/// Size of a styled progress bar; each size has its own set of style assets.
/// </summary>
public enum ProgressBarSizeEnum
{
    PROGRESS_BAR_SIZE_NORMAL,
    PROGRESS_BAR_SIZE_SMALL,
    PROGRESS_BAR_SIZE_LARGE,
}
