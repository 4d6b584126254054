/*
 * Status provider that keeps downstream providers keyed by channel id, answers status queries by
 * id, sets streaming options per channel, and dispatches routed payloads.
 */
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    public interface IStatusProvider
    {
        void AddDownstreamStatusProvider(uint channelId, DownstreamStatusProvider provider);
        void RemoveDownstreamStatusProvider(uint channelId);
        Task<StatusNode> GetStatusAsync(int id);
        /// <summary>
        /// Takes and returns StreamingOptions flags; for example, Status | Logs is 3.
        /// </summary>
        Task<StatusProviderRequests.StreamingOptions> SetStreamingOptionsAsync(IChannel stream, StatusProviderRequests.StreamingOptions options);
        void OnStatusProviderConnected(IChannel channel);
        void OnStatusProviderDisconnected(IChannel channel);
        Task DispatchToTarget(IChannel channel, RpcRoute route, byte[] payload);
    }
}
