/*
 * Serves data-processor requests arriving over an IPC channel: it decodes the payload for the
 * operation named in the route, calls the matching IDataProcessor method, and sends the encoded
 * result back on the same channel and route. Each handled case follows the same steps. It
 * deserializes the request type, awaits the service, then serializes a response and sends it,
 * after which DispatchToOperation returns 0. An operation ID with no case ends the call with
 * InvalidOperationException, and nothing is sent. The only state is the injected service, and
 * channel connect and disconnect notifications are accepted and ignored.
 */
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Common.IPC.Contracts.DataProcessorRequests;
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Common.IPC.Server
{
    public class DataProcessorDispatch : IOperationDispatchConcurrent
    {
        /// <summary>
        /// Set once by the constructor and used by every operation; the class adds no locking of
        /// its own, so concurrent dispatches reach the service concurrently.
        /// </summary>
        private IDataProcessor _dataProcessorService;

        public DataProcessorDispatch(IDataProcessor dataProcessorService)
        {
            _dataProcessorService = dataProcessorService;
        }

        /// <summary>
        /// The reply reuses the incoming route, so the caller receives the response under the same
        /// target and operation IDs it sent; the int result carries no status and is 0 whenever the
        /// method completes.
        /// </summary>
        public async Task<int> DispatchToOperation(IChannel stream, RpcRoute route, byte[] payload)
        {
            // Each DataProcessorOperation member is cast to ushort to match the route's
            // OperationId, which is assigned as a ushort elsewhere in this document.
            switch (route.OperationId)
            {
                case (ushort)DataProcessorOperation.CreateProcessor:
                    {
                        CreateRequest request = Serializer.Deserialize<CreateRequest>(payload);
                        // The processor ID in the reply is whatever Create returns, not
                        // necessarily the ProcessorId sent in the request.
                        int processorId = await _dataProcessorService.Create(request.OwnerId, request.OwnerUrn, request.ProcessorId, request.ProcessorName);
                        var response = new CreateResponse
                        {
                            ProcessorId = processorId
                        };
                        byte[] payloadResponse = Serializer.Serialize(response);
                        stream.Send(route, payloadResponse);
                    }
                    break;
                case (ushort)DataProcessorOperation.DeleteProcessor:
                    {
                        DeleteRequest request = Serializer.Deserialize<DeleteRequest>(payload);
                        int deleteCount = await _dataProcessorService.Delete(request.OwnerId, request.InstanceId);
                        var response = new DeleteResponse
                        {
                            DeleteCount = deleteCount
                        };
                        byte[] payloadResponse = Serializer.Serialize(response);
                        stream.Send(route, payloadResponse);
                    }
                    break;
                case (ushort)DataProcessorOperation.UpdateProcessorInputs:
                    {
                        UpdateRequest request = Serializer.Deserialize<UpdateRequest>(payload);
                        // Update and BeginProcessing both take the new input topics and answer
                        // with output topics; the instance ID in each reply is copied from the
                        // request rather than from the service.
                        var outputTopics = await _dataProcessorService.UpdateAndGetOutputs(request.InstanceId, request.InputTopics);
                        var response = new UpdateResponse
                        {
                            InstanceId = request.InstanceId,
                            OutputTopics = outputTopics
                        };
                        byte[] payloadResponse = Serializer.Serialize(response);
                        stream.Send(route, payloadResponse);
                    }
                    break;
                case (ushort)DataProcessorOperation.BeginProcessing:
                    {
                        BeginProcessingRequest request = Serializer.Deserialize<BeginProcessingRequest>(payload);
                        var outputTopics = await _dataProcessorService.BeginProcessing(request.InstanceId, request.InputTopics);
                        var response = new BeginProcessingResponse
                        {
                            InstanceId = request.InstanceId,
                            OutputTopics = outputTopics
                        };
                        byte[] payloadResponse = Serializer.Serialize(response);
                        stream.Send(route, payloadResponse);
                    }
                    break;
                case (ushort)DataProcessorOperation.Process:
                    {
                        ProcessRequest request = Serializer.Deserialize<ProcessRequest>(payload);
                        var outputValues = await _dataProcessorService.Process(request.InstanceId, request.InputValues);
                        var response = new ProcessResponse
                        {
                            InstanceId = request.InstanceId,
                            OutputValues = outputValues
                        };
                        byte[] payloadResponse = Serializer.Serialize(response);
                        stream.Send(route, payloadResponse);
                    }
                    break;
                case (ushort)DataProcessorOperation.EndProcessing:
                    {
                        EndProcessingRequest request = Serializer.Deserialize<EndProcessingRequest>(payload);
                        // EndProcessing yields no value, so the reply only confirms which instance
                        // was ended, and it is sent only after the service call finishes.
                        await _dataProcessorService.EndProcessing(request.InstanceId);
                        var response = new EndProcessingResponse
                        {
                            InstanceId = request.InstanceId
                        };
                        byte[] payloadResponse = Serializer.Serialize(response);
                        stream.Send(route, payloadResponse);
                    }
                    break;
                case (ushort)DataProcessorOperation.KeepProcessingAlive:
                    {
                        KeepProcessingAliveRequest request = Serializer.Deserialize<KeepProcessingAliveRequest>(payload);
                        
                        // The reply is built from the request alone, so its content does not
                        // depend on what the keep-alive call does.
                        var response = new KeepProcessingAliveResponse
                        {
                            InstanceId = request.InstanceId
                        };
                        _dataProcessorService.KeepProcessingAlive(request.InstanceId);
                        byte[] payloadResponse = Serializer.Serialize(response);
                        stream.Send(route, payloadResponse);
                    }
                    break;
                case (ushort)DataProcessorOperation.GetInputs:
                    {
                        GetInputsRequest request = Serializer.Deserialize<GetInputsRequest>(payload);
                        var inputTopics = await _dataProcessorService.GetInputs(request.InstanceId);
                        var response = new GetInputsResponse
                        {
                            InstanceId = request.InstanceId,
                            InputTopics = inputTopics
                        };
                        byte[] payloadResponse = Serializer.Serialize(response);
                        stream.Send(route, payloadResponse);
                    }
                    break;
                // Unknown operations throw inside the async method, so the exception surfaces
                // through the returned task and no reply is written to the channel.
                default:
                    await Task.FromResult(0);
                    throw new System.InvalidOperationException();
            }
            return 0;
        }

        /// <summary>
        /// Data-processor dispatch keeps no per-channel state, so both channel notifications are
        /// no-ops.
        /// </summary>
        public void OnChannelConnected(IChannel channel)
        {
        }

        public void OnChannelDisconnected(IChannel channel)
        {
        }
    }
}
