using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Common.Interfaces;
using System.Diagnostics;

namespace Alrenex.Talvivex.Common.IPC.Client
{
    /// <summary>Rpc client for consuming a data sink endpoint.</summary>
    public class DataSinkRpc : IDataSinkRpc, ITargetDispatchConcurrent
    {
        private string _name;
        private IChannel _channel;
        private IDataSinkClient _dataSinkClient;

        /// <summary>
        /// Allows one at a time: channel connect and disconnect notices and incoming dispatches
        /// reach the data sink client one by one, in the order they take the lock.
        /// </summary>
        private SemaphoreSlim _semLock;

        /// <summary>Constructs a new DataSinkRpc instance.</summary>
        /// <param name="name">Unique data sink client name.</param>
        /// <param name="serviceId">Instance identifier of the RPC server.</param>
        /// <param name="ipAddress">IP address to connect to.</param>
        /// <param name="channelFactory">Communication channel factory.</param>
        /// <param name="dataSinkClient">Object to which this rpc client will send its calls.</param>
        /// <param name="logger">Log target.</param>
        public DataSinkRpc(string name, Guid serviceId, IPAddress ipAddress, IChannelFactory channelFactory, IDataSinkClient dataSinkClient, ILogger logger)
        {
            _name = name;
            _dataSinkClient = dataSinkClient;
            _semLock = new SemaphoreSlim(1,1);
            // This object is passed as target dispatch, so server calls and channel events on this
            // channel come back to DispatchToTarget and the OnChannel methods here.
            _channel = channelFactory.CreateChannel(name, serviceId, ipAddress, this, logger);
        }

        /// <summary>Starts the data sink rpc client. The client will start to receive data.</summary>
        public void Start()
        {
            _channel.Start();
        }

        /// <summary>Stops the data sink rpc client. The client will stop receiving data from the server. The object may start receiving again after a subsequent call to Start.</summary>
        public void Stop()
        {
            _channel.Stop();
        }

        //
        // Methods exposed to second party services.
        //

        /// <inheritdoc/>
        public async Task<BeginReceiveResult?> BeginReceive(uint clientId, string clientName, List<DataTerminalCredentials> credentials, List<DataTopic> dataSinkTopics)
        {
            Contracts.DataSinkRequests.BeginReceiveRequest req = new Contracts.DataSinkRequests.BeginReceiveRequest();
            req.ClientId = clientId;
            req.ClientName = clientName;
            req.Credentials = credentials;
            req.DataSinkTopics = dataSinkTopics;
            // Compatibility level 4 is sent with every begin-receive request for the server to
            // read.
            req.Compatibility = Contracts.Common.CoreProtocolCompatibility;
            // Pass along trace information if it has been set.
            Activity? currentActivity = Activity.Current;
            if ( currentActivity != null )
            {
                req.TraceParentId = currentActivity.Id;
                req.TraceState = currentActivity.TraceStateString;
            }
            byte[] payload = Serializer.Serialize<Contracts.DataSinkRequests.BeginReceiveRequest>(req);
            byte[] responseData = await _channel.SendAndReceiveAsync((ushort)OperationTargetId.DataSinkServiceId, (ushort)DataSinkOperationId.BeginReceiveOperation, payload);

            Contracts.DataSinkRequests.BeginReceiveResponse? response = Serializer.Deserialize<Contracts.DataSinkRequests.BeginReceiveResponse>(responseData);

            if ( response != null )
            {
                return response.Mappings;
            }
            return null;
        }

        /// <inheritdoc/>
        public void OnDataChange(uint clientId, uint transactionId, DateTime transactionTimestamp, List<DataValue> values)
        {
            Contracts.DataSinkRequests.ReceiveDataRequest req = new Contracts.DataSinkRequests.ReceiveDataRequest();
            req.ClientId = clientId;
            req.TransactionId = transactionId;
            req.TransactionTimestamp = transactionTimestamp;
            req.Values = values;
            // Pass along trace information if it has been set.
            Activity? currentActivity = Activity.Current;
            if ( currentActivity != null )
            {
                req.TraceParentId = currentActivity.Id;
                req.TraceState = currentActivity.TraceStateString;
            }

            byte[] payload = Serializer.Serialize<Contracts.DataSinkRequests.ReceiveDataRequest>(req);
            
            RpcRoute route = new RpcRoute();
            route.TargetId = (ushort)OperationTargetId.DataSinkServiceId;
            route.OperationId = (ushort)DataSinkOperationId.ReceiveDataOperation;

            _channel.Send(route, payload);
        }

        /// <inheritdoc/>
        public void EndReceive(uint clientId, List<int> topicIds)
        {
            Contracts.DataSinkRequests.EndReceiveRequest req = new Contracts.DataSinkRequests.EndReceiveRequest();
            req.ClientId = clientId;
            // Pass along trace information if it has been set.
            Activity? currentActivity = Activity.Current;
            if ( currentActivity != null )
            {
                req.TraceParentId = currentActivity.Id;
                req.TraceState = currentActivity.TraceStateString;
            }

            byte[] payload = Serializer.Serialize<Contracts.DataSinkRequests.EndReceiveRequest>(req);
            
            RpcRoute route = new RpcRoute();
            route.TargetId = (ushort)OperationTargetId.DataSinkServiceId;
            route.OperationId = (ushort)DataSinkOperationId.EndReceiveOperation;

            _channel.Send(route, payload);
        }

