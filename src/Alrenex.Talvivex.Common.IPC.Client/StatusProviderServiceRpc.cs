/*
 * Client for status-node queries that sends requests over a channel supplied by the caller; it
 * never creates, starts or stops that channel. GetStatusAsync takes its target and operation ids
 * from the request type's route, awaits the reply, and returns the decoded status or null. Inbound
 * traffic is not expected: the connection callbacks do nothing and DispatchToTarget throws.
 */
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Common.IPC.Contracts.StatusProviderRequests;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Common.IPC.Client
{
    /// <summary>
    /// StatusProviderServiceRpc
    /// </summary>
    public class StatusProviderServiceRpc : IStatusProviderRpc, ITargetDispatchConcurrent
    {
        /// <summary>
        /// Stored but not read.
        /// </summary>
        string _name;
        IChannel _channel;
        private SemaphoreSlim _semLock;

        /// <summary>
        /// StatusProviderServiceRpc
        /// </summary>
        /// <param name="name"></param>
        public StatusProviderServiceRpc(string name, IChannel channel)
        {
            _name = name;
            _channel = channel;
            _semLock = new SemaphoreSlim(1, 1);
        }

        /// <summary>
        /// GetStatusAsync
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<StatusNode> GetStatusAsync(int id)
        {
            // Only the route's target and operation ids are used; SendAndReceiveAsync takes them
            // as separate arguments rather than the route object.
            RpcRoute route = GetStatusRequest.CreateRoute();

            byte[] payload = Serializer.Serialize(new GetStatusRequest() 
                                                { statusNodeId=id });

            byte[] responsePayload = await _channel.SendAndReceiveAsync(
                route.TargetId, 
                route.OperationId, 
                payload);

            GetStatusResponse response = Serializer.Deserialize<GetStatusResponse>(responsePayload);

            // A null response yields null rather than an exception, so callers must check for
            // null.
            if (response != null)
            {
                return response.Status;
            }

            return null;
        }

        /// <summary>
        /// Connection changes need no action because this class keeps no per-connection state.
        /// </summary>
        public Task OnChannelConnected(IChannel channel)
        {
            return Task.CompletedTask;
        }

        public Task OnChannelDisconnected(IChannel channel)
        {
            return Task.CompletedTask;
        }

        public Task DispatchToTarget(IChannel stream, RpcRoute route, byte[] payload)
        {
            throw new NotSupportedException();
        }

        public void SetStreamingOptions(StreamingOptions options)
        {
        }

        public Task<StreamingOptions> SetStreamingOptions(IChannel stream, StreamingOptions options)
        {
            throw new NotSupportedException();
        }
    }
}
