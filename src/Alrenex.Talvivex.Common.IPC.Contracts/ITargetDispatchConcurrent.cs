/*
 * Async dispatcher for routed byte payloads per channel that is also told when channels connect
 * and disconnect; IStatusProvider.DispatchToTarget has the same signature.
 */
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    public interface ITargetDispatchConcurrent
    {
        Task OnChannelConnected(IChannel channel);
        Task DispatchToTarget(IChannel channel, RpcRoute route, byte[] payload);
        Task OnChannelDisconnected(IChannel channel);
    }
}
