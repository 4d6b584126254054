/*
 * Request naming an owner and one processor instance to delete; IDataProcessor.Delete takes the
 * same two Guids in the same order.
 */
using System;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataProcessorRequests
{
    [ProtoBuf.ProtoContract]
    public class DeleteRequest
    {
        [ProtoBuf.ProtoMember(1)]
        public Guid OwnerId { get; set; }
        [ProtoBuf.ProtoMember(2)]
        public Guid InstanceId { get; set; }

        public static RpcRoute CreateRoute()
        {
            return Common.CreateRoute(Common.TargetIdDataProcessor, Common.DataProcessorOpIdDelete);
        }
    }
}
