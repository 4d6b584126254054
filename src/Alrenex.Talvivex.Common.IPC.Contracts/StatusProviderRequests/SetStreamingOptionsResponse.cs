/*
 * Protobuf reply carrying StreamingOptions in field 1; it builds its route from the same target
 * and operation constants as SetStreamingOptionsRequest.
 */
using ProtoBuf;

namespace Alrenex.Talvivex.Common.IPC.Contracts.StatusProviderRequests
{
    [ProtoContract]
    public class SetStreamingOptionsResponse
    {
        public static RpcRoute CreateRoute() => Common.CreateRoute(
            targetId: Common.TargetIdStatusProvider, 
            operationId: Common.StatusProviderOpIdSetStreamingOptions);

        [ProtoMember(1)]
        public StreamingOptions options { get; set; }
    }
}
