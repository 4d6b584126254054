/*
 * Client-side proxy that turns data-source calls into serialized requests sent over one channel,
 * and hands messages arriving on that channel to a subscriber dispatcher. Outgoing calls either
 * await a reply through SendAndReceiveAsync and deserialize it, or send one-way and return at
 * once. The constructor builds the channel with this object as its target, so the channel calls
 * back into OnChannelConnected, OnChannelDisconnected and DispatchToTarget here. Those three
 * callbacks share one semaphore, so the dispatcher handles one of them at a time. The channel is
 * built in the constructor but only started by Start, and Stop or Dispose stops it.
 */
using Alrenex.Talvivex.Common.IPC.Client;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Common.IPC.Contracts.DataSourceRequests;
using Alrenex.Talvivex.Common.IPC.Contracts.DataSubscriberRequests;
using Alrenex.Talvivex.Common.IPC.Contracts.DataTerminalRequests;
using Alrenex.Talvivex.Common.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Common.IPC.Client
{
    /// <summary>
    /// DataSourceRpc
    /// </summary>
    public class DataSourceRpc : IDataSourceRpc, ITargetDispatchConcurrent, IDisposable
    {
        /// <summary>
        /// Receives the connection events and the inbound messages addressed to the data
        /// subscriber; every call into it is made while holding _semLock.
        /// </summary>
        private IOperationDispatchConcurrent _dataSubscriberDispatch;
        private ILogger _logger;
        private IChannel _channel;
        /// <summary>
        /// Initial and maximum count are both 1, so it works as an async mutex: at most one channel
        /// callback runs its body at a time.
        /// </summary>
        private SemaphoreSlim _semLock;
        private bool disposedValue;

        /// <summary>
        /// Passing this as the channel's target is what routes the channel's callbacks back to
        /// OnChannelConnected, OnChannelDisconnected and DispatchToTarget below.
        /// </summary>
        public DataSourceRpc(string name, IChannelFactory channelFactory, Guid serviceInstanceId,  IPAddress ipAddress, IOperationDispatchConcurrent dataSubscriberDispatch, ILogger logger)
        {
            _logger = logger;
            _semLock = new SemaphoreSlim(1, 1);
            _dataSubscriberDispatch = dataSubscriberDispatch;
            // Both timeouts go to the channel factory unchanged; this class does not use them
            // itself.
            _channel = channelFactory.CreateChannel(name, serviceInstanceId, ipAddress, this, logger, ClientTcpStream.DefaultReceiveTimeout, ClientTcpStream.DefaultConnectTimeoutMillisecs);
        }

        /// <summary>
        /// Start
        /// </summary>
        public void Start()
        {
            _channel.Start();
        }

        /// <summary>
        /// Stop
        /// </summary>
        public void Stop()
        {
            _channel.Stop();
        }

        /// <summary>
        /// GetDataPoints
        /// </summary>
        /// <param name="topicId"></param>
        /// <returns></returns>
        public Task<List<DataPoint>> GetDataPoints(int topicId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// GetTags
        /// </summary>
        /// <param name="topicIds"></param>
        /// <returns></returns>
        public async Task<DataTopicCollection> GetTags(List<int> topicIds)
        {
            byte[] payload = Serializer.Serialize(new GetTagsRequest()
                                        { topicIds = topicIds});

            // This request goes to the data terminal target, not the data source, even though it
            // travels on the same channel as the other calls.
            byte[] responsePayload = await _channel.SendAndReceiveAsync(
                Contracts.Common.TargetIdDataTerminal, 
                Contracts.Common.DataTerminalOpIdGetTags, 
                payload);

            GetTagsResponse response = Serializer.Deserialize<GetTagsResponse>(responsePayload);

            // A null result from the deserializer comes back to the caller as a null collection
            // rather than as an error.
            if (response != null)
            {
                return response.TopicsWithDataPoints;
            }

            return null;
        }

        /// <summary>
        /// Subscribe
        /// </summary>
        /// <param name="topics"></param>
        /// <param name="subscriberName"></param>
        /// <param name="subscriberId"></param>
        /// <param name="credentials"></param>
        /// <returns></returns>
        public async Task<DataSubscription> Subscribe(List<SubscriptionTopic> topics,  string subscriberName, Guid subscriberId, List<DataTerminalCredentials> credentials)
        {         
            SubscribeRequest request = new SubscribeRequest();
            request.Topics = topics;
            request.SubscriberId = subscriberId;
            request.SubscriberName = subscriberName;
            request.Credentials = credentials;

            // Among the calls in this class, only the subscribe request carries the protocol
            // compatibility value.
            request.Compatibility = Contracts.Common.CoreProtocolCompatibility;

            // If a trace is active, its Id and trace state travel with the request so a receiver
            // can start a child activity from them, as DataSubscriberDispatch does for inbound
            // messages; with no current activity both fields stay unset.
            Activity activity = Activity.Current;
            if (activity != null)
            {
                request.TraceParentId = activity.Id;
                request.TraceState = activity.TraceStateString;
            }

            byte[] payload = Serializer.Serialize(request);

            byte[] responsePayload = await _channel.SendAndReceiveAsync(
                Contracts.Common.TargetIdDataSource, 
                Contracts.Common.DataSourceOpIdSubscribe, 
                payload);

            SubscribeResponse response = Serializer.Deserialize<SubscribeResponse>(responsePayload);

            if (response != null)
            {
                return response.subscription;
            }

            return null;
        }

        /// <summary>
        /// ActivateSubscription
        /// </summary>
        /// <param name="subscriptionId"></param>
        public Task ActivateSubscription(Guid subscriptionId)
        {
            ActivateSubscriptionRequest request = new ActivateSubscriptionRequest();
            request.SubscriptionId = subscriptionId;

            Activity activity = Activity.Current;
            if (activity != null)
            {
                request.TraceParentId = activity.Id;
                request.TraceState = activity.TraceStateString;
            }

            byte[] payload = Serializer.Serialize(request);

            // Unlike the awaited calls, the route comes from the request type itself rather than
            // from explicit target and operation constants.
            RpcRoute route = ActivateSubscriptionRequest.CreateRoute();

            // No reply is awaited: the method returns an already completed task right after
            // handing the payload to Send.
            _channel.Send(route, payload);        
            return Task.CompletedTask;
        }
     
        /// <summary>
        /// UnSubscribe
        /// </summary>
        /// <param name="subscriptionId"></param>
        /// <returns></returns>
        public async Task<bool> UnsubscribeSubscription(Guid subscriptionId)
        {
            UnsubscribeSubscriptionRequest request = new UnsubscribeSubscriptionRequest();
            request.subscriptionId = subscriptionId;

            Activity activity = Activity.Current;
            if (activity != null)
            {
                request.TraceParentId = activity.Id;
                request.TraceState = activity.TraceStateString;
            }

            byte[] payload = Serializer.Serialize(request);

            byte[] responsePayload = await _channel.SendAndReceiveAsync(
                Contracts.Common.TargetIdDataSource, 
                Contracts.Common.DataSourceOpIdUnsubscribeSubscription, 
                payload);

            UnsubscribeSubscriptionResponse response = Serializer.Deserialize<UnsubscribeSubscriptionResponse>(responsePayload);

            // The result is true whenever the round trip finishes without an exception; the
            // content of the response does not change it.
            return true;
        }
    
        /// <summary>
        /// UnsubscribeSubscriber
        /// </summary>
        /// <param name="subscriberId"></param>
        /// <returns></returns>
        public async Task<bool> UnsubscribeSubscriber(Guid subscriberId)
        {
            // Removes by subscriber id rather than by a single subscription id, and otherwise
            // follows the same request, trace, reply and result steps as UnsubscribeSubscription.
            UnsubscribeSubscriberRequest request = new UnsubscribeSubscriberRequest();
            request.subscriberId = subscriberId;

            Activity activity = Activity.Current;
            if (activity != null)
            {
                request.TraceParentId = activity.Id;
                request.TraceState = activity.TraceStateString;
            }

            byte[] payload = Serializer.Serialize(request);

            byte[] responsePayload = await _channel.SendAndReceiveAsync(
                Contracts.Common.TargetIdDataSource, 
                Contracts.Common.DataSourceOpIdUnsubscribeSubscriber, 
                payload);

            UnsubscribeSubscriberResponse response = Serializer.Deserialize<UnsubscribeSubscriberResponse>(responsePayload);
            return true;
        }

        /// <summary>
        /// KeepAlive
        /// </summary>
        /// <param name="activeSubscriptionIds"></param>
        public void KeepAlive(List<Guid> activeSubscriptionIds)
        {
            // Sends the ids of the subscriptions still in use; this is one-way, so no reply is
            // awaited.
            byte[] payload = Serializer.Serialize(new Contracts.DataSourceRequests.KeepAliveRequest() 
                { ActiveSubscriptionIds=activeSubscriptionIds});

            // The route is built by hand here from the data-source target and the keep-alive
            // operation id, instead of coming from a CreateRoute helper.
            RpcRoute route = new RpcRoute();
            route.TargetId = Contracts.Common.TargetIdDataSource;    
            route.OperationId = Contracts.Common.DataSourceOpIdKeepAlive;
    
            _channel.Send(route, payload);
        }

        public async Task OnChannelConnected(IChannel channel)
        {
            try
            {
                // Release in finally frees the lock even when the dispatcher throws, so one
                // failing callback does not block the ones after it.
                await _semLock.WaitAsync();
                _dataSubscriberDispatch.OnChannelConnected(channel);
            }
            finally
            {
                _semLock.Release();
            }
        }

        public async Task OnChannelDisconnected(IChannel channel)
        {
            try
            {
                await _semLock.WaitAsync();
                _dataSubscriberDispatch.OnChannelDisconnected(channel);
            }
            finally
            {
                _semLock.Release();
            }
        }

        /// <summary>
        /// The lock is held across the awaited dispatch, so the next inbound message or connection
        /// event waits until the subscriber has finished with this one.
        /// </summary>
        public async Task DispatchToTarget(IChannel stream, RpcRoute route, byte[] payload)
        {
            try
            {
                await _semLock.WaitAsync();

                // Only messages addressed to the data subscriber are accepted; anything else is
                // logged and thrown to the caller, and the lock is still released in finally.
                if (route.TargetId == Contracts.Common.TargetIdDataSubscriber)
                {
                    await _dataSubscriberDispatch.DispatchToOperation(stream, route, payload);
                }
                else
                {
                    _logger.LogError("Unexpected message for target {0}", route.TargetId);
                    throw new Exception("Unexpected message for target " + route.TargetId);
                }
            }
            finally
            {
                _semLock.Release();
            }
        }
        #region IDisposable Support

        protected virtual void Dispose(bool disposing)
        {
            // disposedValue makes repeated Dispose calls stop the channel only once.
            if (!disposedValue)
            {
                if (disposing)
                {
                    this._channel.Stop();
                }

                disposedValue = true;
            }
        }
        /// <summary>
        /// Calls the virtual overload with disposing set to true, so a subclass can add its own
        /// cleanup there.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
