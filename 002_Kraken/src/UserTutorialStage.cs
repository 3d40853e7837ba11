/// <summary>
/// A tutorial track's current stage and optional completion time.
/// </summary>
public class UserTutorialStage
{
    public int tutorialTrack;
    public int tutorialStage;
    public int? completionDate;
}
