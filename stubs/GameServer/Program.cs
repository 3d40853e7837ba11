// Stand-in for the game's server: answers the game/... paths that the client calls, over HTTP POST and over the
// subscription WebSocket, with the state slices the client reads, from small plain JSON data files. No game rules.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
// The client posts over HTTPS and checks the certificate: one issued at start by the stand-in CA of data/, which the
// Player's device trusts, serves the https:// URLs.
builder.WebHost.ConfigureKestrel(kestrel => kestrel.ConfigureHttpsDefaults(https => https.ServerCertificate = Issued()));
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();
var game = new Game(Path.Combine(AppContext.BaseDirectory, "data"));
app.UseWebSockets();
app.Use(async (ctx, next) =>
{
    if (ctx.WebSockets.IsWebSocketRequest)
    {
        if (!game.SocketsOpen)
        {
            ctx.Response.StatusCode = 503;
            return;
        }
        using var socket = await ctx.WebSockets.AcceptWebSocketAsync();
        await new Subscriber(game, socket, ctx.Request.Headers.Authorization.ToString()).Run();
        return;
    }
    await next();
});
// Asset bundles: the manifest lists each file of data/bundles with its MD5, and each file is served as it is.
app.MapGet("/{version}/assets/{platform}/{file}", (string file) =>
{
    var bundles = Path.Combine(AppContext.BaseDirectory, "data", "bundles");
    if (file == "BundleHashes.json")
    {
        var manifest = new JsonObject();
        foreach (var bundle in Directory.GetFiles(bundles))
        {
            var bytes = File.ReadAllBytes(bundle);
            manifest[Path.GetFileName(bundle)] = new JsonObject { ["hash"] = Convert.ToHexStringLower(MD5.HashData(bytes)), ["size"] = bytes.Length };
        }
        return Results.Text(manifest.ToJsonString(), "application/json");
    }
    var path = Path.Combine(bundles, Path.GetFileName(file));
    return File.Exists(path) ? Results.File(path, "application/octet-stream") : Results.NotFound();
});
// Loopback-only admin paths that stand for the server's own events: POST /admin/notice (user, message[, type]) makes a
// notice for a player and pushes it to the player's notice channel; POST /admin/sockets (open=false|true) drops every
// subscription socket and refuses new ones, or takes them again; POST /admin/push (channel, payload JSON) pushes a DATA
// message to a channel's subscribers; POST /admin/startup_notice (text[, type]) sets the start-up notice of the next
// login and resume answers (an empty text clears it).
app.MapPost("/admin/{action}", async (HttpContext ctx, string action) =>
{
    if (ctx.Connection.RemoteIpAddress == null || !System.Net.IPAddress.IsLoopback(ctx.Connection.RemoteIpAddress))
    {
        return Results.StatusCode(403);
    }
    var form = ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : null;
    string Field(string key) => form != null && form.TryGetValue(key, out var value) ? value.ToString() : ctx.Request.Query[key].ToString();
    try
    {
        JsonObject answer = action switch
        {
            "notice" => game.AddNotice(Field("user"), Field("message"), int.TryParse(Field("type"), out var type) ? type : 0),
            "sockets" => game.SetSockets(Field("open") != "false"),
            "startup_notice" => game.SetStartupNotice(Field("text"), int.TryParse(Field("type"), out var noticeType) ? noticeType : 0),
            "push" => new JsonObject { ["pushed"] = game.Push(Field("channel"), JsonNode.Parse(Field("payload")).AsObject()) },
            _ => throw new GameError(404, "Unknown admin path " + action),
        };
        Console.WriteLine($"ADMIN {action} {answer.ToJsonString()}");
        return Results.Text(answer.ToJsonString(), "application/json");
    }
    catch (GameError e)
    {
        return Results.Text(new JsonObject { ["exception"] = e.Message }.ToJsonString(), "application/json", statusCode: e.status);
    }
});
app.MapPost("/{**path}", async (HttpContext ctx, string path) =>
{
    var query = new JsonObject();
    if (ctx.Request.HasFormContentType)
    {
        foreach (var field in await ctx.Request.ReadFormAsync())
        {
            query[field.Key] = field.Value.Count > 1 ? new JsonArray(field.Value.Select(v => (JsonNode)JsonValue.Create(v)).ToArray()) : JsonValue.Create(field.Value.ToString());
        }
    }
    var (status, body) = game.Handle(path, query, ctx.Request.Headers.Authorization.ToString(), null);
    Console.WriteLine($"POST {path} {status}");
    ctx.Response.StatusCode = status;
    ctx.Response.ContentType = "application/json";
    await ctx.Response.WriteAsync(body.ToJsonString());
});
// Stopping the server drops the subscription sockets at once instead of waiting for them to end.
app.Lifetime.ApplicationStopping.Register(() => game.SetSockets(false));
app.Run();

static X509Certificate2 Issued()
{
    using var authority = X509Certificate2.CreateFromPemFile(Path.Combine(AppContext.BaseDirectory, "data", "stand-in-ca.pem"));
    using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
    var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256);
    var names = new SubjectAlternativeNameBuilder();
    names.AddIpAddress(System.Net.IPAddress.Loopback);
    names.AddIpAddress(System.Net.IPAddress.IPv6Loopback);
    names.AddDnsName("localhost");
    request.CertificateExtensions.Add(names.Build());
    using var certificate = request.Create(authority, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1), RandomNumberGenerator.GetBytes(8));
    using var withKey = certificate.CopyWithPrivateKey(key);
    return X509CertificateLoader.LoadPkcs12(withKey.Export(X509ContentType.Pfx), null);
}
