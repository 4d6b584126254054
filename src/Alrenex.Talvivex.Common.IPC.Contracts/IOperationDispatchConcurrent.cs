/*
 * Dispatcher that is told of channel connects and disconnects, routes byte payloads by RpcRoute,
 * and returns an int for each dispatch.
 */
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    public interface IOperationDispatchConcurrent
    {
        void OnChannelConnected(IChannel channel);
        Task<int> DispatchToOperation(IChannel channel, RpcRoute route, byte[] payload);
        void OnChannelDisconnected(IChannel channel);
    }
}
