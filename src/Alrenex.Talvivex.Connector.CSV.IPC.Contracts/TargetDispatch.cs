/*
 * First routing stage for incoming RPC messages: checks the route's target ID and hands the route
 * and stream to the operation dispatcher, which picks the handler by operation ID.
 */
using Alrenex.Talvivex.Common.IPC.Contracts;
using System;
using System.IO;

namespace Alrenex.Talvivex.Connector.CSV.IPC.Contracts
{
    /// <summary>
    /// Target dispatch for incoming messages
    /// </summary>
    public class TargetDispatch : ITargetDispatch
    {
        private IOperationDispatch _dispatch;

        public TargetDispatch(IOperationDispatch dispatch)
        {
            this._dispatch = dispatch;
        }

        /// <summary>
        /// Only target 11 is forwarded; any other ID, including the topics target 12, throws.
        /// </summary>
        public void DispatchToTarget(RpcRoute route, Stream stream)
        {
            if (route.TargetId == CommonCSV.TargetIdTopicProvider)
            {
                _dispatch.DispatchToOperation(route, stream);
                return;
            }

            throw new InvalidOperationException($"Invalid target ID {route.TargetId}");
        }
    }
}
