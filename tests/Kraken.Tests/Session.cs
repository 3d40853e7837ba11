using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

/// <summary>
/// Runs the program as README starts it: the server stand-in on free loopback ports, then the Player with a script of
/// typed commands, and gives back what the Player printed.
/// </summary>
public sealed class Session : IDisposable
{
    static readonly string Root = FindRoot();
    static readonly string Configuration = AppContext.BaseDirectory.Contains("/Release/") ? "Release" : "Debug";
    readonly string data = Directory.CreateTempSubdirectory("kraken-player").FullName;
    Process server;
    readonly System.Text.StringBuilder serverLog = new System.Text.StringBuilder();

    /// <summary>What the server stand-in logged so far: a line a request ("POST game/auth/ping 200", "WS SUBSCRIBE ...").</summary>
    public string ServerLog
    {
        get
        {
            lock (serverLog)
            {
                return serverLog.ToString();
            }
        }
    }
    public int Port { get; private set; }
    /// <summary>More options of the Player's command line (e.g. the device's sign-in accounts).</summary>
    public string PlayerOptions { get; set; } = "";
    public string Data => data;

    static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "Kraken.sln")))
        {
            dir = dir.Parent;
        }
        return dir.FullName;
    }

    static string Program(string name) => Path.Combine(Root, "stubs", name, "bin", Configuration, "net10.0", name + ".dll");

    public Session(bool startServer = true)
    {
        Port = FreePorts();
        if (startServer)
        {
            StartServer();
        }
    }

    // The ports handed out to the sessions of this run, whose servers may not listen yet.
    static readonly HashSet<int> Taken = new HashSet<int>();

    static int FreePorts()
    {
        while (true)
        {
            var first = new TcpListener(IPAddress.Loopback, 0);
            first.Start();
            var port = ((IPEndPoint)first.LocalEndpoint).Port;
            try
            {
                lock (Taken)
                {
                    if (Taken.Contains(port) || Taken.Contains(port + 1))
                    {
                        continue;
                    }
                    Taken.Add(port);
                    Taken.Add(port + 1);
                }
                var second = new TcpListener(IPAddress.Loopback, port + 1);
                second.Start();
                second.Stop();
                return port;
            }
            catch (SocketException)
            {
            }
            finally
            {
                first.Stop();
            }
        }
    }

    public void StartServer()
    {
        server = Process.Start(new ProcessStartInfo("dotnet", $"\"{Program("GameServer")}\" --urls \"https://127.0.0.1:{Port};http://127.0.0.1:{Port + 1}\"")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        });
        server.OutputDataReceived += (sender, line) =>
        {
            lock (serverLog)
            {
                serverLog.AppendLine(line.Data);
            }
        };
        server.ErrorDataReceived += (sender, line) => { };
        server.BeginOutputReadLine();
        server.BeginErrorReadLine();
        var deadline = DateTime.UtcNow.AddSeconds(30);
        while (DateTime.UtcNow < deadline)
        {
            try
            {
                using var client = new TcpClient();
                client.Connect(IPAddress.Loopback, Port);
                return;
            }
            catch (SocketException)
            {
                Thread.Sleep(200);
            }
        }
        throw new TimeoutException("the server stand-in did not start");
    }

    /// <summary>Waits until the server stand-in has logged this text.</summary>
    public void WaitForServerLog(string text, int seconds = 60)
    {
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (!ServerLog.Contains(text))
        {
            if (DateTime.UtcNow > deadline)
            {
                throw new TimeoutException("the server never logged " + text);
            }
            Thread.Sleep(100);
        }
    }

    /// <summary>Calls one of the server stand-in's loopback admin paths (its own events: a notice, dropped sockets).</summary>
    public void Admin(string action, string form)
    {
        using var client = new HttpClient();
        var answer = client.PostAsync($"http://127.0.0.1:{Port + 1}/admin/{action}", new StringContent(form, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded")).Result;
        answer.EnsureSuccessStatusCode();
    }

    public void StopServer()
    {
        server.Kill(true);
        server.WaitForExit();
    }

    /// <summary>Runs the Player with these commands, one a line, and returns everything it printed.</summary>
    public string Play(params string[] commands) => PlayAs(null, commands);

    /// <summary>As Play, on a device that logged in before with this refresh token.</summary>
    public string PlayAs(string refreshToken, params string[] commands) => PlayOn(data, refreshToken, commands);

    /// <summary>As PlayAs, on a device of its own (a run folder under the session's), so that two players can play at once.</summary>
    public string PlayOn(string device, string refreshToken, params string[] commands)
    {
        var folder = Directory.CreateDirectory(Path.Combine(data, device)).FullName;
        var script = Path.Combine(folder, "script.txt");
        File.WriteAllLines(script, commands);
        var player = Process.Start(new ProcessStartInfo("dotnet", $"\"{Program("Player")}\" --server https://127.0.0.1:{Port} --data \"{folder}\" --script \"{script}\" {PlayerOptions}" + (refreshToken != null ? " --refresh-token " + refreshToken : ""))
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        });
        var error = player.StandardError.ReadToEndAsync();
        var output = player.StandardOutput.ReadToEnd();
        player.WaitForExit();
        return output + error.Result;
    }

    public void Dispose()
    {
        if (server != null && !server.HasExited)
        {
            server.Kill(true);
        }
        try
        {
            Directory.Delete(data, true);
        }
        catch (IOException)
        {
        }
    }
}
