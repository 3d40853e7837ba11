// Grant types for Squid oauth2 logins
public class GrantType
{
	private readonly string myName;

	/// <summary>
	/// The constructor is private, so the static fields are the only instances.
	/// </summary>
	private GrantType(string name)
	{
		myName = name;
	}

	/*
	 * Temporary guest login, local username stored via Device.UniqueIdentifier 
	 * Requires username
	 * Returns an access token
	 */
	public static readonly GrantType TEMPORARY = new GrantType("urn:priledex:temporary:v1");

	/*
	 * Facebook login with Facebook user id
	 * Requires username and access token.
	 * Returns an access token
	 */
	public static readonly GrantType FACEBOOK = new GrantType("urn:priledex:facebook:v1");

	/*
	 * Password login, email stored login
	 * Requires username and password and clientname / clientpassword headers.
	 *   (This will need to use a different class, PasswordSquidCredentials.
	 * Returns access and refresh tokens.
	 */
	public static readonly GrantType PASSWORD = new GrantType("password");

	/*
	 * Refresh token login
	 * Requires an existing refresh token
	 * Returns an access token
	 */
	public static readonly GrantType REFRESH_TOKEN = new GrantType("refresh_token");

	/*
	 * Email verification login.  This would have to be implemented differently
	 * in the client.
	 */
	public static readonly GrantType VERIFICATION = new GrantType("verification");

	/*
	 * Google with user.id
	 */
	public static readonly GrantType GOOGLE = new GrantType("urn:priledex:google:v1");

	/*
	 * panelapi Google with user.id
	 */
	public static readonly GrantType PANELAPI = new GrantType("urn:priledex:panelapi:v1");

	/*
	 * Gamecenter Login with gamecentrPlayerId (i.e. playerID, not aliased)
	 */
	public static readonly GrantType GAME_CENTER = new GrantType("urn:priledex:gamecenter:v1");

	/*
	 * GooglePlayGameService Login with googlePlayGameServicePlayerId
	 */
	public static readonly GrantType GOOGLE_PLAY_GAME_SERVICE = new GrantType("urn:priledex:googleplaygameservice:v1");

	/// <summary>
	/// Returns the exact string given to the constructor, e.g. "refresh_token" for REFRESH_TOKEN.
	/// </summary>
	public override string ToString()
	{
		return myName;
	}
}
