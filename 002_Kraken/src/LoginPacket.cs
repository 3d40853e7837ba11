using JALMELIO.SharedAuthManager;

/// <summary>
/// Answer of login, user creation and resume: the tokens plus the user, the server's game and
/// device configuration, an optional start-up notice and the initial game state.
/// </summary>
public class LoginPacket : BaseLoginPacket
{
	public User user;
	public GameConfig config;
	public DeviceConfig deviceConfig;
	public StartupNotice startupNotice;
	public GameState gameState;
}
