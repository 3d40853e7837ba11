/*
 * Hands JSON strings to ParseSubscriptionResponse and then pumps engine frames until the
 * registered hooks have run, since the hooks run during frames rather than inside the parse call.
 * Hooks are registered per payload key under a caller's name, and a transaction observer is told
 * when a batch of hook calls opens and closes. The last test builds a self-signed certificate and
 * passes it, converted to BouncyCastle's structure, to the default certificate verifier.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using UnityEngine;
using Xunit;

/// <summary>
/// RemoteClient parses what the subscription socket sends and hands each key to its response hooks; its requests take
/// only a server certificate that a trusted root issued.
/// </summary>
public class RemoteClientTests
{
    /// <summary>
    /// At most 200 frames with 5 ms sleeps between them; it stops early once done returns true and
    /// does not fail on time-out, leaving that to the asserts.
    /// </summary>
    static void FramesUntil(Func<bool> done)
    {
        for (int i = 0; i < 200 && !done(); i++)
        {
            EngineLoop.Frame();
            Thread.Sleep(5);
        }
    }

    [Fact]
    public void PushedDataReachesEveryHookEvenWhenOneThrows()
    {
        var client = new BestHttpRemoteClient(new RemoteClientConfiguration(), false);
        int? serverTime = null;
        List<int> noticeIds = null;
        var transactions = new List<bool>();
        // The observer receives true when the hook calls for a message open and false when they
        // close.
        client.AddResponseHookTransactionObserver(open => transactions.Add(open));
        // The throwing hook shares its key with "second", which must still receive the value.
        client.AddResponseHook<int>("server_time", "first", value => throw new InvalidOperationException("a broken store"));
        client.AddResponseHook<int>("server_time", "second", value => serverTime = value);
        client.AddResponseHook<List<JObject>>("notices", "third", value => noticeIds = value.Select(n => (int)n["id"]).ToList());
        // "mails" is not in the payload, so this hook must not run.
        client.AddResponseHook<int>("mails", "fourth", value => throw new InvalidOperationException("not pushed, never called"));

        client.ParseSubscriptionResponse("{\"type\": 1, \"payload\": {\"server_time\": 1234, \"notices\": [{\"id\": 7}, {\"id\": 9}]}}");
        FramesUntil(() => serverTime.HasValue && noticeIds != null);

        Assert.Equal(1234, serverTime);
        Assert.Equal(new[] { 7, 9 }, noticeIds);
        Assert.Equal(new[] { true, false }, transactions);
    }

    [Fact]
    public void AMalformedOrUntypedMessageTriggersNoHook()
    {
        var client = new BestHttpRemoteClient(new RemoteClientConfiguration(), false);
        var calls = 0;
        client.AddResponseHook<int>("server_time", "only", value => calls++);

        // Malformed JSON, a missing type and a missing payload come first; the valid message comes
        // last so that FramesUntil waits for it.
        client.ParseSubscriptionResponse("{not json");
        client.ParseSubscriptionResponse("{\"payload\": {\"server_time\": 1}}");
        client.ParseSubscriptionResponse("{\"type\": 1}");
        client.ParseSubscriptionResponse("{\"type\": 1, \"payload\": {\"server_time\": 5}}");
        FramesUntil(() => calls > 0);
        // Five more frames give any late hook call from the earlier messages a chance to show in
        // the count.
        EngineLoop.RunFrames(5);

        Assert.Equal(1, calls);
    }

    [Fact]
    public void AHookAddedAgainByTheSameCallerReplacesTheFirst()
    {
        var client = new BestHttpRemoteClient(new RemoteClientConfiguration(), false);
        var seen = new List<string>();
        client.AddResponseHook<int>("server_time", "store", value => seen.Add("old"));
        // The same caller name on the same key replaces the first hook, so "old" is never seen.
        client.AddResponseHook<int>("server_time", "store", value => seen.Add("new"));
        client.AddResponseHook<int>("user", "store", value => seen.Add("removed"));
        // The payload below still carries "user", but its hook has been removed.
        client.RemoveResponseHook("user", "store");

        client.ParseSubscriptionResponse("{\"type\": 1, \"payload\": {\"server_time\": 5, \"user\": 1}}");
        FramesUntil(() => seen.Count > 0);
        EngineLoop.RunFrames(5);

        Assert.Equal(new[] { "new" }, seen);
    }

    [Fact]
    public void AServerCertificateThatNoTrustedRootIssuedIsRefused()
    {
        using var key = ECDsa.Create();
        // Valid from a day before until a day after now, so only its issuer can make it fail.
        using var selfSigned = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256).CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        var certs = new[] { X509CertificateStructure.GetInstance(Asn1Object.FromByteArray(selfSigned.RawData)) };

        Assert.False(BestHttpRemoteClient.DEFAULT_CERT_VERIFYER.IsValid(new Uri("https://127.0.0.1/"), certs));
    }
}
