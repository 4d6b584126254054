/*
 * Serves web-service operations over the IPC channel, using the same pattern as the topic
 * dispatcher. The operation id picks one of nine cases: list, get by id, add, update, clone,
 * remove, list a service's methods, parse a WSDL and call a method. Each case deserializes its own
 * request type and awaits one IWebServiceService method with fields from that request. It then
 * serializes a response object and sends it on the incoming channel under the incoming route.
 * Results pass through unchanged. Each handled case returns 0, and an unknown id throws before
 * anything is sent.
 */
using Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.WebServiceRequests;
using Alrenex.Talvivex.Common.IPC;
using Alrenex.Talvivex.Common.IPC.Contracts;
using System;
using System.Threading.Tasks;
using Alrenex.Talvivex.Connector.SOAP.Api.Interfaces;


namespace Alrenex.Talvivex.Connector.SOAP.IPC.Server
{
    public class WebServiceServiceDispatch : IOperationDispatchConcurrent
    {
        /// <summary>
        /// Set once in the constructor; all nine operations forward to it.
        /// </summary>
        private IWebServiceService _service;

        public WebServiceServiceDispatch(IWebServiceService service)
        {
            _service = service;
        }

        /// <summary>
        /// Errors from deserializing, the service or Send propagate unhandled, so a failed call
        /// sends no reply.
        /// </summary>
        public async Task<int> DispatchToOperation(IChannel stream, RpcRoute route, byte[] payload)
        {
            switch (route.OperationId)
            {
                case (ushort)WebServiceServiceOperation.GetWebServices:
                    {
                        // None of the request's fields are read; the list comes entirely from
                        // GetWebServicesAsync.
                        var request = Serializer.Deserialize<GetWebServicesRequest>(payload);
                        var response = new GetWebServicesResponse()
                        {
                            WebServices = await _service.GetWebServicesAsync().ConfigureAwait(false)
                        };

                        byte[] outputPayload = Serializer.Serialize(response);
                        // Sent under the same route the request came in on.
                        stream.Send(route, outputPayload);
                    }
                    break;
                case (ushort)WebServiceServiceOperation.GetWebServiceById:
                    {
                        // The id is passed as is; what happens on an unknown id is decided by
                        // GetWebServiceByIdAsync.
                        var request = Serializer.Deserialize<GetWebServiceByIdRequest>(payload);
                        var response = new GetWebServiceByIdResponse()
                        {
                            WebService = await _service.GetWebServiceByIdAsync(request.Id).ConfigureAwait(false)
                        };

                        byte[] outputPayload = Serializer.Serialize(response);
                        stream.Send(route, outputPayload);
                    }
                    break;
                case (ushort)WebServiceServiceOperation.AddWebService:
                    {
                        // request.WebService is handed to AddWebServiceAsync, and its return value
                        // becomes the response's WebService.
                        var request = Serializer.Deserialize<AddWebServiceRequest>(payload);
                        var response = new AddWebServiceResponse()
                        {
                            WebService = await _service.AddWebServiceAsync(request.WebService).ConfigureAwait(false)
                        };

                        byte[] outputPayload = Serializer.Serialize(response);
                        stream.Send(route, outputPayload);
                    }
                    break;

                case (ushort)WebServiceServiceOperation.UpdateWebService:
                    {
                        // The result is returned in UpdatedWebService rather than WebService.
                        var request = Serializer.Deserialize<UpdateWebServiceRequest>(payload);
                        var response = new UpdateWebServiceResponse()
                        {
                            UpdatedWebService = await _service.UpdateWebServiceAsync(request.WebService).ConfigureAwait(false)
                        };

                        byte[] outputPayload = Serializer.Serialize(response);
                        stream.Send(route, outputPayload);
                    }
                    break;

                case (ushort)WebServiceServiceOperation.CloneWebService:
                    {
                        // This request names its id WebServiceId, and the copy comes back in
                        // ClonedWebService.
                        var request = Serializer.Deserialize<CloneWebServiceRequest>(payload);
                        var response = new CloneWebServiceResponse()
                        {
                            ClonedWebService = await _service.CloneWebServiceAsync(request.WebServiceId).ConfigureAwait(false)
                        };

                        byte[] outputPayload = Serializer.Serialize(response);
                        stream.Send(route, outputPayload);
                    }
                    break;

                case (ushort)WebServiceServiceOperation.RemoveWebService:
                    {
                        // Success holds the value RemoveWebServiceAsync returns for request.Id.
                        var request = Serializer.Deserialize<RemoveWebServiceRequest>(payload);
                        var response = new RemoveWebServiceResponse()
                        {
                            Success = await _service.RemoveWebServiceAsync(request.Id).ConfigureAwait(false)
                        };

                        byte[] outputPayload = Serializer.Serialize(response);
                        stream.Send(route, outputPayload);
                    }
                    break;

                case (ushort)WebServiceServiceOperation.GetWebServiceMethods:
                    {
                        // Here request.Id identifies the web service whose methods are listed; the
                        // response field is Methods.
                        var request = Serializer.Deserialize<GetWebServiceMethodsRequest>(payload);
                        var response = new GetWebServiceMethodsResponse()
                        {
                            Methods = await _service.GetWebServiceMethodsAsync(request.Id).ConfigureAwait(false)
                        };

                        byte[] outputPayload = Serializer.Serialize(response);
                        stream.Send(route, outputPayload);
                    }
                    break;

                case (ushort)WebServiceServiceOperation.ParseWsdl:
                    {
                        // Four request fields are forwarded in this order: WsdlUrl, WsdlParts,
                        // FollowRedirects and AcceptAnyCertificate. Their values come from the
                        // caller and are not examined here.
                        var request = Serializer.Deserialize<ParseWsdlRequest>(payload);
                        var response = new ParseWsdlResponse()
                        {
                            Result = await _service.ParseWsdlAsync(request.WsdlUrl, request.WsdlParts, request.FollowRedirects, request.AcceptAnyCertificate).ConfigureAwait(false)
                        };

                        byte[] outputPayload = Serializer.Serialize(response);
                        stream.Send(route, outputPayload);
                    }
                    break;

                case (ushort)WebServiceServiceOperation.CallMethod:
                    {
                        // Six fields are forwarded in order: WebServiceId, MethodId, Username,
                        // Password, StoreCredentials and InputValues. What is done with the
                        // credentials is decided inside CallMethodAsync.
                        var request = Serializer.Deserialize<CallMethodRequest>(payload);
                        var response = new CallMethodResponse()
                        {
                            Result = await _service.CallMethodAsync(request.WebServiceId, request.MethodId, request.Username, request.Password, request.StoreCredentials, request.InputValues).ConfigureAwait(false)
                        };

                        byte[] outputPayload = Serializer.Serialize(response);
                        stream.Send(route, outputPayload);
                    }
                    break;

                default:
                    // Unknown ids end here with nothing sent; the message includes the numeric
                    // operation id.
                    throw new InvalidOperationException("Unexpected operation Id " + route.OperationId);
            }

            // Returned for every handled operation; the reply on the channel is the actual result.
            return 0;
        }

        /// <summary>
        /// Nothing is tracked per channel, so both hooks are empty.
        /// </summary>
        public void OnChannelConnected(IChannel channel)
        {
        }

        public void OnChannelDisconnected(IChannel channel)
        {
        }
    }
}
