/*
 * Protobuf message pushing a list of StatusNode entries in field 1 to the status receiver's
 * stream-status-nodes operation, the batch counterpart of StreamStatusNodeRequest.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace Alrenex.Talvivex.Common.IPC.Contracts.StatusReceiverRequests
{
    [ProtoContract]
    public class StreamStatusNodesRequest
    {
        public static RpcRoute CreateRoute() => Common.CreateRoute(
            targetId: Common.TargetIdStatusReceiver, 
            operationId: Common.StatusReceiverOpIdStreamStatusNodes);

        [ProtoMember(1)]
        public List<StatusNode> statusNodes { get; set; }
    }
}
