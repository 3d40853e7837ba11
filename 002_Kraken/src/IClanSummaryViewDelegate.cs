/// <summary>
/// Acts on a clan of a clan list: view it, or ask to join it.
/// </summary>
public interface IClanSummaryViewDelegate
{
    void ViewGroup(Group group);

    void RequestJoinGroup(Group group);
}
