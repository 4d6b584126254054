/*
 * Connection that can be started and stopped, sent one-way messages by route, or asked for a reply
 * payload by target and operation id.
 */
using System.Threading.Tasks;

namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    public interface IChannel
    {
        uint ChannelId { get; }
        void Start();
        void Stop();
        /// <summary>
        /// Send returns nothing, so no reply is awaited; SendAndReceiveAsync takes the route as two
        /// ushorts instead of an RpcRoute.
        /// </summary>
        void Send(RpcRoute route, byte[] payload);
        Task<byte[]> SendAndReceiveAsync(ushort targetId, ushort operationId, byte[] payload);
    }
}
