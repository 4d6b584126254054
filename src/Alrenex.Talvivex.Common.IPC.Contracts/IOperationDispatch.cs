/*
 * Passes one routed message, read from a stream, on to an operation.
 */
using System.IO;

namespace Alrenex.Talvivex.Common.IPC.Contracts
{
    public interface IOperationDispatch
    {
        void DispatchToOperation(RpcRoute route, Stream stream);
    }
}
