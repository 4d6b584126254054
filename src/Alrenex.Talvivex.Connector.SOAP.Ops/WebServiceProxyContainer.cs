/*
 * Keeps one shared, reference-counted proxy per web service id. GetOrCreateProxy either builds a
 * proxy and stores it with a count of one, or checks the caller's credentials or OAuth settings
 * against the stored proxy and raises the count. RemoveProxy lowers the count and, at zero, drops
 * and disposes the proxy. While proxies are stored, a 30-second timer starts a keep-alive call on
 * each one, and a runtime-connected notification re-initializes each one. Every public method,
 * timer tick and connect handler takes the same lock before touching the map or the timer.
 */
using Alrenex.Talvivex.Common.Interfaces;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Connector.SOAP.IPC.Contracts;
using Alrenex.Talvivex.Connector.SOAP.Ops.Interfaces;
using System.Collections.Generic;
using System.Threading;
using System.Timers;

namespace Alrenex.Talvivex.Connector.SOAP.Ops
{
    public class WebServiceProxyContainer : IWebServiceProxyContainer
    {
        private ISoapRuntimeService _runtimeService;
        private ILogger _logger;
        /// <summary>
        /// Keyed by web service id; each entry pairs the proxy with the number of GetOrCreateProxy
        /// calls that still hold it.
        /// </summary>
        private Dictionary<int, WebServiceProxyRef> _webServiceProxies;
        /// <summary>
        /// Null while no proxy is stored. The first new proxy creates it, and it is disposed once
        /// RemoveProxy leaves the map empty.
        /// </summary>
        private System.Timers.Timer _keepAliveTimer;
        private object _lock;
        /// <summary>
        /// Keep-alive period: 30 * 1000 ms = 30 seconds.
        /// </summary>
        private const int EndpointKeepaliveIntervalMs = 30 * 1000;

        /// <summary>
        /// Subscribes to the runtime connection events so that stored proxies can be re-initialized
        /// after a reconnect.
        /// </summary>
        public WebServiceProxyContainer(ISoapRuntimeService runtimeService, ISoapRuntimeChannelNotifier notifier, ILogger logger)
        {
            _runtimeService = runtimeService;
            _logger = logger;
            _lock = new object();
            _webServiceProxies = new Dictionary<int, WebServiceProxyRef>();

            notifier.OnRuntimeConnected += Notifier_OnRuntimeConnected;
            notifier.OnRuntimeDisconnected += Notifier_OnRuntimeDisconnected;
        }

        private void Notifier_OnRuntimeConnected(object sender, System.EventArgs e)
        {
            lock(_lock)
            {
                // The count check only avoids the log line when there is nothing to re-initialize.
                if(_webServiceProxies.Count > 0)
                {
                    _logger.LogInfo("Re-initializing runtime endpoints");

                    foreach (KeyValuePair<int, WebServiceProxyRef> kv in _webServiceProxies)
                    {
                        var webServiceProxy = kv.Value.WebServiceProxy;
                        // ReinitializeAsync is started but not awaited. The lock is held only
                        // while each call starts, and the call's failures are not observed here.
                        _ = webServiceProxy.ReinitializeAsync();
                    }
                }
            }
        }

        private void Notifier_OnRuntimeDisconnected(object sender, System.EventArgs e)
        {
            // Keep alive request will fail so nothing to do here
        }

        private void CreateKeepAliveTimerIfNotExists()
        {
            // Only called under _lock, which keeps two concurrent new proxies from each creating a
            // timer.
            if (_keepAliveTimer == null)
            {
                _keepAliveTimer = new System.Timers.Timer(EndpointKeepaliveIntervalMs);
                _keepAliveTimer.Elapsed += _keepAliveTimer_Elapsed;
                _keepAliveTimer.Start();
            }
        }

        private void DisposeKeepAliveTimerIfExists()
        {
            if (_keepAliveTimer != null)
            {
                _keepAliveTimer.Stop();
                _keepAliveTimer.Elapsed -= _keepAliveTimer_Elapsed;
                _keepAliveTimer.Dispose();
                // Resetting the field to null lets the next new proxy create a fresh timer.
                _keepAliveTimer = null;
            }
        }

