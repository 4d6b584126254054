/*
 * Forwards RPC messages routed to the topic provider, target 11, to the operation dispatcher given
 * at construction. The route and stream are passed on unchanged.
 */
using System;
using System.IO;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Connector.SOAP.IPC.Contracts;

namespace Alrenex.Talvivex.Connector.SOAP.IPC.Contracts
{
    public class TopicProviderTargetDispatch : ITargetDispatch
    {
        IOperationDispatch _dispatch;

        public TopicProviderTargetDispatch(IOperationDispatch dispatch)
        {
            _dispatch = dispatch;
        }

        public void DispatchToTarget(RpcRoute route, Stream stream)
        {
            // Any other target, for example 12, throws InvalidOperationException with the message
            // "Invalid target ID 12" instead of being forwarded.
            if (route.TargetId == CommonSOAP.TargetIdTopicProvider)
            {
                _dispatch.DispatchToOperation(route, stream);
            }
            else
            {
                throw new InvalidOperationException("Invalid target ID " + route.TargetId);
            }
        }
    }
}
