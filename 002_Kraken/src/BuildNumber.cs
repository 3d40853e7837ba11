/// <summary>
/// The build number of this client, appended to the version it reports ("1.2.&lt;build&gt;"). The
/// build pipeline writes it; a local build reports 0.
/// </summary>
public static class BuildNumber
{
	public const int Build = 0;
}
