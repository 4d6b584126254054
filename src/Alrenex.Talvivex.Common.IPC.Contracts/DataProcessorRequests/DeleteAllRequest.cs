/*
 * Request naming one owner whose processors are all to be deleted, sent on the data-processor
 * DeleteAll route.
 */
using System;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataProcessorRequests
{
    [ProtoBuf.ProtoContract]
    public class DeleteAllRequest
    {
        [ProtoBuf.ProtoMember(1)]
        public Guid OwnerId { get; set; }

        public static RpcRoute CreateRoute()
        {
            return Common.CreateRoute(Common.TargetIdDataProcessor, Common.DataProcessorOpIdDeleteAll);
        }
    }
}
