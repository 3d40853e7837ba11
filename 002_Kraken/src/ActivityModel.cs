/// <summary>
/// Base of the results of realm activities (a resource gathering, a wonder capture): how the
/// activity ended.
/// </summary>
public class ActivityModel
{
	public ActivityModelResult result;

	public bool IsSuccess
	{
		get
		{
			return result == ActivityModelResult.NORMAL;
		}
	}
}
