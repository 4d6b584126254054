/*
 * Caches the JSON Web Keys of one configured OAuth issuer, indexed by key identifier (kid), so
 * that tokens can be checked against them. GetPublicKey first checks that the token's issuer
 * matches the configured issuer. Its first call downloads the key set under a one-slot semaphore.
 * A 24-hour timer fetches the set again, and each refresh replaces the whole cache. Dispose stops
 * that timer.
 */
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace Alrenex.Talvivex.Common.Identity
{
    internal class OauthPublicKeys : IDisposable
    {
        private string _issuerUrl;
        private string _jwksUrl;
        private ConcurrentDictionary<string, JsonWebKey> _jwkByKid;
        /// <summary>
        /// Starts at MinValue so that the first refresh always passes the five-minute throttle in
        /// RefreshPublicKeys.
        /// </summary>
        private DateTime _lastFetchUtc = DateTime.MinValue;
        private System.Timers.Timer _refreshTimer;
        private readonly SemaphoreSlim _firstFetchLock = new SemaphoreSlim(1, 1);

        public OauthPublicKeys(string issuerUrl, string jwksUrl)
        {
            _issuerUrl = issuerUrl;
            _jwksUrl = jwksUrl;
            StartRefreshTimer();
        }
        private void StartRefreshTimer()
        {
            _refreshTimer = new System.Timers.Timer();
            _refreshTimer.Elapsed += _refreshTimer_Elapsed;
            // This is 86,400,000 ms. The first timed refresh comes one day after construction,
            // whether or not a fetch has already happened.
            _refreshTimer.Interval = TimeSpan.FromHours(24).TotalMilliseconds;
            _refreshTimer.Start();
        }
        private void StopRefreshTimer()
        {
            if (_refreshTimer != null)
            {
                _refreshTimer.Stop();
                _refreshTimer.Elapsed -= _refreshTimer_Elapsed;
                _refreshTimer = null;
            }
        }
        /// <summary>
        /// Errors are discarded so that the timer keeps running. A failed refresh leaves the
        /// previous dictionary in place.
        /// </summary>
        private void _refreshTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                RefreshPublicKeys();
            }
            catch { }
        }

        public async ValueTask<JsonWebKey> GetPublicKey(string tokenIssuerUrl, string kid)
        {
            // This is an exact, case-sensitive string comparison, so URLs that differ only by a
            // trailing slash do not match.
            if (tokenIssuerUrl != _issuerUrl)
                throw new Exception("The Oauth issuer URL does not match the configured issuer URL. Token URL: " + tokenIssuerUrl + ", configured URL: " + _issuerUrl);
            JsonWebKey jwk;
            // The first call fetches keys; later calls use the cache even when a kid is unknown,
            // so a newly rotated key is found only after the daily refresh. Callers that arrive
            // during the first fetch wait for it instead of fetching again.
            if (_jwkByKid == null)
            {
                await _firstFetchLock.WaitAsync().ConfigureAwait(false);
                try
                {
                    if (_jwkByKid == null)
                        await RefreshPublicKeys().ConfigureAwait(false);
                }
                finally
                {
                    _firstFetchLock.Release();
                }
            }
            // The cache stays null only if the first fetch failed. Each later call then tries
            // again, subject to the five-minute throttle.
            if (_jwkByKid == null || !_jwkByKid.TryGetValue(kid, out jwk))
                throw new Exception("The Oauth isser did not return the public key required for validation. Required Key identifier: " + kid);
            return jwk;
        }

        private async Task RefreshPublicKeys()
        {
            // The timestamp is set before the request, so failed attempts count too. After an
            // attempt at minute 0, any refresh before minute 5 throws without contacting the
            // network.
            if ((DateTime.UtcNow - _lastFetchUtc).TotalMinutes < 5)
                throw new Exception("The Oauth isser's JSON Web Key Sets are unavailable.");
            _lastFetchUtc = DateTime.UtcNow;
            if (_jwksUrl == null)
                throw new Exception("The Oauth isser's JSON Web Key Sets URL is not configured to fetch public keys for validation.");

            // A new client is created for each refresh and disposed when the method ends.
            using var client = new HttpClient();
            client.DefaultRequestHeaders.Clear();
            // These headers ask servers and proxies not to return a cached copy, so a rotated key
            // set is fetched fresh.
            client.DefaultRequestHeaders.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue() { NoCache = true, NoStore = true, MustRevalidate = true, MaxAge = TimeSpan.FromSeconds(0) };
            string jwks = await client.GetStringAsync(_jwksUrl).ConfigureAwait(false);
            if (jwks == null)
                throw new Exception("The Oauth isser did not return JSON Web Key Sets at: " + _jwksUrl);
            // The new dictionary is filled first and then swapped in with one assignment, so
            // readers never see a half-built set. If two keys share a kid, TryAdd keeps the first
            // one.
            var dict = new ConcurrentDictionary<string, JsonWebKey>();
            foreach (var key in new JsonWebKeySet(jwks).Keys)
                dict.TryAdd(key.Kid, key);
            _jwkByKid = dict;
        }

        public void Dispose()
        {
            StopRefreshTimer();
        }
    }
}
