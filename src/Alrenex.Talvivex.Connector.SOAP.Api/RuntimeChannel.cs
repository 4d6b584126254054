/*
 * Acts as the client side of an IPC link to the SOAP runtime. Start creates and starts a single
 * TCP client stream, which every request method then uses. The four awaited methods each serialize
 * a request contract and send it to the platform-service target with its own operation id. Each
 * then awaits the reply bytes, deserializes them and returns the inner Result. The destroy and
 * keep-alive calls send one-way messages on routes taken from their contracts. The class is also
 * the stream's dispatch target: connect and disconnect callbacks raise the two runtime events, and
 * routed messages are ignored.
 */
using Alrenex.Talvivex.Common.Interfaces;
using Alrenex.Talvivex.Common.IPC;
using Alrenex.Talvivex.Common.IPC.Client;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Connector.SOAP.IPC.Contracts;
using Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.RuntimeWebServiceRequests;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Connector.SOAP.Api
{
    public class RuntimeChannel : ISoapTestService,
                                  ISoapRuntimeService,
                                  ISoapRuntimeChannelNotifier,
                                  ITargetDispatchConcurrent
    {
        private string _name;
        private Guid _serviceInstanceId;
        /// <summary>
        /// Null until Start runs and again after Stop; the request methods use it without a null
        /// check, so Start must come first.
        /// </summary>
        private IChannel _channel;
        private IServiceEndpoints _serviceEndpoints;
        private ILogger _logger;
        /// <summary>
        /// Passed unchanged to the stream created in Start.
        /// </summary>
        private bool _shouldReconnect;
        /// <summary>
        /// Raised from OnChannelConnected with the channel as sender and null event args, so
        /// handlers must not read the args.
        /// </summary>
        public event EventHandler OnRuntimeConnected;
        public event EventHandler OnRuntimeDisconnected;

        public RuntimeChannel(string name, Guid serviceInstanceId, IServiceEndpoints serviceEndpoints, ILogger logger, bool shouldReconnect = true)
        {
            // This check runs before any field is assigned, so an empty id can never reach Start
            // as the stream's server instance id.
            if (serviceInstanceId == Guid.Empty)
            {
                throw new InvalidOperationException("SOAP runtime channel service ID must not be empty.");
            }

            _name = name;
            _serviceInstanceId = serviceInstanceId;
            _logger = logger;
            _serviceEndpoints = serviceEndpoints;
            _shouldReconnect = shouldReconnect;
        }

        /// <summary>
        /// The same Guid that Start hands to the stream as serverInstanceId.
        /// </summary>
        public Guid ServiceId => _serviceInstanceId;

        public void Start()
        {
            // A second Start while a channel exists does nothing, so at most one stream is built
            // and started.
            if (_channel != null)
            {
                return;
            }

            // Both the connect and the receive timeout are 15000 ms (15 s). Reconnect
            // behaviour follows the constructor flag, which defaults to true.
            _channel = new ClientTcpStream(channelId: 0,
                                           name: _name,
                                           serverInstanceId: _serviceInstanceId,
                                           targetDispatch: this,
                                           serviceEndpoints: _serviceEndpoints,
                                           logger: _logger,
                                           receiveTimeoutMs: 15000,
                                           connectTimeoutMs: 15000,
                                           shouldReconnect: _shouldReconnect);
            _channel.Start();
        }

        /// <summary>
        /// Stop with no channel returns at once, so calling it twice is harmless.
        /// </summary>
        public void Stop()
        {
            if (_channel == null)
            {
                return;
            }

            _channel.Stop();
            // Clearing the field lets a later Start build a fresh stream instead of returning
            // early.
            _channel = null;
        }

        /// <summary>
        /// Shared request-response pattern for the four awaited calls: build the contract,
        /// serialize it, send it with a target id and an operation id, await the reply bytes, then
        /// deserialize. If the deserialized response is null, the method returns null instead of
        /// throwing.
        /// </summary>
        public async Task<ParseWsdlResult> ParseWsdlAsync(string wsdlUrl, List<WsdlPart> wsdlParts, bool followRedirects, bool acceptAnyCertificate)
        {
            var request = new ParseWsdlRequest()
            {
                WsdlUrl = wsdlUrl,
                WsdlParts = wsdlParts,
                FollowRedirects = followRedirects,
                AcceptAnyCertificate = acceptAnyCertificate
            };
            byte[] requestPayload = Serializer.Serialize(request);
            byte[] responsePayload = await _channel.SendAndReceiveAsync(CommonSOAP.TargetIdPlatformService,
                                                                        CommonSOAP.OpIdRuntimeParseWsdl,
                                                                        requestPayload).ConfigureAwait(false);
            var response = Serializer.Deserialize<ParseWsdlResponse>(responsePayload);
            return response?.Result;
        }

        /// <summary>
        /// Every argument, credentials included, is copied unchanged into the request contract;
        /// nothing is validated on this side.
        /// </summary>
        public async Task<MethodCallResult> CallWebServiceMethodAsync(string wsdlUrl, List<WsdlPart> wsdlParts, string serviceName, string methodName, Dictionary<string, string> inputValues, WebService.AuthenticationType authentication, string username, string password, string oauthAuthorizationUrl, string oauthClientId, string oauthClientSecret, bool followRedirects, bool acceptAnyCertificate, bool enableCallLogs)
        {
            var request = new CallWebServiceMethodRequest()
            {
                WsdlUrl = wsdlUrl,
                WsdlParts = wsdlParts,
                ServiceName = serviceName,
                MethodName = methodName,
                InputValues = inputValues,
                Authentication = authentication,
                Username = username,
                Password = password,
                OauthAuthorizationUrl = oauthAuthorizationUrl,
                OauthClientId = oauthClientId,
                OauthClientSecret = oauthClientSecret,
                FollowRedirects = followRedirects,
                AcceptAnyCertificate = acceptAnyCertificate,
                EnableCallLogs = enableCallLogs
            };
            byte[] requestPayload = Serializer.Serialize(request);
            byte[] responsePayload = await _channel.SendAndReceiveAsync(CommonSOAP.TargetIdPlatformService,
                                                                        CommonSOAP.OpIdRuntimeCallWebServiceMethod,
                                                                        requestPayload).ConfigureAwait(false);
            var response = Serializer.Deserialize<CallWebServiceMethodResponse>(responsePayload);
            return response?.Result;
        }

        /// <summary>
        /// Takes the same connection and authentication settings as CallWebServiceMethodAsync,
        /// without the service, method and input values, and returns the result of creating the
        /// endpoint.
        /// </summary>
        public async Task<CreateSoapEndpointResult> CreateEndpointAsync(string wsdlUrl, List<WsdlPart> wsdlParts, WebService.AuthenticationType authentication, string username, string password, string oauthAuthorizationUrl, string oauthClientId, string oauthClientSecret, bool followRedirects, bool acceptAnyCertificate, bool enableCallLogs)
        {
            var request = new CreateEndpointRequest()
            {
                WsdlUrl = wsdlUrl,
                WsdlParts = wsdlParts,
                Authentication = authentication,
                Username = username,
                Password = password,
                OauthAuthorizationUrl = oauthAuthorizationUrl,
                OauthClientId = oauthClientId,
                OauthClientSecret = oauthClientSecret,
                FollowRedirects = followRedirects,
                AcceptAnyCertificate = acceptAnyCertificate,
                EnableCallLogs = enableCallLogs
            };
            byte[] requestPayload = Serializer.Serialize(request);
            byte[] responsePayload = await _channel.SendAndReceiveAsync(CommonSOAP.TargetIdPlatformService,
                                                                        CommonSOAP.OpIdRuntimeCreateEndpoint,
                                                                        requestPayload).ConfigureAwait(false);
            var response = Serializer.Deserialize<CreateEndpointResponse>(responsePayload);
            return response?.Result;
        }

        /// <summary>
        /// Targets an endpoint by its Guid; service and method names may be null, and the values
        /// are keyed by property name.
        /// </summary>
        public async Task<SoapEndpointMethodCallResult> CallEndpointMethodAsync(Guid endpointId, string? serviceName, string? methodName, Dictionary<string, DataValue> valuesByPropertyName)
        {
            var request = new CallEndpointMethodRequest()
            {
                EndpointId = endpointId,
                ServiceName = serviceName,
                MethodName = methodName,
                ValuesByPropertyName = valuesByPropertyName
            };
            byte[] requestPayload = Serializer.Serialize(request);
            byte[] responsePayload = await _channel.SendAndReceiveAsync(CommonSOAP.TargetIdPlatformService,
                                                                        CommonSOAP.OpIdRuntimeCallEndpointMethod,
                                                                        requestPayload).ConfigureAwait(false);
            var response = Serializer.Deserialize<CallEndpointMethodResponse>(responsePayload);
            return response?.Result;
        }

        /// <summary>
        /// Fire-and-forget: Send is not awaited and the returned task is already complete, so the
        /// caller gets no reply and no confirmation.
        /// </summary>
        public Task DestroySoapEndpointAsync(Guid endpointId)
        {
            var request = new DestroyEndpointRequest();
            request.EndpointId = endpointId;
            // Unlike the awaited calls, the route comes from the request contract and is not
            // given here.
            RpcRoute route = DestroyEndpointRequest.CreateRoute();
            byte[] requestPayload = Serializer.Serialize(request);
            _channel.Send(route, requestPayload);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Uses the same one-way pattern as DestroySoapEndpointAsync, with its route taken from the
        /// keep-alive contract.
        /// </summary>
        public Task KeepSoapEndpointAliveAsync(Guid endpointId)
        {
            var request = new KeepEndpointAliveRequest();
            request.EndpointId = endpointId;
            RpcRoute route = KeepEndpointAliveRequest.CreateRoute();
            byte[] requestPayload = Serializer.Serialize(request);
            _channel.Send(route, requestPayload);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Handlers run synchronously on the caller's thread before the completed task is returned.
        /// </summary>
        public Task OnChannelConnected(IChannel channel)
        {
            OnRuntimeConnected?.Invoke(channel, null);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Messages routed to this object are discarded, so this side offers no operations to the
        /// runtime.
        /// </summary>
        public Task DispatchToTarget(IChannel channel, RpcRoute route, byte[] payload)
        {
            return Task.CompletedTask;
        }

        public Task OnChannelDisconnected(IChannel channel)
        {
            OnRuntimeDisconnected?.Invoke(channel, null);
            return Task.CompletedTask;
        }
    }
}
