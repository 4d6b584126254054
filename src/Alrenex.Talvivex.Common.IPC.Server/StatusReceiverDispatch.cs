/*
 * Routes one-way status messages to an IStatusReceiver. The route's operation id picks the request
 * type, and the deserialized status nodes or log messages are handed to the receiver. No reply is
 * sent on the channel. Unknown ids throw InvalidOperationException, and channel connect and
 * disconnect are ignored.
 */
using System;
using System.Threading.Tasks;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Common.IPC.Contracts.StatusReceiverRequests;

namespace Alrenex.Talvivex.Common.IPC.Server
{
    public class StatusReceiverDispatch : IOperationDispatchConcurrent
    {
        private IStatusReceiver _statusReceiverService;

        public StatusReceiverDispatch(IStatusReceiver statusReceiverService)
        {
            _statusReceiverService = statusReceiverService;
        }

        public async Task<int> DispatchToOperation(IChannel stream, RpcRoute route, byte[] payload)
        {
            switch (route.OperationId)
            {
                case (ushort)StatusReceiverRpcOps.StreamStatusNodesRpcOp:
                {
                    var requestMsg = Serializer.Deserialize<StreamStatusNodesRequest>(payload);
                    // The receiver call is synchronous and not awaited, so the method returns 0 as
                    // soon as it returns.
                    _statusReceiverService.ReceiveStatusNodes(requestMsg.statusNodes);
                    break;
                }
                case (ushort)StatusReceiverRpcOps.StreamLogMessagesRpcOp:
                {
                    var requestMsg = Serializer.Deserialize<StreamLogMessagesRequest>(payload);
                    _statusReceiverService.ReceiveLogMessages(requestMsg.logMessages);
                    break;
                }

                default:
                    await Task.FromResult(0);
                    throw new InvalidOperationException($"Unexpected operation Id {route.OperationId}");
            }

            return 0;
        }

        public void OnChannelConnected(IChannel channel) { }

        public void OnChannelDisconnected(IChannel channel) { }
    }
}
