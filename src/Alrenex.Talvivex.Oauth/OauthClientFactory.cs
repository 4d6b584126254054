/*
 * Hands out OAuth clients that get access tokens with the client credentials grant, one client per
 * key shared by all callers of that key. The factory keeps the clients in a lock-protected
 * dictionary with a reference count: each create-or-reference call adds one, ReleaseClient takes
 * one away and drops the client at zero, so every acquire needs a matching release. Each client
 * caches its token behind a single-permit semaphore, so concurrent callers wait for one request
 * instead of posting several, and failures are logged and returned as null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Threading.Tasks;
using Alrenex.Talvivex.Common.Interfaces;

namespace Alrenex.Talvivex.Oauth
{
    /// <summary>
    /// Keeps the OAuth clients, shared and reference-counted per client key.
    /// </summary>
    public class OauthClientFactory : IOauthClientFactory
    {
        private readonly ILogger _logger;
        private readonly Dictionary<string, OauthClient> _clients = new Dictionary<string, OauthClient>();

        public OauthClientFactory(ILogger logger)
        {
            _logger = logger;
        }

        public IOauthClient CreateOrReferenceClientWithClientCredentialsFlow(string clientKey, string clientName, string authorizationUrl, string clientId, string clientSecret)
        {
            lock (_clients)
            {
                // A later call with a known key returns the first client; its name, URL and
                // credentials are ignored, not compared.
                if (!_clients.TryGetValue(clientKey, out var client))
                {
                    client = new OauthClient(clientKey, clientName, authorizationUrl, clientId, clientSecret, _logger);
                    _clients.Add(clientKey, client);
                }
                client.References++;
                return client;
            }
        }

        public void ReleaseClient(string clientKey)
        {
            lock (_clients)
            {
                // An unknown key is ignored.
                if (_clients.TryGetValue(clientKey, out var client) && --client.References <= 0)
                {
                    // This only drops the client from the dictionary; a caller still holding it
                    // can keep using it, and the next call with the key creates a new client with
                    // an empty token cache.
                    _clients.Remove(clientKey);
                }
            }
        }
    }

    /// <summary>
    /// Client credentials flow (RFC 6749 4.4): the client id and secret are posted as a form to the
    /// authorization (token) URL; the token is kept until shortly before its expires_in ends.
    /// </summary>
    internal class OauthClient : IOauthClient
    {
        /// <summary>
        /// One HttpClient shared by every OauthClient; a token request that takes longer than 15
        /// seconds throws and ends in the catch below.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

        private readonly string _clientName;
        private readonly string _authorizationUrl;
        private readonly string _clientId;
        private readonly string _clientSecret;
        private readonly ILogger _logger;
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);
        private string _accessToken;
        private DateTime _expiresUtc;

        /// <summary>
        /// Changed only by the factory, under its dictionary lock.
        /// </summary>
        internal int References;

        public string ClientKey { get; }

        internal OauthClient(string clientKey, string clientName, string authorizationUrl, string clientId, string clientSecret, ILogger logger)
        {
            ClientKey = clientKey;
            _clientName = clientName;
            _authorizationUrl = authorizationUrl;
            _clientId = clientId;
            _clientSecret = clientSecret;
            _logger = logger;
        }

        public async Task<string> GetCurrentAccessTokenAsync()
        {
            // While one caller renews the token, the others wait here and then get the cached one.
            await _lock.WaitAsync().ConfigureAwait(false);
            try
            {
                if (_accessToken != null && DateTime.UtcNow < _expiresUtc)
                {
                    return _accessToken;
                }
                // Cleared first so a failed renewal leaves no expired token behind for the next
                // call.
                _accessToken = null;

                var form = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "grant_type", "client_credentials" },
                    { "client_id", _clientId },
                    { "client_secret", _clientSecret }
                });
                using (var response = await Http.PostAsync(_authorizationUrl, form).ConfigureAwait(false))
                {
                    var body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        _logger.LogError("OAuth token request of {0} failed: {1} {2}", _clientName, (int)response.StatusCode, response.ReasonPhrase);
                        return null;
                    }
                    // Only access_token and expires_in are read from the JSON; a body that is not
                    // valid JSON throws into the catch.
                    var token = (TokenResponse)new DataContractJsonSerializer(typeof(TokenResponse)).ReadObject(new MemoryStream(body));
                    if (string.IsNullOrEmpty(token.AccessToken))
                    {
                        _logger.LogError("OAuth token response of {0} has no access_token", _clientName);
                        return null;
                    }
                    // Renew 30 s before the expiry (half way for short lifetimes); without expires_in, fetch on every call.
                    _expiresUtc = DateTime.UtcNow.AddSeconds(token.ExpiresIn - Math.Min(30, token.ExpiresIn / 2.0));
                    _accessToken = token.AccessToken;
                    return _accessToken;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("OAuth token request of {0} failed: {1}", _clientName, ex.Message);
                return null;
            }
            finally
            {
                // Released in finally so a failing request cannot leave later callers waiting
                // forever.
                _lock.Release();
            }
        }

        [DataContract]
        internal class TokenResponse
        {
            [DataMember(Name = "access_token")]
            public string AccessToken { get; set; }

            [DataMember(Name = "expires_in")]
            public double ExpiresIn { get; set; }
        }
    }
}
