/*
 * Reply to CreateRequest whose single field is an int, matching the Task<int> returned by
 * IDataProcessor.Create and IDataProcessorRpc.Create, while the request's ProcessorId is a Guid.
 */
namespace Alrenex.Talvivex.Common.IPC.Contracts.DataProcessorRequests
{
    [ProtoBuf.ProtoContract]
    public class CreateResponse
    {
        [ProtoBuf.ProtoMember(1)]
        public int ProcessorId { get; set; }

        public static RpcRoute CreateRoute()
        {
            return Common.CreateRoute(Common.TargetIdDataProcessor, Common.DataProcessorOpIdCreate);
        }
    }
}
