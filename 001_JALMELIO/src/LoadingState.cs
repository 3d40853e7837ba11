/// <summary>
/// Stages of loading one asset in the background. DONE is another name for Done; NOT_NEEDED marks
/// a load that was skipped because the asset was already at hand.
/// </summary>
public enum LoadingState
{
    None,
    Downloading,
    LoadingBundle,
    LoadingAsset,
    Done,
    DONE = Done,
    NOT_NEEDED
}
