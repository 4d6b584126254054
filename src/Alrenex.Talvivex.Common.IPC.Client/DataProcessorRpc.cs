/*
 * Calls a data processor service over one IPC channel, which the constructor gets from the channel
 * factory with no dispatch target, so this client only sends requests and awaits replies. Every
 * operation takes the same path: fill a request contract, serialize it, send it with the data
 * processor target id and that operation's id, then deserialize the reply bytes. Start and Stop
 * pass straight through to the channel. When a reply deserializes to null, the count and id calls
 * return 0 and the others return null instead of throwing. The keep-alive and end-processing calls
 * also check that the instance id in the reply matches the one sent.
 */
using System;
using System.Threading.Tasks;
using System.Net;
using System.Collections.Generic;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Common.IPC.Contracts.DataProcessorRequests;
using Alrenex.Talvivex.Common.Interfaces;

namespace Alrenex.Talvivex.Common.IPC.Client
{
    /// <summary>RPC client that can be used by service worker programs to call a data processor service.</summary>
    public class DataProcessorRpc : IDataProcessorRpc
    {
        /// <summary>
        /// The one channel used by every operation; it is created once in the constructor and kept
        /// for the life of this client.
        /// </summary>
        private IChannel _channel;
        private ILogger _logger;

        /// <summary>Constructs a new DataProcessorRpc instance.</summary>
        /// <param name="name">Unique client name.</param>
        /// <param name="channelFactory">IChannelFactory instance used to construct an IChannel object for this RPC client.</param>
        /// <param name="serviceId">Instance identifier of the data processor service. The data processor service must have been started with this instance id.</param>
        /// <param name="ipAddress">IP Address to connect to. May be null to connect to the default address.</param>
        /// <param name="logger">Log target.</param>
        public DataProcessorRpc(string name, IChannelFactory channelFactory, Guid serviceId, IPAddress ipAddress, ILogger logger)
        {
            // Null as target dispatch means no receiver is set here for calls from the server; the
            // factory's optional receive and connect timeouts stay at their defaults, and a null
            // ipAddress leaves the factory's default address.
            _channel = channelFactory.CreateChannel(name, serviceId, ipAddress, null, logger);
            _logger = logger;
        }

        /// <summary>Returns the communication channel used by this RPC client. The rpc client must have been constructed with a IChannelFactory instance in order to create the client with this channel.</summary>
        public IChannel GetChannel()
        {
            // Returns the instance created in the constructor, so stopping it stops this client
            // too.
            return _channel;
        }

        /// <summary>Starts the RPC client.</summary>
        public void Start()
        {
            // With a ClientTcpStream, this begins the background wait for the server port and the
            // connect loop that retries on failure.
            _channel.Start();
        }

        /// <summary>Stops the RPC client.</summary>
        public void Stop()
        {
            // With a ClientTcpStream, this turns off reconnection; a later Start can connect the
            // same channel again.
            _channel.Stop();
        }

        /// <inheritdoc/>
        public async Task<int> Create(Guid ownerId, string ownerUrn, Guid processorId, string processorName)
        {
            CreateRequest req = new CreateRequest
            {
                OwnerId = ownerId,
                OwnerUrn = ownerUrn,
                ProcessorId = processorId,
                ProcessorName = processorName
            };
            
            byte[] payload = Serializer.Serialize<CreateRequest>(req);
            // The target id routes the request to the data processor service, and the operation id
            // selects which handler runs there.
            byte[] responseData = await _channel.SendAndReceiveAsync((ushort)OperationTargetId.DataProcessorServiceId, (ushort)DataProcessorOperationId.CreateOperation, payload);

            CreateResponse? response = Serializer.Deserialize<CreateResponse>(responseData);

            if ( response != null )
            {
                // The service names the processor by an int id, which is separate from the Guid
                // sent in the request.
                return response.ProcessorId;
            }

            // A reply that deserializes to null gives 0, the same value a caller would see if the
            // service itself returned id 0.
            return 0;
        }

        /// <inheritdoc/>
        public async Task<int> Delete(Guid ownerId, Guid processorId)
        {
            // The processor's Guid is sent in the InstanceId field of the delete request.
            DeleteRequest req = new DeleteRequest
            {
                OwnerId = ownerId,
                InstanceId = processorId
            };

            byte[] payload = Serializer.Serialize<DeleteRequest>(req);
            byte[] responseData = await _channel.SendAndReceiveAsync((ushort)OperationTargetId.DataProcessorServiceId, (ushort)DataProcessorOperationId.DeleteOperation, payload);

            DeleteResponse? response = Serializer.Deserialize<DeleteResponse>(responseData);

            if ( response != null )
            {
                // DeleteCount is passed back unchanged, as the number of processors the service
                // reports it removed.
                return response.DeleteCount;
            }

            return 0;
        }

        /// <inheritdoc/>
        public async Task<int> DeleteAll(Guid ownerId)
        {
            // Only the owner is sent, so the request covers every processor under that owner and
            // the reply gives how many were removed.
            DeleteAllRequest req = new DeleteAllRequest
            {
                OwnerId = ownerId
            };

            byte[] payload = Serializer.Serialize<DeleteAllRequest>(req);
            byte[] responseData = await _channel.SendAndReceiveAsync((ushort)OperationTargetId.DataProcessorServiceId, (ushort)DataProcessorOperationId.DeleteAllOperation, payload);

            DeleteAllResponse? response = Serializer.Deserialize<DeleteAllResponse>(responseData);

            if ( response != null )
            {
                return response.DeleteCount;
            }

            return 0;
        }

