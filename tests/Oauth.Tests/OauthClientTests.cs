/*
 * Checks the client-credentials OAuth client against a token endpoint served by a local
 * HttpListener. It tests that repeated creates with a key share one client and that a token is
 * reused until shortly before expiry. After two releases the key yields a fresh client, and failed
 * or unreachable token requests yield null. The listener returns 200 only when the expected form
 * fields arrive, and numbers its tokens t1, t2 and so on.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Alrenex.Talvivex.Common.Logging;
using Alrenex.Talvivex.Oauth;
using Xunit;

public class OauthClientTests
{
    [Fact]
    public async Task ClientCredentialsTokenIsCachedUntilShortlyBeforeExpiry()
    {
        // A listener on port 0 gets a free port from the OS; it is stopped so HttpListener can
        // take that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/token/";
        probe.Stop();
        using var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        int requests = 0;
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                var form = new StreamReader(context.Request.InputStream).ReadToEnd();
                // The secret "s&cret" must arrive form-encoded as s%26cret.
                var ok = form.Contains("grant_type=client_credentials") && form.Contains("client_id=id") && form.Contains("client_secret=s%26cret");
                context.Response.StatusCode = ok ? 200 : 401;
                // Every token lasts 2 s, and a body is sent even with a 401.
                var body = Encoding.UTF8.GetBytes($"{{\"access_token\":\"t{++requests}\",\"token_type\":\"Bearer\",\"expires_in\":2}}");
                context.Response.OutputStream.Write(body);
                context.Response.Close();
            }
        });

        var factory = new OauthClientFactory(new NullLogger());
        var client = factory.CreateOrReferenceClientWithClientCredentialsFlow("key", "Calc", url, "id", "s&cret");
        Assert.Same(client, factory.CreateOrReferenceClientWithClientCredentialsFlow("key", "Calc", url, "id", "s&cret"));
        Assert.Equal("t1", await client.GetCurrentAccessTokenAsync());
        Assert.Equal("t1", await client.GetCurrentAccessTokenAsync());
        Assert.Equal(1, requests);
        // After 1.2 s of a 2 s lifetime the cached token counts as near expiry, so the next call
        // fetches t2.
        await Task.Delay(1200);
        Assert.Equal("t2", await client.GetCurrentAccessTokenAsync());

        // Released once for each of the two creates; the next create with the same key then builds
        // a new client.
        factory.ReleaseClient("key");
        factory.ReleaseClient("key");
        var wrong = factory.CreateOrReferenceClientWithClientCredentialsFlow("key", "Calc", url, "id", "wrong");
        Assert.NotSame(client, wrong);
        // The wrong secret gets a 401, so no token is returned.
        Assert.Null(await wrong.GetCurrentAccessTokenAsync());
        // Nothing listens on port 1, so the token request fails and yields null.
        Assert.Null(await factory.CreateOrReferenceClientWithClientCredentialsFlow("x", "Calc", "http://127.0.0.1:1/token", "id", "s").GetCurrentAccessTokenAsync());
    }
}
