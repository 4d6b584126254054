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
        private IPlatformService _platformService;

        public PlatformServiceDispatch(IPlatformService platformService)
        {
            _platformService = platformService;
        }

        public async Task<int> DispatchToOperation(IChannel stream, RpcRoute route, byte[] payload)
        {
            switch (route.OperationId)
            {
                case (ushort)RuntimePlatformService64.Operations.ParseWsdl:
                    ParseWsdlRequest request1 = Serializer.Deserialize<ParseWsdlRequest>(payload);

                    var response1 = new ParseWsdlResponse();
                    // The platform is cast to ISoapTestService or ISoapRuntimeService depending on
                    // the operation, so the object passed in must implement both or those
                    // operations throw InvalidCastException.
                    response1.Result = await ((ISoapTestService)_platformService).ParseWsdlAsync(
                        request1.WsdlUrl, request1.WsdlParts, request1.FollowRedirects, request1.AcceptAnyCertificate)
                        .ConfigureAwait(false);

                    var payload1 = Serializer.Serialize(response1);
                    stream.Send(route, payload1);
                    break;

                case (ushort)RuntimePlatformService64.Operations.CallWebServiceMethod:
                    CallWebServiceMethodRequest request2 = Serializer.Deserialize<CallWebServiceMethodRequest>(payload);

                    var response2 = new CallWebServiceMethodResponse();
                    response2.Result = await ((ISoapTestService)_platformService).CallWebServiceMethodAsync(
                        request2.WsdlUrl, request2.WsdlParts, request2.ServiceName, request2.MethodName, request2.InputValues, 
                        request2.Authentication, request2.Username, request2.Password, request2.OauthAuthorizationUrl, request2.OauthClientId, request2.OauthClientSecret,
                        request2.FollowRedirects, request2.AcceptAnyCertificate, request2.EnableCallLogs)
                        .ConfigureAwait(false);

                    var payload2 = Serializer.Serialize(response2);
                    stream.Send(route, payload2);
                    break;

                case (ushort)RuntimePlatformService64.Operations.CreateEndpoint:
                    CreateEndpointRequest request3 = Serializer.Deserialize<CreateEndpointRequest>(payload);

                    var response3 = new CreateEndpointResponse();
                    response3.Result = await ((ISoapRuntimeService)_platformService).CreateEndpointAsync(
                        request3.WsdlUrl, request3.WsdlParts,
                        request3.Authentication, request3.Username, request3.Password, request3.OauthAuthorizationUrl, request3.OauthClientId, request3.OauthClientSecret,
                        request3.FollowRedirects, request3.AcceptAnyCertificate, request3.EnableCallLogs)
                        .ConfigureAwait(false);

                    var payload3 = Serializer.Serialize(response3);
                    stream.Send(route, payload3);
                    break;

                // Keep-alive sends no response, so the client must not wait for one.
                case (ushort)RuntimePlatformService64.Operations.KeepEndpointAlive:
                    KeepEndpointAliveRequest request4 = Serializer.Deserialize<KeepEndpointAliveRequest>(payload);

                    await ((ISoapRuntimeService)_platformService).KeepSoapEndpointAliveAsync(
                        request4.EndpointId)
                        .ConfigureAwait(false);
                    break;

                case (ushort)RuntimePlatformService64.Operations.DestroyEndpoint:
                    // Destroy reuses KeepEndpointAliveRequest, so its payload has the same shape,
                    // carrying only the endpoint ID.
                    KeepEndpointAliveRequest request6 = Serializer.Deserialize<KeepEndpointAliveRequest>(payload);

                    await ((ISoapRuntimeService)_platformService).DestroySoapEndpointAsync(
                        request6.EndpointId)
                        .ConfigureAwait(false);
                    break;

                case (ushort)RuntimePlatformService64.Operations.CallEndpointMethod:
                    CallEndpointMethodRequest request5 = Serializer.Deserialize<CallEndpointMethodRequest>(payload);

                    var response5 = new CallEndpointMethodResponse();
                    response5.Result = await ((ISoapRuntimeService)_platformService).CallEndpointMethodAsync(
                        request5.EndpointId, request5.ServiceName, request5.MethodName, request5.ValuesByPropertyName)
                        .ConfigureAwait(false);

                    var payload5 = Serializer.Serialize(response5);
                    stream.Send(route, payload5);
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
            _platformService.OnChannelConnected(channel);
        }

        public void OnChannelDisconnected(IChannel channel)
        {
            _platformService.OnChannelDisconnected(channel);
        }
    }

}