        /// <summary>
        /// Returns the first entry whose SubjectId equals the web service id. A null list or no
        /// match yields null. It is static and reads only its arguments, so it takes no lock.
        /// </summary>
        public static DataTerminalCredentials GetSubjectCredentials(int webServiceId, List<DataTerminalCredentials> availableCredentials)
        {
            if (availableCredentials != null)
            {
                foreach (var cred in availableCredentials)
                {
                    if (cred.SubjectId == webServiceId)
                    {
                        return cred;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// A new proxy starts with one reference; reuse adds one, but only after the caller's
        /// credentials or OAuth settings match the existing proxy, otherwise TalvivexException is
        /// thrown and the count is unchanged.
        /// </summary>
        public void GetOrCreateProxy(int webServiceId, string name, WebService.AuthenticationType authentication, DataTerminalCredentials credentials, string oauthAuthorizationUrl, string oauthClientId, string oauthClientSecret, out IWebServiceProxy resultProxy, out bool isNewProxy)
        {
            lock (_lock)
            {
                // Only the first request for an id chooses the authentication mode and
                // credentials. Later requests for that id are checked against them, not applied.
                if(!_webServiceProxies.TryGetValue(webServiceId, out var webServiceProxyRef))
                {
                    IPC.Contracts.WebService.AuthenticationType runtimeAuthentication;
                    string username = null;
                    string password = null;
                    // Maps the caller's authentication enum onto the IPC contract's enum. Username
                    // and password are taken only for Basic, and null credentials leave both null.
                    // Any value other than Basic or OAuth becomes None.
                    if (authentication == WebService.AuthenticationType.Basic)
                    {
                        username = credentials?.Username;
                        password = credentials?.Password;
                        runtimeAuthentication = IPC.Contracts.WebService.AuthenticationType.Basic;
                    }
                    else if (authentication == WebService.AuthenticationType.OAuth)
                    {
                        runtimeAuthentication = IPC.Contracts.WebService.AuthenticationType.OAuth;
                    }
                    else
                    {
                        runtimeAuthentication = IPC.Contracts.WebService.AuthenticationType.None;
                    }

                    // The proxy is constructed here but not initialized; isNewProxy = true is how
                    // the caller learns that it received a fresh instance.
                    webServiceProxyRef = new WebServiceProxyRef(new WebServiceProxy(_runtimeService, webServiceId, name, runtimeAuthentication, username, password, oauthAuthorizationUrl, oauthClientId, oauthClientSecret, _logger));
                    _webServiceProxies.Add(webServiceId, webServiceProxyRef);
                    isNewProxy = true;

                    // Keepalive
                    CreateKeepAliveTimerIfNotExists();
                }
                else
                {
                    bool validationSuccess;
                    // OAuth requests compare the authorization URL, client id and secret. Every
                    // other mode, None included, compares username and password, and null
                    // credentials give null for both. A throw releases the lock through the lock
                    // statement, and the map is left as it was.
                    if(authentication == WebService.AuthenticationType.OAuth)
                    {
                        validationSuccess = webServiceProxyRef.WebServiceProxy.ValidateOAuthSettings(oauthAuthorizationUrl, oauthClientId, oauthClientSecret);
                        if(!validationSuccess)
                        {
                            throw new TalvivexException($"Inconsistent OAuth settings for web service \"{webServiceProxyRef.WebServiceProxy.Name}\".");
                        }
                    }
                    else
                    {
                        string username = credentials?.Username;
                        string password = credentials?.Password;
                        validationSuccess = webServiceProxyRef.WebServiceProxy.ValidateCredentials(username, password);
                        if (!validationSuccess)
                        {
                            throw new TalvivexException($"Invalid credentials for web service \"{webServiceProxyRef.WebServiceProxy.Name}\".");
                        }
                    }

                    webServiceProxyRef.AddRef();
                    isNewProxy = false;
                }

                // Both branches return the stored instance, so all holders of one id share the
                // same proxy object.
                resultProxy = webServiceProxyRef.WebServiceProxy;
            }
        }

        private void _keepAliveTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (_lock)
            {
                // Runs on a thread-pool thread every 30 seconds. Each proxy's KeepAliveAsync is
                // started without awaiting and its result is discarded, so one slow endpoint
                // neither delays the others nor keeps the lock held.
                foreach(KeyValuePair<int, WebServiceProxyRef> kv in _webServiceProxies)
                {
                    var webServiceProxy = kv.Value.WebServiceProxy;
                    // ignore result
                    _ = webServiceProxy.KeepAliveAsync().ConfigureAwait(false);
                }
            }
        }

        public void RemoveProxy(IWebServiceProxy proxy)
        {
            WebServiceProxy disposedProxy = null;
            lock (_lock)
            { 
                if (_webServiceProxies.TryGetValue(proxy.WebServiceId, out var webServiceProxyRef))
                {
                    // Example: a proxy obtained by two GetOrCreateProxy calls has a count of 2.
                    // The first RemoveProxy drops it to 1 and keeps it; the second reaches 0,
                    // removes the entry and schedules disposal. An id that is not in the map
                    // changes nothing.
                    int refCount = webServiceProxyRef.Release();
                    if (refCount == 0)
                    {
                        _webServiceProxies.Remove(proxy.WebServiceId);
                        disposedProxy = webServiceProxyRef.WebServiceProxy;
                    }
                }

                // Need to stop keepalive timer?
                if (_webServiceProxies.Count == 0)
                {
                    // Runs whenever the map is empty after the call, including when the passed
                    // proxy was not found.
                    DisposeKeepAliveTimerIfExists();
                }
            }

            // Disposal runs outside the lock on a thread-pool task, so a slow Dispose does not
            // block other container calls, and its exceptions do not reach this caller.
            if (disposedProxy != null)
            {
                _ = System.Threading.Tasks.Task.Run(() => 
                { 
                    disposedProxy.Dispose(); 
                });
            }
        }

        /// <summary>
        /// Looks the proxy up without adding a reference, so another holder's RemoveProxy can still
        /// remove and dispose it.
        /// </summary>
        public IWebServiceProxy GetProxy(int webServiceId)
        {
            lock (_lock)
            {
                if(_webServiceProxies.TryGetValue(webServiceId, out var webServiceProxy))
                {
                    return webServiceProxy.WebServiceProxy;
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the stored proxy's own credential check, or true when no proxy exists for the
        /// id.
        /// </summary>
        public bool ValidateProxy(int webServiceId, string username, string password)
        {
            lock(_lock)
            {
                if (_webServiceProxies.TryGetValue(webServiceId, out var webServiceProxy))
                {
                    return webServiceProxy.WebServiceProxy.ValidateCredentials(username, password);
                }

                // No proxy ==> nobody knows about this credentials
                return true;
            }
        }

        /// <summary>
        /// Pairs a proxy with its holder count. The count starts at 1 and changes only through
        /// Interlocked, although every caller in this class already holds _lock.
        /// </summary>
        private class WebServiceProxyRef
        {
            public WebServiceProxy _webServiceProxy;
            public int _refCount;

            public WebServiceProxyRef(WebServiceProxy webServiceProxy)
            {
                _webServiceProxy = webServiceProxy;
                _refCount = 1;
            }

            public WebServiceProxy WebServiceProxy
            {
                get
                {
                    return _webServiceProxy;
                }
            }

            public int RefCount
            {
                get
                {
                    return _refCount;
                }
            }

            /// <summary>
            /// Returns the count after the change; Release does the same for the decrement.
            /// </summary>
            public int AddRef()
            {
                return Interlocked.Increment(ref _refCount);
            }

            public int Release()
            {
                return Interlocked.Decrement(ref _refCount);
            }
        }


    }
}
