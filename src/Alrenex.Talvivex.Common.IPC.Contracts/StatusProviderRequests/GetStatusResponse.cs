/*
 * Protobuf reply carrying one StatusNode, children included, in field 1, routed with
 * GetStatusRequest's target and operation.
 */
using ProtoBuf;

namespace Alrenex.Talvivex.Common.IPC.Contracts.StatusProviderRequests
{
    [ProtoContract]
    public class GetStatusResponse
    {
        public static RpcRoute CreateRoute() => Common.CreateRoute(
            targetId: Common.TargetIdStatusProvider, 
            operationId: Common.StatusProviderOpIdGetStatus);

        [ProtoMember(1)]
        public StatusNode Status { get; set; }
        
    }
}