        /// <inheritdoc/>
        public void KeepAlive(List<uint> activeClientIds)
        {
            Contracts.DataSinkRequests.KeepAliveRequest req = new Contracts.DataSinkRequests.KeepAliveRequest();
            req.ActiveClientIds = activeClientIds;

            byte[] payload = Serializer.Serialize<Contracts.DataSinkRequests.KeepAliveRequest>(req);

            RpcRoute route = new RpcRoute();
            route.TargetId = (ushort)OperationTargetId.DataSinkServiceId;
            route.OperationId = (ushort)DataSinkOperationId.KeepAliveOperation;

            _channel.Send(route, payload);
        }

        //
        // Methods exposed to internal channel.
        //

        /// <inheritdoc/>
        public async Task OnChannelConnected(IChannel channel)
        {
            try
            {
                // The wait is inside the try, so Release in finally also runs if the wait throws.
                // Release then runs without the lock being held.
                await _semLock.WaitAsync();

                _dataSinkClient.OnChannelConnected(channel);
            }
            finally
            {
                _semLock.Release();
            }
        }

        /// <inheritdoc/>
        public async Task OnChannelDisconnected(IChannel channel)
        {
            try
            {
                await _semLock.WaitAsync();

                _dataSinkClient.OnChannelDisconnected(channel);
            }
            finally
            {
                _semLock.Release();
            }
        }

        /// <inheritdoc/>
        public async Task DispatchToTarget(IChannel stream, RpcRoute route, byte[] payload)
        {
            try 
            {
                await _semLock.WaitAsync();

                switch ( route.TargetId )
                {
                    case (ushort)OperationTargetId.DataSinkClientId: // Target for calls from Server.
                    {
                        switch ( route.OperationId ) 
                        {
                            case (ushort)DataSinkClientOperationId.AckWriteOperation:
                            {
                                Contracts.DataSinkClientRequests.DataSinkAckNackWriteRequest req = Serializer.Deserialize<Contracts.DataSinkClientRequests.DataSinkAckNackWriteRequest>(payload);
                                // A result code of zero or more is an ack and a negative code is a
                                // nack. Both write operations follow this rule.
                                if ( req.ResultCode >= 0 )
                                { 
                                    await _dataSinkClient.AckWriteTransaction(req.TransactionId, req.ResultCode);
                                } 
                                else 
                                {
                                    await _dataSinkClient.NackWriteTransaction(req.TransactionId, req.ResultCode);
                                }
                                break;
                            }
                            case (ushort)DataSinkClientOperationId.AckNakWriteWithValuesOperation:
                            {
                                Contracts.DataSinkClientRequests.DataSinkAckNackWriteWithValuesRequest req = Serializer.Deserialize<Contracts.DataSinkClientRequests.DataSinkAckNackWriteWithValuesRequest>(payload);
                                if ( req.ResultCode >= 0 )
                                { 
                                    await _dataSinkClient.AckWriteTransactionWithValues(req.TransactionId, req.ResultCode, req.Values);
                                } 
                                else 
                                {
                                    // A nack with values drops the values and uses the plain nack
                                    // path.
                                    await _dataSinkClient.NackWriteTransaction(req.TransactionId, req.ResultCode);
                                }
                                break;
                            }
                            default:
                            {
                                // An unknown id throws after the lock is released by finally, so
                                // later dispatches are not blocked.
                                throw new Exception("Invalid data sink client operation id " + route.OperationId.ToString());
                            }
                        }
                        break;
                    }
                    case (ushort)OperationTargetId.DataSinkServiceId:
                    {
                        switch ( route.OperationId ) 
                        {
                            // An end-receive sent by the server needs no action here but must not
                            // fall through to the throw.
                            case (ushort)DataSinkOperationId.EndReceiveOperation:
                            {
                                break;
                            }
                            case (ushort)DataSinkOperationId.KeepAliveOperation:
                            {
                                _dataSinkClient.KeepAlive();
                                break;
                            }
                            default:
                            {
                                throw new Exception("Invalid data sink operation id " + route.OperationId.ToString());
                            }
                        }
                        break;
                    }
                    default: 
                    {
                        throw new Exception("Invalid data sink client target id " + route.TargetId.ToString());
                    }
                }
            }
            finally
            {
                _semLock.Release();
            }
            
        }
    }

    /// <summary>Object that can create data sink IPC clients.</summary>
    public class DataSinkRpcFactory : IDataSinkRpcFactory
    {
        private IChannelFactory _channelFactory;

        /// <summary>Constructs a new data sink rpc client factory.</summary>
        /// <param name="channelFactory">Defines the object that can create IChannel instances.</param>
        public DataSinkRpcFactory(IChannelFactory channelFactory)
        {
            _channelFactory = channelFactory;
        }

        /// <summary>Creates a new data sink client instance.</summary>
        /// <param name="name">Unique client name.</param>
        /// <param name="serviceId">Instance GUID of the service to connect to.</param>
        /// <param name="ipAddress">IP address to connect to. May be null if the default address should be used.</param>
        /// <param name="dataSinkClient">Object that gets called by the RPC client instance.</param>
        /// <param name="logger">Log target.</param>
        /// <returns>The created IDataSinkRpc instance.</returns>
        public IDataSinkRpc CreateDataSinkRpc(string name, Guid serviceId, IPAddress? ipAddress, IDataSinkClient dataSinkClient, ILogger logger)
        {
            return new DataSinkRpc(name, serviceId, ipAddress, _channelFactory, dataSinkClient, logger);
        }
    }
}
