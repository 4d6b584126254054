using System.Threading.Tasks;

namespace Alrenex.Talvivex.Oauth
{
    /// <summary>
    /// An OAuth client shared by every web service that uses the same credentials.
    /// </summary>
    public interface IOauthClient
    {
        string ClientKey { get; }

        /// <summary>
        /// The cached access token, fetched anew when it has (nearly) expired; null on failure.
        /// </summary>
        Task<string> GetCurrentAccessTokenAsync();
    }

    public interface IOauthClientFactory
    {
        /// <summary>
        /// Returns the client of the key, created on first use; each call adds a reference that
        /// ReleaseClient drops.
        /// </summary>
        IOauthClient CreateOrReferenceClientWithClientCredentialsFlow(string clientKey, string clientName, string authorizationUrl, string clientId, string clientSecret);

        void ReleaseClient(string clientKey);
    }
}
