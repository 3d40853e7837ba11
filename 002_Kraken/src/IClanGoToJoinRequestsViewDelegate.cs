/// <summary>
/// Opens the clan's list of join requests.
/// </summary>
public interface IClanGoToJoinRequestsViewDelegate
{
    void GoToJoinRequests();
}
