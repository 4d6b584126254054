/*
 * Bridges an IPC channel to a single platform service object that handles SOAP parsing, calls and
 * endpoint management. DispatchToOperation picks a branch by the route's operation ID and builds
 * the request contract for that branch from the payload. It then awaits the matching service call
 * and, for operations that return data, wraps the result in a response contract. Channel connect
 * and disconnect events are forwarded to the same service object, which is the only state this
 * class holds and is used by every branch.
 */
using Alrenex.Talvivex.Common.IPC;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Connector.SOAP.IPC.Contracts;
using Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.RuntimeWebServiceRequests;
using System;
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Connector.SOAP.Runtime.Server
{
    /// <summary>
    /// Maps operation IDs to platform calls: each request payload is deserialized, the matching
    /// async method is awaited, and any response is sent back on the same route.
    /// </summary>
    public class PlatformServiceDispatch : IOperationDispatchConcurrent
    {
        /// <summary>
        /// Assigned once in the constructor and never replaced; every operation and both channel
        /// callbacks go through this one instance.
        /// </summary>
        private IPlatformService _platformService;

        /// <summary>
        /// There is no null check here, so a null service only fails later, on the first dispatch
        /// or channel event.
        /// </summary>
        public PlatformServiceDispatch(IPlatformService platformService)
        {
            _platformService = platformService;
        }

        /// <summary>
        /// If deserialization or the service call throws, the exception leaves the returned task
        /// before stream.Send runs, so that request gets no reply from this method.
        /// </summary>
        public async Task<int> DispatchToOperation(IChannel stream, RpcRoute route, byte[] payload)
        {
            switch (route.OperationId)
            {
                // Enum members are cast to ushort so they can be compared with route.OperationId
                // in a switch.
                case (ushort)RuntimePlatformService64.Operations.ParseWsdl:
                    ParseWsdlRequest parseRequest = Serializer.Deserialize<ParseWsdlRequest>(payload);

                    // The response is created before the await, and its Result is filled with
                    // whatever the service returns.
                    var parseResponse = new ParseWsdlResponse();
                    // The platform is cast to ISoapTestService or ISoapRuntimeService depending on
                    // the operation, so the object passed in must implement both or those
                    // operations throw InvalidCastException.
                    parseResponse.Result = await ((ISoapTestService)_platformService).ParseWsdlAsync(
                        parseRequest.WsdlUrl, parseRequest.WsdlParts, parseRequest.FollowRedirects, parseRequest.AcceptAnyCertificate)
                        .ConfigureAwait(false);

                    // Serializing only after the await means the reply always carries the finished
                    // result, and sending on the same route lets the client pair it with its
                    // request.
                    var parseResponsePayload = Serializer.Serialize(parseResponse);
                    stream.Send(route, parseResponsePayload);
                    break;

                case (ushort)RuntimePlatformService64.Operations.CallWebServiceMethod:
                    CallWebServiceMethodRequest methodCallRequest = Serializer.Deserialize<CallWebServiceMethodRequest>(payload);

                    var methodCallResponse = new CallWebServiceMethodResponse();
                    // All fourteen arguments are positional, so their order must match the service
                    // signature exactly; credentials and OAuth settings pass through unchanged.
                    methodCallResponse.Result = await ((ISoapTestService)_platformService).CallWebServiceMethodAsync(
                        methodCallRequest.WsdlUrl, methodCallRequest.WsdlParts, methodCallRequest.ServiceName, methodCallRequest.MethodName, methodCallRequest.InputValues, 
                        methodCallRequest.Authentication, methodCallRequest.Username, methodCallRequest.Password, methodCallRequest.OauthAuthorizationUrl, methodCallRequest.OauthClientId, methodCallRequest.OauthClientSecret,
                        methodCallRequest.FollowRedirects, methodCallRequest.AcceptAnyCertificate, methodCallRequest.EnableCallLogs)
                        .ConfigureAwait(false);

                    var methodCallResponsePayload = Serializer.Serialize(methodCallResponse);
                    stream.Send(route, methodCallResponsePayload);
                    break;

                case (ushort)RuntimePlatformService64.Operations.CreateEndpoint:
                    CreateEndpointRequest createRequest = Serializer.Deserialize<CreateEndpointRequest>(payload);

                    var createResponse = new CreateEndpointResponse();
                    // Takes the same WSDL, authentication and flag arguments as
                    // CallWebServiceMethod, but no service name, method name or input values.
                    createResponse.Result = await ((ISoapRuntimeService)_platformService).CreateEndpointAsync(
                        createRequest.WsdlUrl, createRequest.WsdlParts,
                        createRequest.Authentication, createRequest.Username, createRequest.Password, createRequest.OauthAuthorizationUrl, createRequest.OauthClientId, createRequest.OauthClientSecret,
                        createRequest.FollowRedirects, createRequest.AcceptAnyCertificate, createRequest.EnableCallLogs)
                        .ConfigureAwait(false);

                    var createResponsePayload = Serializer.Serialize(createResponse);
                    stream.Send(route, createResponsePayload);
                    break;

                // Keep-alive sends no response, so the client must not wait for one.
                case (ushort)RuntimePlatformService64.Operations.KeepEndpointAlive:
                    KeepEndpointAliveRequest keepAliveRequest = Serializer.Deserialize<KeepEndpointAliveRequest>(payload);

                    // Nothing is sent after this call, but a failure still propagates out of
                    // DispatchToOperation.
                    await ((ISoapRuntimeService)_platformService).KeepSoapEndpointAliveAsync(
                        keepAliveRequest.EndpointId)
                        .ConfigureAwait(false);
                    break;

                case (ushort)RuntimePlatformService64.Operations.DestroyEndpoint:
                    // Destroy reuses KeepEndpointAliveRequest, so its payload has the same shape,
                    // carrying only the endpoint ID.
                    KeepEndpointAliveRequest destroyRequest = Serializer.Deserialize<KeepEndpointAliveRequest>(payload);

                    // Like keep-alive, this sends no reply on success.
                    await ((ISoapRuntimeService)_platformService).DestroySoapEndpointAsync(
                        destroyRequest.EndpointId)
                        .ConfigureAwait(false);
                    break;

                case (ushort)RuntimePlatformService64.Operations.CallEndpointMethod:
                    CallEndpointMethodRequest endpointCallRequest = Serializer.Deserialize<CallEndpointMethodRequest>(payload);

                    var endpointCallResponse = new CallEndpointMethodResponse();
                    // Unlike CallWebServiceMethod, this passes an endpoint ID and values keyed by
                    // property name instead of a WSDL URL, credentials and flags.
                    endpointCallResponse.Result = await ((ISoapRuntimeService)_platformService).CallEndpointMethodAsync(
                        endpointCallRequest.EndpointId, endpointCallRequest.ServiceName, endpointCallRequest.MethodName, endpointCallRequest.ValuesByPropertyName)
                        .ConfigureAwait(false);

                    var endpointCallResponsePayload = Serializer.Serialize(endpointCallResponse);
                    stream.Send(route, endpointCallResponsePayload);
                    break;

                // Unknown operation IDs throw and send no reply; the caller of the dispatch
                // decides how the failure reaches the client.
                default:
                    throw new InvalidOperationException("Unexpected operation Id " + route.OperationId);
            }

            // The return value is always 0; results reach the client only through stream.Send.
            return 0;
        }

        public void OnChannelConnected(IChannel channel)
        {
            // These callbacks are declared on IPlatformService itself, so they need no cast.
            _platformService.OnChannelConnected(channel);
        }

        public void OnChannelDisconnected(IChannel channel)
        {
            // Forwarded as-is; any cleanup for the channel is left to the service.
            _platformService.OnChannelDisconnected(channel);
        }
    }

}
