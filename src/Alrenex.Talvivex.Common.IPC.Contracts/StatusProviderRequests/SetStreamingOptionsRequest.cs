/*
 * Protobuf request carrying StreamingOptions in field 1 to the status provider's
 * set-streaming-options operation; SetStreamingOptionsResponse uses the same route and field type.
 */
using ProtoBuf;

namespace Alrenex.Talvivex.Common.IPC.Contracts.StatusProviderRequests
{
    [ProtoContract]
    public class SetStreamingOptionsRequest
    {
        public static RpcRoute CreateRoute() => Common.CreateRoute(
            targetId: Common.TargetIdStatusProvider, 
            operationId: Common.StatusProviderOpIdSetStreamingOptions);

        [ProtoMember(1)]
        public StreamingOptions options { get; set; }
    }
}
