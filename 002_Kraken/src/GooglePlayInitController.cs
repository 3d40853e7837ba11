/*
 * At start, configures Google Play Games to request a server auth code, an ID token and the email,
 * installs that configuration, then tries a silent sign-in and only logs the outcome.
 */
using UnityEngine;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using JALMELIO.Utility;
using UnityEngine.SocialPlatforms;

public class GooglePlayInitController : MonoBehaviour
{
    void Start()
    {
        var config = new PlayGamesClientConfiguration.Builder()
            // Retrieving Server Auth Code
            .RequestServerAuthCode(true)
            // Requesting idToken
            .RequestIdToken()
            // Requesting Email
            .RequestEmail()
            .Build();

        // Initialize Client
        PlayGamesPlatform.InitializeInstance(config);

        // Authenticate
        PlayGamesPlatform.Instance.Authenticate((success, error) =>
        {
            Logging.Log("Google Play Services silent login result: {0} {1}", success, error);
        }, true);
    }
}
