/*
 * Reply to EndProcessingRequest that echoes only the instance id, on the same data-processor
 * EndProcessing route.
 */
using System;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataProcessorRequests
{
    [ProtoBuf.ProtoContract]
    public class EndProcessingResponse
    {
        [ProtoBuf.ProtoMember(1)]
        public Guid InstanceId { get; set; }

        public static RpcRoute CreateRoute()
        {
            return Common.CreateRoute(Common.TargetIdDataProcessor, Common.DataProcessorOpIdEndProcessing);
        }
    }
}
