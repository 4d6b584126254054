/*
 * Serves topic operations over the IPC channel. For each call it reads the operation id from the
 * route and deserializes the payload into that operation's request type. It then awaits the
 * matching ITopicService method, wraps the result in a response object, serializes it and sends it
 * back on the same channel under the same route. The request and response types use "Method" names
 * while the service calls are topic calls; the switch alone ties each pair together. Every handled
 * case returns 0, and an unknown operation id throws before anything is sent.
 */
using Alrenex.Talvivex.Connector.SOAP.IPC.Contracts.MethodRequests;
using Alrenex.Talvivex.Common.IPC;
using Alrenex.Talvivex.Common.IPC.Contracts;
using System;
using System.Threading.Tasks;
using Alrenex.Talvivex.Connector.SOAP.Api.Interfaces;


namespace Alrenex.Talvivex.Connector.SOAP.IPC.Server
{
    public class TopicServiceDispatch : IOperationDispatchConcurrent
    {
        /// <summary>
        /// Set once in the constructor; every operation forwards to it.
        /// </summary>
        private ITopicService _service;

        public TopicServiceDispatch(ITopicService service)
        {
            _service = service;
        }

        /// <summary>
        /// Any exception from deserializing, from the service call or from Send propagates to the
        /// caller, so no reply is produced for that call.
        /// </summary>
        public async Task<int> DispatchToOperation(IChannel stream, RpcRoute route, byte[] payload)
        {
            switch (route.OperationId)
            {
                case (ushort)TopicServiceOperation.GetMethods:
                    {
                        // The request is deserialized, but none of its fields are read; the
                        // response carries whatever GetTopicsAsync returns.
                        var request = Serializer.Deserialize<GetMethodsRequest>(payload);
                        var response = new GetMethodsResponse()
                        {
                            Methods = await _service.GetTopicsAsync().ConfigureAwait(false)
                        };

                        byte[] outputPayload = Serializer.Serialize(response);
                        // The reply reuses the incoming route, so it goes back under the same
                        // target and operation ids as the request.
                        stream.Send(route, outputPayload);
                    }
                    break;
                case (ushort)TopicServiceOperation.GetMethodById:
                    {
                        // Only request.Id is used, passed to GetTopicByIdAsync, and the result is
                        // placed in Method unchanged.
                        var request = Serializer.Deserialize<GetMethodByIdRequest>(payload);
                        var response = new GetMethodByIdResponse()
                        {
                            Method = await _service.GetTopicByIdAsync(request.Id).ConfigureAwait(false)
                        };

                        byte[] outputPayload = Serializer.Serialize(response);
                        stream.Send(route, outputPayload);
                    }
                    break;
                case (ushort)TopicServiceOperation.AddMethod:
                    {
                        // request.Method is handed to AddTopicAsync, and what that call returns
                        // becomes the response's Method.
                        var request = Serializer.Deserialize<AddMethodRequest>(payload);
                        var response = new AddMethodResponse()
                        {
                            Method = await _service.AddTopicAsync(request.Method).ConfigureAwait(false)
                        };

                        byte[] outputPayload = Serializer.Serialize(response);
                        stream.Send(route, outputPayload);
                    }
                    break;

                case (ushort)TopicServiceOperation.UpdateMethod:
                    {
                        // The result goes in UpdatedMethod rather than Method, so a client must
                        // read that field.
                        var request = Serializer.Deserialize<UpdateMethodRequest>(payload);
                        var response = new UpdateMethodResponse()
                        {
                            UpdatedMethod = await _service.UpdateTopicAsync(request.Method).ConfigureAwait(false)
                        };

                        byte[] outputPayload = Serializer.Serialize(response);
                        stream.Send(route, outputPayload);
                    }
                    break;

                case (ushort)TopicServiceOperation.CloneMethod:
                    {
                        // This request carries the id in MethodId, not Id, and the result is
                        // returned in ClonedMethod.
                        var request = Serializer.Deserialize<CloneMethodRequest>(payload);
                        var response = new CloneMethodResponse()
                        {
                            ClonedMethod = await _service.CloneTopicAsync(request.MethodId).ConfigureAwait(false)
                        };

                        byte[] outputPayload = Serializer.Serialize(response);
                        stream.Send(route, outputPayload);
                    }
                    break;

                case (ushort)TopicServiceOperation.RemoveMethod:
                    {
                        // Success is simply the value RemoveTopicAsync returns for request.Id.
                        var request = Serializer.Deserialize<RemoveMethodRequest>(payload);
                        var response = new RemoveMethodResponse()
                        {
                            Success = await _service.RemoveTopicAsync(request.Id).ConfigureAwait(false)
                        };

                        byte[] outputPayload = Serializer.Serialize(response);
                        stream.Send(route, outputPayload);
                    }
                    break;

                default:
                    // Nothing is sent for this call; the exception travels back through
                    // TargetDispatch.
                    throw new InvalidOperationException("Unexpected operation Id " + route.OperationId);
            }

            // The same value is returned for every operation, so the reply on the channel is the
            // only result a caller gets.
            return 0;
        }

        /// <summary>
        /// No per-channel state is kept, so both channel hooks do nothing.
        /// </summary>
        public void OnChannelConnected(IChannel channel)
        {
        }

        public void OnChannelDisconnected(IChannel channel)
        {
        }
    }
}
