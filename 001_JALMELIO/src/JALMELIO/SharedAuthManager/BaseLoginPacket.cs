namespace JALMELIO.SharedAuthManager
{
    /// <summary>
    /// The tokens a login answers with. No access token means the login did not open a session
    /// (e.g. there is no user yet); a refresh token, when present, is kept for later logins.
    /// </summary>
    public class BaseLoginPacket
    {
        public string accessToken;
        public string refreshToken;
    }
}
