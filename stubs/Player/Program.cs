// The start: plays the Unity player's part. It builds what each scene holds, loads scene 0 (Splash), runs frames
// paced to real time, and reads typed commands that stand for a player's touches (see Commands.cs), from standard
// input or from --script FILE, one a line.
//   dotnet run --project stubs/Player -- --server https://127.0.0.1:5443 [--data DIR] [--script FILE] [--refresh-token TOKEN]
//     [--facebook TOKEN] [--google-play CODE] [--debug-buttons true]
// The subscription socket is at the server's port + 1 unless --subscription ws://HOST:PORT names it.
using UnityEngine;

var options = new Dictionary<string, string>();
for (int i = 0; i + 1 < args.Length; i += 2)
{
    options[args[i].TrimStart('-')] = args[i + 1];
}
// Stands for the device's trust store, which holds the server stand-in's certificate authority: the root file is read
// from the process's environment when the first server certificate is checked.
setenv("SSL_CERT_FILE", Path.Combine(AppContext.BaseDirectory, "stand-in-ca.pem"), 1);
var data = Path.GetFullPath(options.GetValueOrDefault("data") ?? Path.Combine(Directory.GetCurrentDirectory(), "UnityData"));
Environment.SetEnvironmentVariable("KRAKEN_DATA_DIR", data);
// The game's own settings files ship beside the Player; the run's folder gets a copy, as a build's StreamingAssets.
var streaming = Path.Combine(data, "StreamingAssets");
Directory.CreateDirectory(streaming);
foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "StreamingAssets")))
{
    File.Copy(file, Path.Combine(streaming, Path.GetFileName(file)), true);
}

if (options.TryGetValue("refresh-token", out var refreshToken))
{
    // Stands for a device that logged in before: its saved refresh token, under the key the preference store reads.
    var key = typeof(PreferenceStore).GetField("KEY_KRAKEN_REFRESH_TOKEN", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
    PlayerPrefs.SetString((string)key, refreshToken);
    PlayerPrefs.Save();
}

// Stands for the sign-in accounts of the device (its Facebook app's access token, its Play Games account's auth code).
Facebook.Unity.FB.DeviceAccessToken = options.GetValueOrDefault("facebook");
GooglePlayGames.PlayGamesPlatform.DeviceAuthCode = options.GetValueOrDefault("google-play");

var config = BlankAssets.Create<KrakenConfig>("KrakenConfig");
if (options.TryGetValue("server", out var server))
{
    var uri = new Uri(server);
    config.serverConfiguration.appServerUrl = uri.Host;
    config.serverConfiguration.appServerSecurePort = uri.Port;
    config.serverConfiguration.appServerInsecurePort = uri.Port;
    config.serverConfiguration.subscriptionServerUrl = uri.Host;
    config.serverConfiguration.subscriptionServerPort = uri.Port + 1;
    // The server's plain HTTP port also serves the asset bundles.
    config.serverConfiguration.assetServerUrl = string.Format("http://{0}:{1}", uri.Host, uri.Port + 1);
}
// A development server's configuration shows the debug buttons (reset the user, clear the cache).
config.serverConfiguration.enableDebugButtons |= options.GetValueOrDefault("debug-buttons") == "true";
if (options.TryGetValue("subscription", out var subscription))
{
    var uri = new Uri(subscription);
    config.serverConfiguration.subscriptionServerUrl = uri.Host;
    config.serverConfiguration.subscriptionServerPort = uri.Port;
}

Scenes.Register(config);
UnityEngine.SceneManagement.SceneManager.LoadScene(0);
var commands = new Commands();
commands.Frames(3);
var input = options.TryGetValue("script", out var script) ? new StringReader(File.ReadAllText(script)) : Console.In;
string line;
while ((line = input.ReadLine()) != null)
{
    if (!commands.Run(line.Trim()))
    {
        break;
    }
}
EngineLoop.Quit();

[System.Runtime.InteropServices.DllImport("libc")]
static extern int setenv(string name, string value, int overwrite);
