/*
 * Reply that echoes only the instance id of KeepProcessingAliveRequest, on the same data-processor
 * KeepProcessingAlive route.
 */
using System;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataProcessorRequests
{
    [ProtoBuf.ProtoContract]
    public class KeepProcessingAliveResponse
    {
        [ProtoBuf.ProtoMember(1)]
        public Guid InstanceId { get; set; }

        public static RpcRoute CreateRoute()
        {
            return Common.CreateRoute(Common.TargetIdDataProcessor, Common.DataProcessorOpIdKeepProcessingAlive);
        }
    }
}
