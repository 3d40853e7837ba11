/// <summary>
/// Carries only a success flag for a subscription reply.
/// </summary>
public class SubscriptionResponse
{
	public bool success;
}
