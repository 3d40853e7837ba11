// Stand-in for the game's server: answers the game/... paths that the client calls, over HTTP POST and over the
// subscription WebSocket, with the state slices the client reads, from small plain JSON data files. No game rules.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
// The client posts over HTTPS and accepts any certificate: a self-signed one made at start serves the https:// URLs.
builder.WebHost.ConfigureKestrel(kestrel => kestrel.ConfigureHttpsDefaults(https => https.ServerCertificate = SelfSigned()));
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();
var game = new Game(Path.Combine(AppContext.BaseDirectory, "data"));
app.UseWebSockets();
app.Use(async (ctx, next) =>
{
    if (ctx.WebSockets.IsWebSocketRequest)
    {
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
    ctx.Response.StatusCode = status;
    ctx.Response.ContentType = "application/json";
    await ctx.Response.WriteAsync(body.ToJsonString());
});
app.Run();

static X509Certificate2 SelfSigned()
{
    using var key = RSA.Create(2048);
    var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
    return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
}