        /// <inheritdoc/>
        public async Task<ProcessorOutputTopics?> Update(Guid instanceId, List<DataTopic> inputTopics)
        {
            // The full list of input topics is sent along with the instance id; the reply carries
            // the processor's output topics.
            UpdateRequest req = new UpdateRequest
            {
                InstanceId = instanceId,
                InputTopics = inputTopics
            };

            byte[] payload = Serializer.Serialize<UpdateRequest>(req);
            byte[] responseData = await _channel.SendAndReceiveAsync((ushort)OperationTargetId.DataProcessorServiceId, (ushort)DataProcessorOperationId.UpdateOperation, payload);

            UpdateResponse? response = Serializer.Deserialize<UpdateResponse>(responseData);
        
            if ( response != null )
            {
                return response.OutputTopics;
            }

            // Null here means no reply content, not an empty set of topics.
            return null;
        }

        /// <inheritdoc/>
        public async Task<DataValueCollection?> Process(Guid instanceId, List<DataValue> inputValues)
        {
            // The input values go with the instance id, and the reply's OutputValues become the
            // result of this call.
            ProcessRequest req = new ProcessRequest
            {
                InstanceId = instanceId,
                InputValues = inputValues
            };

            byte[] payload = Serializer.Serialize<ProcessRequest>(req);
            byte[] responseData = await _channel.SendAndReceiveAsync((ushort)OperationTargetId.DataProcessorServiceId, (ushort)DataProcessorOperationId.ProcessOperation, payload);

            ProcessResponse? response = Serializer.Deserialize<ProcessResponse>(responseData);

            if ( response != null )
            {
                return response.OutputValues;
            }

            return null;
        }

        /// <inheritdoc/>
        public async Task<ProcessorOutputTopics?> BeginProcessing(Guid processorId, List<DataTopic> inputs)
        {
            // Same request shape as Update (an instance id plus input topics), but it is sent
            // under the BeginProcessing operation id.
            BeginProcessingRequest req = new BeginProcessingRequest
            {
                InstanceId = processorId,
                InputTopics = inputs            
            };

            byte[] payload = Serializer.Serialize<BeginProcessingRequest>(req);
            byte[] responseData = await _channel.SendAndReceiveAsync((ushort)OperationTargetId.DataProcessorServiceId, (ushort)DataProcessorOperationId.BeginProcessing, payload);

            BeginProcessingResponse? response = Serializer.Deserialize<BeginProcessingResponse>(responseData);

            if ( response != null )
            {
                return response.OutputTopics;
            }

            return null;
        }

        /// <inheritdoc/>
        public async Task KeepProcessingAlive(Guid processorId)
        {
            KeepProcessingAliveRequest req = new KeepProcessingAliveRequest
            {
                InstanceId = processorId
            };

            byte[] payload = Serializer.Serialize<KeepProcessingAliveRequest>(req);
            byte[] responseData = await _channel.SendAndReceiveAsync((ushort)OperationTargetId.DataProcessorServiceId, (ushort)DataProcessorOperationId.KeepProcessingAlive, payload);

            KeepProcessingAliveResponse? keepAliveResponse = Serializer.Deserialize<KeepProcessingAliveResponse>(responseData);

            if ( keepAliveResponse != null )
            {
                // For example, a keep-alive sent for processor A that comes back with B's id
                // throws; a null reply skips this check and completes normally.
                if ( keepAliveResponse.InstanceId != processorId )
                {
                    throw new Exception("Unexpected processor keep-alive response, processor IDs do not match");
                }
            }
        }

        /// <inheritdoc/>
        public async Task EndProcessing(Guid processorId)
        {
            EndProcessingRequest req = new EndProcessingRequest
            {
                InstanceId = processorId
            };

            byte[] payload = Serializer.Serialize<EndProcessingRequest>(req);
            byte[] responseData = await _channel.SendAndReceiveAsync((ushort)OperationTargetId.DataProcessorServiceId, (ushort)DataProcessorOperationId.EndProcessing, payload);

            EndProcessingResponse? endResponse = Serializer.Deserialize<EndProcessingResponse>(responseData);

            if ( endResponse != null )
            {
                // Same check as keep-alive: a mismatched id throws, and a null reply completes
                // without a check.
                if ( endResponse.InstanceId != processorId )
                {
                    throw new Exception("Unexpected end-processing response, processor IDs do not match");
                }
            }
        }

        /// <inheritdoc/>
        public async Task<DataTopicCollection> GetInputs(Guid processorId)
        {
            GetInputsRequest req = new GetInputsRequest
            {
                InstanceId =  processorId
            };

            byte[] payload = Serializer.Serialize<GetInputsRequest>(req);
            byte[] responseData = await _channel.SendAndReceiveAsync((ushort)OperationTargetId.DataProcessorServiceId, (ushort)DataProcessorOperationId.GetInputs, payload);

            GetInputsResponse? response = Serializer.Deserialize<GetInputsResponse>(responseData);

            if ( response != null )
            {
                return response.InputTopics;
            }

            // Null is returned when the reply doesn't deserialize, so callers should check the
            // result for null.
            return null;
        }
    }
}
