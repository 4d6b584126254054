/*
 * Routes data-source RPC calls arriving on a channel to an IDataSource service, choosing the
 * handler by the route's operation id and deserializing the payload into the matching request
 * contract. Subscribe and both unsubscribe operations serialize a response and send it back on the
 * same channel and route. Every traced request runs inside two nested activities built from the
 * caller's trace parent and state. Keep-alive is not traced. Subscribe is the only service call
 * that is awaited. When a channel disconnects, the service is told to drop what it holds for that
 * channel.
 */
using System;
using System.Threading.Tasks;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Common.IPC.Contracts.DataSourceRequests;

namespace Alrenex.Talvivex.Common.IPC.Server;

public class DataSourceDispatch : IOperationDispatchConcurrent
{
    /// <summary>
    /// Set once in the constructor; every operation and the disconnect handler go through it.
    /// </summary>
    private IDataSource _dataSourceService;

    /// <summary>
    /// May be null: each use goes through ?., and a using over null disposes nothing, so only the
    /// server-side activity is skipped.
    /// </summary>
    private IActivityFactory _activityFactory;

    public DataSourceDispatch(IDataSource dataSourceService, IActivityFactory activityFactory)
    {
        _dataSourceService = dataSourceService;
        _activityFactory = activityFactory;
    }

    public void OnChannelConnected(IChannel channel)
    {
    }

    public void OnChannelDisconnected(IChannel channel)
    {
        _dataSourceService.UnsubscribeChannel(channel);
    }

    /// <summary>
    /// Returns 0 for each handled operation. Because the method is async, any throw below faults
    /// the returned task instead of producing another result.
    /// </summary>
    public async Task<int> DispatchToOperation(IChannel stream, RpcRoute route, byte[] payload)
    {
        switch (route.OperationId)
        {
            case (ushort)DataSourceOperationIds.Subscribe:
                {
                    SubscribeRequest request = Serializer.Deserialize<SubscribeRequest>(payload);
                    // A protocol mismatch is rejected before any activity starts or the service is
                    // called, so the caller gets no response, only a faulted task.
                    if (request.Compatibility != Contracts.Common.CoreProtocolCompatibility)
                    {
                        throw new Exception("Incompatible module, please check for updates.");
                    }

                    // The outer activity continues the caller's trace. Nested usings unwind in
                    // reverse, so the inner server activity ends first.
                    using (RemoteActivity.StartActivity("request-subscribe", request.TraceParentId, request.TraceState))
                    using (_activityFactory?.StartServerActivity("subscribe", request.TraceParentId, request.TraceState))
                    {
                        var response = new SubscribeResponse();
                        // The subscription id is created here on the server and handed to the
                        // service, not taken from the request.
                        var subscriptionId = Guid.NewGuid();
                        response.subscription = await _dataSourceService.Subscribe(stream, request.Credentials,
                            request.Topics, request.SubscriberName, request.SubscriberId, subscriptionId);
                        // Sent only after the service call completes, reusing the incoming route.
                        stream.Send(route, Serializer.Serialize(response));
                    }
                }
                break;
            case (ushort)DataSourceOperationIds.ActivateSubscription:
                {
                    var request = Serializer.Deserialize<ActivateSubscriptionRequest>(payload);

                    using (RemoteActivity.StartActivity("request-activate-subscription", request.TraceParentId,
                               request.TraceState))
                    using (_activityFactory?.StartServerActivity("activate-subscription", request.TraceParentId,
                               request.TraceState))
                    {
                        // Activation sends nothing back on the channel.
                        _dataSourceService.ActivateSubscription(request.SubscriptionId);
                    }
                }
                break;
            case (ushort)DataSourceOperationIds.KeepAliveSubscriptions:
                {
                    // The only handled operation with neither tracing activities nor a reply.
                    var request = Serializer.Deserialize<KeepAliveRequest>(payload);
                    _dataSourceService.KeepAliveSubscriptions(request.ActiveSubscriptionIds);
                }
                break;
            case (ushort)DataSourceOperationIds.UnsubscribeSubscriber:
                {
                    var request = Serializer.Deserialize<UnsubscribeSubscriberRequest>(payload);

                    using (RemoteActivity.StartActivity("request-unsubscribe-subscriber", request.TraceParentId,
                               request.TraceState))
                    using (_activityFactory?.StartServerActivity("unsubscribe-subscriber", request.TraceParentId,
                               request.TraceState))
                    {
                        _dataSourceService.UnsubscribeSubscriber(request.subscriberId);

                        var response = new UnsubscribeSubscriberResponse();
                        response.subscriberId = request.subscriberId;

                        stream.Send(route, Serializer.Serialize(response));
                    }
                }
                break;
            case (ushort)DataSourceOperationIds.UnsubscribeSubscription:
                {
                    var request = Serializer.Deserialize<UnsubscribeSubscriptionRequest>(payload);

                    using (RemoteActivity.StartActivity("request-unsubscribe-subscription", request.TraceParentId,
                               request.TraceState))
                    using (_activityFactory?.StartServerActivity("unsubscribe-subscription", request.TraceParentId,
                               request.TraceState))
                    {
                        _dataSourceService.UnsubscribeSubscription(request.subscriptionId);

                        var response = new UnsubscribeSubscriptionResponse();
                        response.subscriptionId = request.subscriptionId;

                        stream.Send(route, Serializer.Serialize(response));
                    }
                }
                break;
            default:
                // The task is already complete, so nothing yields here. The throw then faults the
                // task; for example, id 99 gives "Unexpected operation Id 99".
                await Task.FromResult(0);
                throw new InvalidOperationException("Unexpected operation Id " + route.OperationId);
        }

        return 0;
    }
}
