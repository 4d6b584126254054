/*
 * Protobuf message pushing a single StatusNode, with any children it holds, in field 1 to the
 * status receiver's stream-status-node operation.
 */
using ProtoBuf;

namespace Alrenex.Talvivex.Common.IPC.Contracts.StatusReceiverRequests
{
    [ProtoContract]
    public class StreamStatusNodeRequest
    {
        public static RpcRoute CreateRoute() => Common.CreateRoute(
            targetId: Common.TargetIdStatusReceiver, 
            operationId: Common.StatusReceiverOpIdStreamStatusNode);

        [ProtoMember(1)]
        public StatusNode statusNode { get; set; }
    }
}
