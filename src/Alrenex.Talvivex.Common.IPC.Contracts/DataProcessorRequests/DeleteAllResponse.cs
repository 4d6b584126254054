/*
 * Reply to DeleteAllRequest with an int delete count, the value IDataProcessor.DeleteAll returns
 * as Task<int>.
 */
namespace Alrenex.Talvivex.Common.IPC.Contracts.DataProcessorRequests
{
    [ProtoBuf.ProtoContract]
    public class DeleteAllResponse
    {
        [ProtoBuf.ProtoMember(1)]
        public int DeleteCount { get; set; }

        public static RpcRoute CreateRoute()
        {
            return Common.CreateRoute(Common.TargetIdDataProcessor, Common.DataProcessorOpIdDeleteAll);
        }
    }
}
