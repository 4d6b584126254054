/*
 * Keeps a registry of long-lived SOAP endpoints keyed by generated GUIDs, alongside one-shot
 * operations that parse a WSDL or call a method through a temporary endpoint disposed after use.
 * CreateEndpointAsync loads an endpoint from WSDL parts, registers it and starts a shared timer.
 * Callers must then call KeepSoapEndpointAliveAsync within every 150 seconds, or the timer, which
 * checks once a minute, disposes and removes the endpoint. CallEndpointMethodAsync decodes binary
 * DataValue inputs, calls the registered endpoint and encodes the outputs back. The registry and
 * the timer are both guarded by one lock. The timer is disposed whenever the registry empties, and
 * a channel disconnect or Dispose drops everything.
 */
using Alrenex.Talvivex.Common.Interfaces;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Connector.SOAP.Client;
using Alrenex.Talvivex.Connector.SOAP.IPC.Contracts;
using Alrenex.Talvivex.Oauth;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Timers;
using Method = Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.Method;
using MethodParam = Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.MethodParam;
using WebService = Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.WebService;
using WsdlPart = Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.WsdlPart;

namespace Alrenex.Talvivex.Connector.SOAP.Runtime.Platform
{
    public class SoapService : IPlatformService, IDisposable
    {
        /// <summary>
        /// Because the check runs only once a minute, an endpoint is removed between 150 and about
        /// 210 seconds after its last keep-alive, depending on where the timeout falls between
        /// ticks.
        /// </summary>
        private const int EndpointKeepaliveCheckIntervalMs = 60 * 1000; // 1 minute
        private const int EndpointKeepaliveTimeoutMs = 150 * 1000; // 2.5 minutes

        /// <summary>
        /// The same logger is passed to the OAuth client factory and used for endpoint removal and
        /// call logs.
        /// </summary>
        private ILogger _logger;
        /// <summary>
        /// Pairs a registered endpoint with the UTC time of its last keep-alive.
        /// </summary>
        private class SoapEndpointRef
        {
            public readonly Endpoint Endpoint;
            /// <summary>
            /// KeepSoapEndpointAliveAsync writes this value and the timer callback reads it, both
            /// while holding _lockActiveEndpoints.
            /// </summary>
            public DateTime LastKeepAliveTimeUtc { get; set; }

