/*
 * Receives inbound data-subscriber messages and turns each one into a call on the subscriber
 * service. DispatchToOperation picks the request type from the route's operation id and
 * deserializes the payload. For data and status messages it runs the service call inside a server
 * activity built from the trace parent and state the sender put in the request. Connection events
 * are passed to the service unchanged.
 */
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Common.IPC.Contracts.DataSubscriberRequests;
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Common.IPC.Client
{
    /// <summary>
    /// DataSubscriberDispatch
    /// </summary>
    public class DataSubscriberDispatch : IOperationDispatchConcurrent
    {
        private IDataSubscriber _dataSubscriberService;
        private IActivityFactory _activityFactory;
        public DataSubscriberDispatch(IDataSubscriber dataSubscriberService, IActivityFactory activityFactory)
        {
            _dataSubscriberService = dataSubscriberService;
            _activityFactory = activityFactory;
        }

        public void OnChannelConnected(IChannel channel)
        {
            _dataSubscriberService.OnChannelConnected(channel);
        }

        public void OnChannelDisconnected(IChannel channel)
        {
            _dataSubscriberService.OnChannelDisconnected(channel);
        }

        /// <summary>
        /// Returns 0 for every handled operation; an unknown operation id throws
        /// InvalidOperationException, which DataSourceRpc.DispatchToTarget passes on to its caller.
        /// </summary>
        public async Task<int> DispatchToOperation(IChannel stream, RpcRoute route, byte[] payload)
        {
            switch (route.OperationId)
            {
                case Contracts.Common.DataSubscriberOpIdOnDataChange:
                    OnDataChangeRequest dataChangeRequest = Serializer.Deserialize<OnDataChangeRequest>(payload);

                    // With no activity factory the activity is null, and a using over null
                    // disposes nothing, so the call still runs untraced. Disposing the activity
                    // ends it as soon as the service returns, so its span covers only
                    // OnDataChange.
                    using (var activity = _activityFactory?.StartServerActivity("input", dataChangeRequest.TraceParentId, dataChangeRequest.TraceState))
                    {
                        _dataSubscriberService.OnDataChange(dataChangeRequest.SubscriptionId, dataChangeRequest.Values);
                    }
                    break;
                case Contracts.Common.DataSubscriberOpIdOnStatusChange:
                    OnStatusChangeRequest statusChangeRequest = Serializer.Deserialize<OnStatusChangeRequest>(payload);

                    using (var activity = _activityFactory?.StartServerActivity("status-change-basic", statusChangeRequest.TraceParentId, statusChangeRequest.TraceState))
                    {
                        _dataSubscriberService.OnStatusChange(statusChangeRequest.SubscriptionId, statusChangeRequest.Status, statusChangeRequest.StatusMessage);
                    }
                    break;
                // The extended status message also carries a collective status and per-topic
                // statuses, and it is traced under a different activity name from the basic one.
                case Contracts.Common.DataSubscriberOpIdOnStatusChangeEx:
                    OnStatusChangeRequestEx requestEx = Serializer.Deserialize<OnStatusChangeRequestEx>(payload);

                    using (var activity = _activityFactory?.StartServerActivity("status-change", requestEx.TraceParentId, requestEx.TraceState))
                    {
                        _dataSubscriberService.OnStatusChangeEx(requestEx.SubscriptionId, requestEx.CollectiveStatus, requestEx.TopicStatuses, requestEx.StatusMessage);
                    }
                    break;
                // Keep-alive messages start no activity and pass nothing from the request to the
                // service.
                case Contracts.Common.DataSubscriberOpIdOnKeepAlive:
                    OnKeepAliveRequest keepAliveRequest = Serializer.Deserialize<OnKeepAliveRequest>(payload);
                    _dataSubscriberService.OnKeepAlive();
                    break;
                default:
                    await Task.FromResult(-1);
                    throw new InvalidOperationException("Unexpected operation Id " + route.OperationId);
            }

            return 0;
        }
    }
}
