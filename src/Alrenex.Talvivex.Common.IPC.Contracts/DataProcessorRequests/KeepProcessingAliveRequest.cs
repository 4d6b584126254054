/*
 * Request carrying one processor instance id on the KeepProcessingAlive route;
 * IDataProcessor.KeepProcessingAlive returns void, while the IDataProcessorRpc version returns a
 * Task.
 */
using System;

namespace Alrenex.Talvivex.Common.IPC.Contracts.DataProcessorRequests
{
    [ProtoBuf.ProtoContract]
    public class KeepProcessingAliveRequest
    {
        [ProtoBuf.ProtoMember(1)]
        public Guid InstanceId { get; set; }

        public static RpcRoute CreateRoute()
        {
            return Common.CreateRoute(Common.TargetIdDataProcessor, Common.DataProcessorOpIdKeepProcessingAlive);
        }
    }
}