            public SoapEndpointRef(Endpoint endpoint)
            {
                this.Endpoint = endpoint;
                // Construction counts as the first keep-alive, so a new endpoint gets the full
                // timeout before its first refresh is due.
                this.LastKeepAliveTimeUtc = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Holds only endpoints made by CreateEndpointAsync; the temporary endpoints of the
        /// one-shot calls never enter it.
        /// </summary>
        private Dictionary<Guid, SoapEndpointRef> _activeEndpoints;
        /// <summary>
        /// Guards both _activeEndpoints and _keepAliveTimer, including creating and disposing the
        /// timer.
        /// </summary>
        private object _lockActiveEndpoints;
        /// <summary>
        /// Null whenever no endpoint is registered. It is created on the first registration and
        /// disposed when the registry becomes empty.
        /// </summary>
        private Timer _keepAliveTimer;
        /// <summary>
        /// A single factory is shared by every endpoint this service builds, whether registered or
        /// temporary.
        /// </summary>
        private IOauthClientFactory _oauthClientFactory;

        public SoapService(ILogger logger)
        {
             _logger = logger;
             // No timer is created here; one starts only when the first endpoint is registered.
             _lockActiveEndpoints = new object();
             _activeEndpoints = new Dictionary<Guid, SoapEndpointRef>();
             _oauthClientFactory = new OauthClientFactory(_logger);
    }

        /// <summary>
        /// Every caller holds _lockActiveEndpoints, so concurrent registrations still create at
        /// most one timer.
        /// </summary>
        void CreateKeepAliveTimerIfNotExists()
        {
            if (_keepAliveTimer == null)
            {
                _keepAliveTimer = new Timer(EndpointKeepaliveCheckIntervalMs);
                _keepAliveTimer.Elapsed += _keepAliveTimer_Elapsed;
                _keepAliveTimer.Start();
            }
        }

        /// <summary>
        /// Unsubscribing and setting the field to null lets a later registration start a fresh
        /// timer through CreateKeepAliveTimerIfNotExists.
        /// </summary>
        void DisposeKeepAliveTimerIfExists()
        {
            if (_keepAliveTimer != null)
            {
                _keepAliveTimer.Stop();
                _keepAliveTimer.Elapsed -= _keepAliveTimer_Elapsed;
                _keepAliveTimer.Dispose();
                _keepAliveTimer = null;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread each interval. Example: an endpoint last refreshed 151 s
        /// ago gives 151000 &gt; 150000, so it is disposed, removed and logged. One at exactly
        /// 150000 ms survives until the next tick.
        /// </summary>
        private void _keepAliveTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            DateTime now = DateTime.UtcNow;
            lock (_lockActiveEndpoints)
            {
                // Expired IDs are gathered first and removed after the loop, because removing from
                // a Dictionary while enumerating it throws.
                List<Guid> removedEndpointIds = new List<Guid>();

                foreach (var endpoint in _activeEndpoints)
                {
                    if ((now - endpoint.Value.LastKeepAliveTimeUtc).TotalMilliseconds > EndpointKeepaliveTimeoutMs)
                    {
                        removedEndpointIds.Add(endpoint.Key);
                        endpoint.Value.Endpoint.Dispose();
                    }
                }

                foreach (var endpointId in removedEndpointIds)
                {
                    _activeEndpoints.Remove(endpointId);
                    _logger.LogError("SOAP endpoint with ID {0} removed because no keep alive was received.", endpointId);
                }

                // When the last endpoint expires, the timer disposes itself from inside its own
                // callback; the next CreateEndpointAsync builds a new one.
                if (_activeEndpoints.Count == 0)
                {
                    DisposeKeepAliveTimerIfExists();
                }
            }
        }


        /// <summary>
        /// Lists the services, methods and parameters of a WSDL through a temporary endpoint that
        /// has no authentication. Returns ResultCode -1 with an empty list on any exception, with its
        /// message, and when LoadFromUrl yields null.
        /// </summary>
        public async Task<ParseWsdlResult> ParseWsdlAsync(string wsdlUrl, List<WsdlPart> wsdlParts, bool followRedirects, bool acceptAnyCertificate)
        {
            ParseWsdlResult result;

            try
            {
                var webServiceResult = new ParseWsdlResult();
                webServiceResult.WebServices = new List<WebService>();
                // Stays -1 unless LoadFromUrl returns a result, whose code and message then
                // replace it.
                webServiceResult.ResultCode = -1;

                // Converts contract parts to client parts; a null list yields an empty one.
                List<Client.WsdlPart> parts = new List<Client.WsdlPart>();
                if (wsdlParts != null)
                {
                    foreach (var wsdlPart in wsdlParts)
                    {
                        parts.Add(new Client.WsdlPart(wsdlPart.Url, wsdlPart.Content));
                    }
                }

                // The endpoint loads synchronously, so the work runs on the thread pool to keep
                // the caller's thread free.
                await Task.Run(() =>
                {
                    // Beyond the URL and parts, the endpoint gets no authentication, null
                    // credentials and OAuth settings, the given redirect and certificate flags,
                    // and call logging off. It is disposed when the using block ends.
                    using (Endpoint wsClient = new Endpoint(_oauthClientFactory, wsdlUrl, parts, Endpoint.AuthenticationType.None, null, null, null, null, null, followRedirects, acceptAnyCertificate, false))
                    {
                        WebServiceResult wsResult = wsClient.LoadFromUrl();
                        if (wsResult != null)
                        {
                            webServiceResult.ResultCode = wsResult.ResultCode;
                            webServiceResult.ResultMessage = wsResult.ResultMessage;
                            if (wsResult.WebServices != null)
                            {
                                foreach (var webservice in wsResult.WebServices)
                                {
                                    WebService res = new WebService();
                                    res.ServiceUrl = webservice.ServiceUrl;
                                    res.WsdlParts = new List<WsdlPart>();
                                    // The parts reported back come from the loaded service, not
                                    // from the parts passed in.
                                    foreach (var wsdlPart in webservice.WsdlParts)
                                    {
                                        WsdlPart part = new WsdlPart();
                                        part.Url = wsdlPart.Url;
                                        part.Content = wsdlPart.Content;
                                        res.WsdlParts.Add(part);
                                    }
                                    res.Name = webservice.Name;
                                    res.BindingName = webservice.BindingName;
                                    // Always reported as None, because this endpoint was loaded
                                    // without authentication.
                                    res.Authentication = WebService.AuthenticationType.None;
                                    res.AcceptAnyCertificate = acceptAnyCertificate;
                                    res.Methods = new List<Method>();
                                    foreach (Client.Method method in webservice.Methods)
                                    {
                                        var methodRes = new Method();
                                        methodRes.Name = method.Name;
                                        // Name and MethodName both receive the client method name.
                                        methodRes.MethodName = method.Name;
                                        // IsInput is tested first, so a method flagged both input
                                        // and output becomes Input; one with neither flag becomes
                                        // Function.
                                        if (method.IsInput)
                                        {
                                            methodRes.Direction = Method.DirectionType.Input;
                                        }
                                        else if (method.IsOutput)
                                        {
                                            methodRes.Direction = Method.DirectionType.Output;
                                        }
                                        else
                                        {
                                            methodRes.Direction = Method.DirectionType.Function;
                                        }

                                        // When Params is null, methodRes.Params is left unset
                                        // rather than made empty.
                                        if (method.Params != null)
                                        {
                                            methodRes.Params = new List<MethodParam>();
                                            foreach (Client.MethodParam param in method.Params)
                                            {
                                                MethodParam paramRes = new MethodParam();
                                                // Id is always 0 for parsed parameters.
                                                paramRes.Id = 0;
                                                paramRes.PropertyName = param.PropertyName;
                                                paramRes.Name = param.Name;
                                                // Replace strips every "System." occurrence, not
                                                // only a leading one, and a trailing "&" marks a
                                                // by-reference type. For example "System.Int32&"
                                                // becomes "Int32". The name then goes through
                                                // GetTypeId and back through GetTypeName to give the
                                                // stored type name.
                                                string typeName = param.DataType.ToString().Replace("System.", "");
                                                if (typeName.EndsWith("&"))
                                                {
                                                    typeName = typeName.Substring(0, typeName.Length - 1);
                                                }
                                                var typeId = DataValue.GetTypeId(typeName);
                                                paramRes.TypeName = DataValue.GetTypeName(typeId);

                                                // Any direction other than In or Out maps to
                                                // Result.
                                                switch (param.Direction)
                                                {
                                                    case Client.MethodParam.ParamDirectionType.In:
                                                        paramRes.Direction = MethodParam.DirectionType.In;
                                                        break;
                                                    case Client.MethodParam.ParamDirectionType.Out:
                                                        paramRes.Direction = MethodParam.DirectionType.Out;
                                                        break;
                                                    default:
                                                        paramRes.Direction = MethodParam.DirectionType.Result;
                                                        break;
                                                }
                                                paramRes.IsOptional = param.IsOptional;
                                                paramRes.IsComplex = param.IsComplex;
                                                paramRes.IsVirtual = param.IsVirtual;

                                                methodRes.Params.Add(paramRes);
                                            }
                                        }

                                        res.Methods.Add(methodRes);
                                    }

                                    webServiceResult.WebServices.Add(res);
                                }
                            }
                        }
                    }
                }).ConfigureAwait(false);
                result = webServiceResult;
            }
            catch (Exception e)
            {
                // An exception thrown inside the Task.Run delegate surfaces at the await and lands
                // here, and any partly built list is dropped.
                result = new ParseWsdlResult { ResultCode = -1, ResultMessage = e.Message, WebServices = new List<WebService>() };
            }
            return result;
        }

        /// <summary>
        /// Any authentication value other than Basic or OAuth falls back to None.
        /// </summary>
        private Endpoint.AuthenticationType ToClientAuth(WebService.AuthenticationType authentication)
        {
            switch (authentication)
            {
                case WebService.AuthenticationType.Basic:
                    return Endpoint.AuthenticationType.Basic;
                case WebService.AuthenticationType.OAuth:
                    return Endpoint.AuthenticationType.OAuth;
                default:
                    return Endpoint.AuthenticationType.None;
            }
        }

        /// <summary>
        /// Builds a temporary endpoint with the requested authentication, loads it from the
        /// supplied parts, calls one method and disposes it. Failures never throw; they come back
        /// as a result code and message.
        /// </summary>
        public async Task<MethodCallResult> CallWebServiceMethodAsync(
            string wsdlUrl,
            List<WsdlPart> wsdlParts,
            string serviceName,
            string methodName,
            Dictionary<string, string> inputValues,
            WebService.AuthenticationType authentication,
            string username,
            string password,
            string oauthAuthorizationUrl,
            string oauthClientId,
            string oauthClientSecret,
            bool followRedirects,
            bool acceptInvalidCertificates,
            bool enableCallLogs)
        {
            // A null wsdlParts list gives an empty parts list.
            var parts = new List<Client.WsdlPart>();

            if (wsdlParts != null)
            {
                foreach (var wsdlPart in wsdlParts)
                {
                    Client.WsdlPart part = new Client.WsdlPart(wsdlPart.Url, wsdlPart.Content);
                    parts.Add(part);
                }
            }

            MethodCallResult callResult = new MethodCallResult();
            // This -1 remains when the WSDL load returns null.
            callResult.ResultCode = -1;
            // The try/catch lives inside the delegate and writes into callResult, which is
            // captured from outside and returned after the await.
            await Task.Run(async () =>
            {
                try
                {
                    var clientAuthentication = ToClientAuth(authentication);
                    using (Endpoint wsClient = new Endpoint(_oauthClientFactory, wsdlUrl, parts, clientAuthentication, username, password, oauthAuthorizationUrl, oauthClientId, oauthClientSecret, followRedirects, acceptInvalidCertificates, enableCallLogs))
                    {
                        // Loads from the supplied parts, unlike ParseWsdlAsync, which loads from
                        // the URL.
                        WebServiceResult loadResult = wsClient.LoadFromParts();
                        if (loadResult == null)
                        {
                            callResult.ResultMessage = "Failed to load WSDL.";
                            // This return leaves only the delegate; callResult still holds -1 and
                            // the message.
                            return;
                        }

                        // A nonzero load code is passed through unchanged, together with its
                        // message.
                        if (loadResult.ResultCode != 0)
                        {
                            callResult.ResultCode = loadResult.ResultCode;
                            callResult.ResultMessage = loadResult.ResultMessage;
                            return;
                        }

                        // Copies the string inputs into the object dictionary that CallMethodAsync
                        // takes. Keys come from a dictionary, so Add never meets a duplicate.
                        Dictionary<string, object> input = new Dictionary<string, object>();
                        if (inputValues != null)
                        {
                            foreach (var inputValue in inputValues)
                            {
                                input.Add(inputValue.Key, inputValue.Value);
                            }
                        }

                        var output = await wsClient.CallMethodAsync(serviceName, methodName, input).ConfigureAwait(false);
                        // Success is 0 even with no outputs, in which case OutputValues stays
                        // unset instead of becoming an empty list.
                        callResult.ResultCode = 0;
                        if (output != null && output.Count > 0)
                        {
                            callResult.OutputValues = new List<MethodParamValue>();
                            foreach (var outputValue in output)
                            {
                                MethodParamValue val = new MethodParamValue();
                                val.PropertyName = outputValue.Key;
                                // Outputs are returned as strings through ToString; a null output
                                // value stays null.
                                val.Value = outputValue.Value?.ToString();
                                callResult.OutputValues.Add(val);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    callResult.ResultCode = -1;
                    // Only one level of inner exception is used; its message replaces the outer
                    // one when present.
                    if (e.InnerException != null)
                    {
                        callResult.ResultMessage = e.InnerException.Message;
                    }
                    else
                    {
                        callResult.ResultMessage = e.Message;
                    }
                }
            }).ConfigureAwait(false);
                return callResult;
        }

        /// <summary>
        /// Runs synchronously on the caller's thread and returns an already completed task. A null
        /// wsdlParts throws inside the try and is reported as ResultCode -1 with the exception
        /// message.
        /// </summary>
        public Task<CreateSoapEndpointResult> CreateEndpointAsync(string wsdlUrl, List<WsdlPart> wsdlParts, WebService.AuthenticationType authentication, string username, string password, string oauthAuthorizationUrl, string oauthClientId, string oauthClientSecret, bool followRedirects, bool acceptInvalidCertificates, bool enableCallLogs)
        {
            var result = new CreateSoapEndpointResult();
            try
            {
                List<Client.WsdlPart> parts = new List<Client.WsdlPart>();
                foreach (var wsdlPart in wsdlParts)
                {
                    parts.Add(new Client.WsdlPart(wsdlPart.Url, wsdlPart.Content));
                }

                var clientAuthentication = ToClientAuth(authentication);
                var endpoint = new Endpoint(_oauthClientFactory, wsdlUrl, parts, clientAuthentication, username, password, oauthAuthorizationUrl, oauthClientId, oauthClientSecret, followRedirects, acceptInvalidCertificates, enableCallLogs);
                var loadResult = endpoint.LoadFromParts();
                // On a load failure the endpoint is disposed and never registered.
                if (loadResult.ResultCode != 0)
                {
                    endpoint.Dispose();
                    // The throw carries the load's message to the catch below, which reports -1
                    // instead of the load's own code.
                    throw new Exception(loadResult.ResultMessage);
                }

                // This GUID is the caller's only handle for later calls, keep-alives and
                // destruction.
                var endpointId = Guid.NewGuid();
                // Registration and timer start share the lock with the timer callback, so an
                // expiry sweep never sees a half-registered endpoint.
                lock (_lockActiveEndpoints)
                {
                    _activeEndpoints.Add(endpointId, new SoapEndpointRef(endpoint));
                    CreateKeepAliveTimerIfNotExists();
                }
                // ResultCode is not assigned on success; it keeps the default of
                // CreateSoapEndpointResult.
                result.EndpointId = endpointId;
            }
            catch (Exception e)
            {
                result.ResultCode = -1;
                result.ResultMessage = e.Message;
            }
            return Task.FromResult(result);
        }

        public async Task<SoapEndpointMethodCallResult> CallEndpointMethodAsync(Guid endpointId, string serviceName, string methodName, Dictionary<string, DataValue> valuesByPropertyName)
        {
            var result = new SoapEndpointMethodCallResult();
            Endpoint endpoint = null;

            // Only the lookup is locked; the method call runs outside the lock, so a long call
            // does not hold up keep-alives or other endpoints.
            lock (_lockActiveEndpoints)
            {
                if (_activeEndpoints.TryGetValue(endpointId, out SoapEndpointRef endpointRef))
                {
                    endpoint = endpointRef.Endpoint;
                }
            }

            // Unknown, expired and destroyed IDs all give -1 with a message naming the service and
            // method.
            if (endpoint == null)
            {
                result.ResultCode = -1;
                result.ResultMessage = string.Format("No active endpoint found for {0}, {1}.", serviceName, methodName);
            }
            else
            {
                await Task.Run(async () =>
                {
                    Dictionary<string, object> dataValues = new Dictionary<string, object>();
                    if (valuesByPropertyName != null)
                    {
                        foreach (var propVal in valuesByPropertyName)
                        {
                            // Each input's raw bytes are decoded into an object. A decode failure
                            // here is outside the try below, so it propagates from the await and
                            // out of this method.
                            using (MemoryStream stream = new MemoryStream(propVal.Value.value))
                            {
                                using (BinaryReader reader = new BinaryReader(stream))
                                {
                                    object dataValueObject = DataValue.DecodeValueObject(reader);
                                    dataValues.Add(propVal.Key, dataValueObject);
                                }
                            }
                        }
                    }

                    Dictionary<string, object> output = null;
                    // Environment.TickCount counts milliseconds and wraps around; subtracting the
                    // int values still gives the right elapsed time across one wrap.
                    int startTime = Environment.TickCount;

                    try
                    {
                        output = await endpoint.CallMethodAsync(serviceName, methodName, dataValues).ConfigureAwait(false);

                        // Timing is logged only for endpoints created with call logs enabled.
                        if (endpoint.EnableCallLogs)
                        {
                            int endTime = Environment.TickCount;
                            int timeDiff = endTime - startTime;

                            _logger.LogInfo("Service {0}, Method {1} completed in {2} ms. Inputs: {3}. Outputs: {4}.", serviceName, methodName, timeDiff, dataValues, output);
                        }
                    }
                    catch (Exception e)
                    {
                        string msg = e.Message;
                        // The inner message is used only when an inner exception exists and its
                        // message is non-null.
                        if (e.InnerException != null && e.InnerException.Message != null)
                        {
                            msg = e.InnerException.Message;
                        }

                        int endTime = Environment.TickCount;
                        int timeDiff = endTime - startTime;

                        if (endpoint.EnableCallLogs)
                        {
                            _logger.LogError("Service {0}, Method {1} failed after {2} ms: {3} (Inputs: {4})", serviceName, methodName, timeDiff, msg, dataValues);
                        }
                        
                        // The elapsed time goes into the returned message whether or not call logs
                        // are enabled.
                        string errorMessage = string.Format("Endpoint call failed after {0} ms: {1}", timeDiff, msg);

                        result.ResultCode = -1;
                        result.ResultMessage = errorMessage;
                        // Clearing output keeps the encoding step below from running after a
                        // failure.
                        output = null;
                    }

                    if (output != null)
                    {
                        // ResultCode is not assigned on success; it keeps the result's default.
                        result.OutputValues = new Dictionary<string, DataValue>();
                        // One local-time timestamp is taken for the whole call, so every output
                        // value in a result carries the same one.
                        long cachedTimestamp = DateTime.Now.Ticks;
                        foreach (var valueRes in output)
                        {
                            // type and extra are always 0; the encoded bytes alone carry the
                            // value.
                            int type = 0;
                            uint extra = 0;
                            byte[] array;
                            using (MemoryStream stream = new MemoryStream())
                            {
                                using (BinaryWriter writer = new BinaryWriter(stream))
                                {
                                    // The writer is disposed before ToArray, which flushes it, and
                                    // MemoryStream.ToArray still works on a closed stream.
                                    DataValue.EncodeValueObject(writer, valueRes.Value);
                                }

                                array = stream.ToArray();
                            }

                            // Output keys come from a dictionary, so Add never meets a duplicate.
                            result.OutputValues.Add(valueRes.Key, new DataValue(type, array, cachedTimestamp, extra));
                        }
                    }
                }).ConfigureAwait(false);
            }

            return result;
        }

        /// <summary>
        /// An unknown or already expired ID is ignored without error, so the caller gets no sign
        /// that its endpoint is gone.
        /// </summary>
        public Task KeepSoapEndpointAliveAsync(Guid endpointId)
        {
            lock (_lockActiveEndpoints)
            {
                if (_activeEndpoints.TryGetValue(endpointId, out SoapEndpointRef endpointRef))
                {
                    endpointRef.LastKeepAliveTimeUtc = DateTime.UtcNow;
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// An unknown ID is ignored. The timer is disposed whenever the registry is empty, even if
        /// nothing was removed by this call.
        /// </summary>
        public Task DestroySoapEndpointAsync(Guid endpointId)
        {
            lock (_lockActiveEndpoints)
            {
                if (_activeEndpoints.TryGetValue(endpointId, out SoapEndpointRef endpoint))
                {
                    endpoint.Endpoint.Dispose();
                    _activeEndpoints.Remove(endpointId);
                    _logger.LogInfo("SOAP endpoint with ID {0} destroyed.", endpointId);
                }

                if (_activeEndpoints.Count == 0)
                {
                    DisposeKeepAliveTimerIfExists();
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Nothing is set up per channel; the timer starts only with the first registered endpoint.
        /// </summary>
        public void OnChannelConnected(IChannel channel)
        {
            // nop
        }

        /// <summary>
        /// Drops every endpoint, whichever channel disconnected. The argument is never read, so
        /// Dispose can pass null.
        /// </summary>
        public void OnChannelDisconnected(IChannel channel)
        {
            lock (_lockActiveEndpoints)
            {
                DisposeKeepAliveTimerIfExists();

                foreach (var endpoint in _activeEndpoints)
                {
                    endpoint.Value.Endpoint.Dispose();
                }

                _activeEndpoints.Clear();
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Drops the timer and every endpoint under the lock, as a lost channel does.
            OnChannelDisconnected(null);
        }
    }
}
