/*
 * Serves data-sink requests from an IPC channel by decoding each payload according to the route's
 * operation ID and forwarding it to an IDataSink. Calls are keyed by the channel's own ID, so
 * sinks from different connections stay apart. BeginReceive, ReceiveData and EndReceive each run
 * inside two tracing scopes built from the trace parent and state carried in the request. Channel
 * connect and disconnect events are passed straight to the service. Replies go back on the
 * incoming route, except for ReceiveData, which sends none here.
 */
using System;
using System.Threading.Tasks;

using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Common.IPC.Contracts.DataSinkRequests;

namespace Alrenex.Talvivex.Common.IPC.Server
{
    public class DataSinkDispatch : IOperationDispatchConcurrent
    {
        IDataSink _dataSinkService;
        IActivityFactory _activityFactory;

        public DataSinkDispatch(IDataSink dataSinkService, IActivityFactory activityFactory)
        {
            _dataSinkService = dataSinkService;
            _activityFactory = activityFactory;
        }

        public void OnChannelConnected(IChannel channel)
        {
            _dataSinkService.OnChannelConnected(channel);
        }

        public void OnChannelDisconnected(IChannel channel)
        {
            _dataSinkService.OnChannelDisconnected(channel);
        }

        public async Task<int> DispatchToOperation(IChannel stream, RpcRoute route, byte[] payload)
        {
            switch (route.OperationId)
            {
                case (ushort)DataSinkOperation.BeginReceive:
                {
                    BeginReceiveRequest request = Serializer.Deserialize<BeginReceiveRequest>(payload);
                    // Requests whose Compatibility value differs from the core protocol constant
                    // are rejected with an exception before any activity is started or any sink is
                    // prepared.
                    if (request.Compatibility != Contracts.Common.CoreProtocolCompatibility)
                        throw new Exception("Incompatible module, please check for updates.");
                    // The null-conditional call leaves activity null when no factory was injected,
                    // which a using statement accepts, so tracing through the factory is optional
                    // while RemoteActivity is always started.
                    using (var remoteActivity = RemoteActivity.StartActivity("request-begin-receive-data", request.TraceParentId, request.TraceState))
                    using (var activity = _activityFactory?.StartServerActivity("begin-receive-data", request.TraceParentId, request.TraceState))
                    {
                        var response = new BeginReceiveResponse();
                        // DataSinkServiceBase.BeginReceive returns null on failure, and such a
                        // null is placed in the reply's Mappings and sent unchanged.
                        response.Mappings = await _dataSinkService.BeginReceive
                            (stream.ChannelId, request.ClientId, request.ClientName, request.Credentials, request.DataSinkTopics);
                        byte[] rawResponse = Serializer.Serialize(response);
                        stream.Send(route, rawResponse);
                    }
                    break;
                }
                case (ushort)DataSinkOperation.ReceiveData:
                {
                    ReceiveDataRequest request = Serializer.Deserialize<ReceiveDataRequest>(payload);
                    using (var remoteActivity = RemoteActivity.StartActivity("request-receive-data", request.TraceParentId, request.TraceState))
                    using (var activity = _activityFactory?.StartServerActivity("processing", request.TraceParentId, request.TraceState))
                    {
                        // The channel itself, not just its ID, is handed over so the sink can
                        // later send its acknowledgement for this transaction on its own route.
                        await _dataSinkService.OnDataChange(stream, request.ClientId, request.TransactionId, request.TransactionTimestamp, request.Values);                    }
                    break;                   
                }
                case (ushort)DataSinkOperation.EndReceive:
                {
                    EndReceiveRequest request = Serializer.Deserialize<EndReceiveRequest>(payload);
                    using (var remoteActivity = RemoteActivity.StartActivity("request-end-receive-data", request.TraceParentId, request.TraceState))
                    using (var activity = _activityFactory?.StartServerActivity("end-receive-data", request.TraceParentId, request.TraceState))
                    {
                        var response = new EndReceiveResponse();
                        await _dataSinkService.EndReceive(stream.ChannelId, request.ClientId);
                        byte[] rawResponse = Serializer.Serialize(response);
                        stream.Send(route, rawResponse);
                    }
                    break;
                }
                case (ushort)DataSinkOperation.KeepAlive:
                {
                    var request = Serializer.Deserialize<KeepAliveRequest>(payload);
                    // The keep-alive is recorded synchronously and answered with an empty payload
                    // that only confirms receipt.
                    _dataSinkService.OnKeepAlive(stream.ChannelId, request.ActiveClientIds);
                    
                    stream.Send(route, null);
                    break;
                }
                default:
                    await Task.FromResult(0);
                    throw new InvalidOperationException($"Unexpected operation Id {route.OperationId}");
            }
            return 0;
        }
    }
}
