/*
 * Protobuf request carrying one status node id; CreateRoute addresses it to the status provider's
 * get-status operation, the same route GetStatusResponse builds.
 */
using ProtoBuf;

namespace Alrenex.Talvivex.Common.IPC.Contracts.StatusProviderRequests
{
    [ProtoContract]
    public class GetStatusRequest
    {
        public static RpcRoute CreateRoute() => Common.CreateRoute(
            targetId: Common.TargetIdStatusProvider, 
            operationId: Common.StatusProviderOpIdGetStatus);

        [ProtoMember(1)]
        public int statusNodeId { get; set; }
    }
}
