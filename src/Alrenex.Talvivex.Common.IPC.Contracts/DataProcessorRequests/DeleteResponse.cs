/*
 * Reply to DeleteRequest with an int delete count, built on the same data-processor Delete route
 * as the request.
 */
namespace Alrenex.Talvivex.Common.IPC.Contracts.DataProcessorRequests
{
    [ProtoBuf.ProtoContract]
    public class DeleteResponse
    {
        [ProtoBuf.ProtoMember(1)]
        public int DeleteCount { get; set; }

        public static RpcRoute CreateRoute()
        {
            return Common.CreateRoute(Common.TargetIdDataProcessor, Common.DataProcessorOpIdDelete);
        }
    }
}
