/// <summary>
/// Error answer of an auth request: the server's message and an error code.
/// </summary>
public class LoginFailurePacket
{
	/// <summary>
	/// Code of a user creation refused because the device already has an active user.
	/// </summary>
	public const string ACTIVE_USER_EXISTS = "ACTIVE_USER_EXISTS";

	public string exception;
	public string code;
}
