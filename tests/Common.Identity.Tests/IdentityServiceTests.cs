/*
 * Tests IdentityService on a SQLite-backed store in a temporary folder. One service opens the
 * store writable to add users and change settings, and further services open the same folders
 * read-only, as the web APIs do. The first test covers Basic sign-in and how OAuth settings affect
 * it. The second starts the SOAP stub process as a token issuer and checks bearer tokens against
 * the stored issuer, key set and client id. SqliteConnection.ClearAllPools runs after writer
 * changes and before deleting the folder, so no pooled connection keeps the database file open.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using Alrenex.Talvivex.Common.Identity;
using Microsoft.Data.Sqlite;
using Xunit;

public class IdentityServiceTests
{
    /// <summary>
    /// Builds the HTTP Basic Authorization value: Base64 of the UTF-8 text user:password, for
    /// example alice:password123.
    /// </summary>
    static string Basic(string user, string password) =>
        "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{user}:{password}"));

    [Fact]
    public async Task BasicUserAuthenticatesInWritableAndReadOnlyStore()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        try
        {
            var secret = Path.Combine(root, "secret");
            var uac = Directory.CreateDirectory(Path.Combine(root, "uac")).FullName;
            var identity = IdentityService.Create(secret, uac, false);
            await identity.CreateUser(new User("alice", "password123", User.UserRoleArchitect, User.ProviderType.Basic));
            await identity.SetIsEnabled(true);

            SqliteConnection.ClearAllPools();

            // The web APIs open the same store read-only, once its writer has closed it.
            foreach (var service in new[] { IdentityService.Create(secret, uac, true), identity })
            {
                var user = await service.AuthenticateAsync(Basic("alice", "password123"));
                Assert.Equal(("alice", "Architect", User.ProviderType.Basic), (user.Name, user.Role, user.Provider));
                // A wrong password and a missing header both give null rather than an exception.
                Assert.Null(await service.AuthenticateAsync(Basic("alice", "wrong-password")));
                Assert.Null(await service.AuthenticateAsync(null));
            }

            // Mandatory OAuth turns Basic off; clearing the OAuth settings turns it back on.
            await identity.UpdateOauthSettings(new OauthSettings { IsEnabled = true, Preference = OAuthPreferenceType.Mandatory, IssuerUrl = "https://id.example.com", JwksUrl = "https://id.example.com/jwks", ClientId = "client" });
            Assert.Null(await identity.AuthenticateAsync(Basic("alice", "password123")));
            await identity.UpdateOauthSettings(null);
            Assert.NotNull(await identity.AuthenticateAsync(Basic("alice", "password123")));
        }
        finally
        {
            SqliteConnection.ClearAllPools();
            Directory.Delete(root, true);
        }
    }

    [Fact]
    public async Task BearerTokenFromTheSignInServiceSignsInTheOauthUserOfItsEmailAndAudience()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        // Binding port 0 lets the system pick a free port, and the listener is stopped at once so
        // the stub process can bind that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
        probe.Stop();
        // The stub runs as a separate dotnet process from the test output folder and must serve
        // the /token and /jwks paths used below; it is killed in finally.
        var stub = Process.Start("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "Alrenex.Talvivex.Stubs.SoapServer.dll")}\" --port {new Uri(url).Port}");
        using var http = new HttpClient();
        async Task<string> Token(string email)
        {
            // Retries while the stub is still starting, waiting 200 ms after each failed
            // connection; once i reaches 100 (about 20 s) the filter stops matching and the
            // HttpRequestException fails the test.
            for (var i = 0; ; i++)
            {
                try
                {
                    // A password grant for the given email, always asking for client id client
                    // whatever the stored settings say, which the last step relies on.
                    var response = await http.PostAsync(url + "/token", new FormUrlEncodedContent(new Dictionary<string, string>
                        { ["grant_type"] = "password", ["username"] = email, ["password"] = "password", ["client_id"] = "client", ["client_secret"] = "secret" }));
                    return "Bearer " + JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("access_token").GetString();
                }
                catch (HttpRequestException) when (i < 100) { await Task.Delay(200); }
            }
        }
        try
        {
            var secret = Path.Combine(root, "secret");
            var uac = Directory.CreateDirectory(Path.Combine(root, "uac")).FullName;
            var platform = IdentityService.Create(secret, uac, false);
            await platform.CreateUser(new User("ann@example.com", "", User.UserRoleOperator, User.ProviderType.OAuth));
            var settings = new OauthSettings { IsEnabled = true, Preference = OAuthPreferenceType.Preferred, IssuerUrl = url, JwksUrl = url + "/jwks", ClientId = "client" };
            await platform.UpdateOauthSettings(settings);
            SqliteConnection.ClearAllPools();

            var webApi = IdentityService.Create(secret, uac, true);
            // Two requests at once, before the key set is fetched.
            var token = await Token("ann@example.com");
            foreach (var user in await Task.WhenAll(webApi.AuthenticateAsync(token), webApi.AuthenticateAsync(token)))
                Assert.Equal(("ann@example.com", "Operator", User.ProviderType.OAuth), (user.Name, user.Role, user.Provider));
            var unknown = await Token("bob@example.com");
            // A valid token for an email with no stored user is refused with an exception, not
            // with null as a bad Basic password is.
            await Assert.ThrowsAnyAsync<Exception>(() => webApi.AuthenticateAsync(unknown));

            settings.ClientId = "another-client";
            await platform.UpdateOauthSettings(settings);
            SqliteConnection.ClearAllPools();
            token = await Token("ann@example.com");
            // The token still names client while the stored client id is now another-client, so a
            // freshly created read-only service rejects it.
            await Assert.ThrowsAnyAsync<Exception>(() => IdentityService.Create(secret, uac, true).AuthenticateAsync(token));
        }
        finally
        {
            stub.Kill();
            SqliteConnection.ClearAllPools();
            Directory.Delete(root, true);
        }
    }
}
