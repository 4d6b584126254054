/*
 * Passes a routed message, read from a stream, on to its target.
 */
using System.IO;

namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    public interface ITargetDispatch
    {
        void DispatchToTarget(RpcRoute route, Stream stream);
    }
}
